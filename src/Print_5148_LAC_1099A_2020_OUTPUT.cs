/*
 * Fills a second embedded 1099-A template with field data and either returns a PDF stream or
 * prints the pages. PrintToPDF and Print differ only in the final step. Both extract I_1099_A
 * items and build one field list per form. FillFormsData arranges the lists into three-slot pages
 * that Generate applies in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using FireFormData;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using FireFormCode;

namespace LanviLor.Forms2020
{
    [FormType("1099-A")]
    [FormYear(2020)]
    [PrintAttribute("5148_LAC-1099A-2020-OUTPUT.pdf")]
    public class Print_5148_LAC_1099A_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Name of the manifest resource holding the template. A mismatch makes
        /// GetManifestResourceStream return null.
        /// </summary>
        public const string RESOURCE_NAME = "b7e64c2e-3687-41b3-984c-54f1b71ca2ab";
        /// <summary>
        /// With 3, recipient output repeats each form in slots 1, 2 and 3 of its own page.
        /// Otherwise five forms, for example, give one full page of 3 and a last page of 2.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Selects, in order, the objects whose runtime type implements I_1099_A. Objects of other
        /// types are left out.
        /// </summary>
        public List<I_1099_A> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_A);
            return (from i in objects where type.IsAssignableFrom(i.GetType()) select (I_1099_A)i).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var list = ExtractOperableItems(forms);
            if (list.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> combinedData = new List<List<FieldData>>();
            foreach (I_1099_A item in list)
            {
                _1099_A f = item as _1099_A;
                combinedData.Add(f.ToFieldData());
            }

            // The Recipient form kind chooses the repeating layout; all other kinds pack forms in
            // sequence.
            var data = FillFormsData(combinedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream manifestResourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generate = new FireFormCode.Generate(manifestResourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.OCR);

            foreach (var page in data)
            {
                generate.ApplyDataToPage(page);
            }

            // The round trip through a temp file lets the method return a self-contained
            // MemoryStream and delete the file first.
            var pdfPath = System.IO.Path.GetTempFileName();
            generate.Save(pdfPath);

            MemoryStream ms = new MemoryStream(System.IO.File.ReadAllBytes(pdfPath));
            ms.Position = 0;
            File.Delete(pdfPath);

            return ms;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var list = ExtractOperableItems(forms);
            if (list.Count == 0)
                throw new Exception("No printable forms found");

            List<List<FieldData>> combinedData = new List<List<FieldData>>();
            foreach (I_1099_A item in list)
            {
                _1099_A f = item as _1099_A;
                combinedData.Add(f.ToFieldData());
            }

            var data = FillFormsData(combinedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream manifestResourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generate = new FireFormCode.Generate(manifestResourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.OCR);

            foreach (var page in data)
            {
                generate.ApplyDataToPage(page);
            }

            // Here the pages go to files, and Render prints those paths using the pre-printed
            // offsets.
            var pdfPaths = generate.SaveToFiles();

            var render = new Render(pdfPaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Returns a list of pages. Each page holds cloned fields whose '#'-containing names end in
        /// their slot number.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var dataList = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var source in data)
                {
                    var page = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in source)
                        {
                            // The clone is renamed, not field, so the same source list can be
                            // suffixed again for the next slot.
                            var fieldCopy = field.Clone();
                            if (fieldCopy.Name.Contains("#"))
                            {
                                fieldCopy.Name = fieldCopy.Name + i;
                            }
                            page.Add(fieldCopy);
                        }
                    }
                    dataList.Add(page);
                }
            }
            else
            {
                // Slot counter for the packing layout; it starts at 1 and closes a page once it
                // reaches numberOfFormsPerPage.
                var count = 1;
                var page = new List<FieldData>();
                foreach (var source in data)
                {
                    foreach (var field in source)
                    {
                        var fieldCopy = field.Clone();
                        if (fieldCopy.Name.Contains("#"))
                        {
                            fieldCopy.Name = fieldCopy.Name + count;
                        }
                        page.Add(fieldCopy);
                    }
                    if (count >= numberOfFormsPerPage)
                    {
                        dataList.Add(page);
                        // Reset to 0 because the following count++ makes the next form slot 1.
                        count = 0;
                        page = new List<FieldData>();
                    }
                    count++;
                }
                // Adds the final page when it holds fewer forms than a full page, such as the last
                // 2 of 5.
                if (page.Count > 0)
                    dataList.Add(page);
            }
            return dataList;
        }
    }
}
