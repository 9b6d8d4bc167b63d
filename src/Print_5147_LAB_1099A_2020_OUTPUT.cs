/*
 * Builds filled 1099-A PDF pages from an embedded template and either returns them as a stream or
 * prints them. The two public methods share the same steps. Matching forms are extracted and
 * converted to field lists, then FillFormsData lays them out three slots per page. Each page is
 * applied to Generate in order.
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
    [PrintAttribute("5147_LAB-1099A-2020-OUTPUT.pdf")]
    public class Print_5147_LAB_1099A_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Identifies the embedded template for GetManifestResourceStream. It must equal the
        /// resource name exactly, or the stream comes back null.
        /// </summary>
        public const string RESOURCE_NAME = "141a9c6b-9bbb-423e-9b76-a75ebf2db59f";
        /// <summary>
        /// With 3, a recipient run places each form three times on its own page, in slots 1 to 3.
        /// Otherwise seven forms fill pages of 3, 3 and 1, with the last page added by the trailing
        /// check.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Keeps every object whose runtime type implements I_1099_A, preserving input order. An
        /// empty result makes both callers throw.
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

            // The Recipient form kind repeats each form across its page. Other kinds put different
            // forms side by side.
            var data = FillFormsData(combinedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream manifestResourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generate = new FireFormCode.Generate(manifestResourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.OCR);

            foreach (var page in data)
            {
                generate.ApplyDataToPage(page);
            }

            // Saved to a temp path, copied into memory and deleted, so only the stream outlives
            // the call; the caller must dispose it.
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

            // Print saves the pages to files and lets Render print them with the pre-printed
            // offsets.
            var pdfPaths = generate.SaveToFiles();

            var render = new Render(pdfPaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Produces one field list per page. Names containing '#' get the slot number appended, so
        /// 'Box#' on the third slot becomes 'Box#3'.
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
                            // Working on the clone keeps the original names intact for the
                            // following slots of the same form.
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
                // count is the slot the current form occupies, from 1 to numberOfFormsPerPage.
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
                        // Set to 0 since count++ runs right after, giving slot 1 for the next
                        // form.
                        count = 0;
                        page = new List<FieldData>();
                    }
                    count++;
                }
                // Keeps a partial last page, for example the single seventh form.
                if (page.Count > 0)
                    dataList.Add(page);
            }
            return dataList;
        }
    }
}
