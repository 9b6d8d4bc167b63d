/*
 * Fills an embedded PDF template with 1099-A field data and either returns the filled PDF as an
 * in-memory stream or sends it to print. PrintToPDF and Print run the same pipeline.
 * ExtractOperableItems filters the inputs, and each form yields one field list. FillFormsData then
 * groups and numbers those lists into pages, and Generate applies each page in order.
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
    [PrintAttribute("5147_LAB-1099A-2020-Backer.pdf")]
    public class Print_5147_LAB_1099A_2020_Backer : IPrint
    {
        /// <summary>
        /// Name passed to GetManifestResourceStream. It must match the embedded resource name
        /// exactly, because a missing name gives a null stream.
        /// </summary>
        public const string RESOURCE_NAME = "48e4e610-c96f-406b-bb3c-12a0433a10e1";
        /// <summary>
        /// At 0 the recipient loop from 1 to 0 never runs, so each form yields an empty page. In
        /// the other layout 1 &gt;= 0 already holds, so each form gets its own page with its '#'
        /// fields suffixed 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        /// <summary>
        /// Keeps, in input order, each object whose runtime type implements I_1099_A and drops the
        /// rest. Both callers throw when none remain.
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

            // The Recipient form kind picks the layout that repeats one form in every slot of its
            // page; any other kind packs consecutive forms together.
            var data = FillFormsData(combinedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream manifestResourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generate = new FireFormCode.Generate(manifestResourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.OCR);

            foreach (var page in data)
            {
                generate.ApplyDataToPage(page);
            }

            // The PDF is written to a temp file and read back whole, so the file can be deleted
            // before returning; the caller owns the returned stream.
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

            // Print writes page files instead and passes their paths, with the pre-printed
            // offsets, to Render.
            var pdfPaths = generate.SaveToFiles();

            var render = new Render(pdfPaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Builds one FieldData list per output page. A field whose name contains '#' gets its slot
        /// number appended: for example, 'Box#' in slot 2 becomes 'Box#2'.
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
                            // The suffix goes on the Clone result, so the source entries keep
                            // their plain names for the next pass of i.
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
                        // Set to 0 because the count++ below runs next, so the following form
                        // starts again at slot 1.
                        count = 0;
                        page = new List<FieldData>();
                    }
                    count++;
                }
                // Adds the last, partly filled page if any fields were collected since the
                // previous page was closed.
                if (page.Count > 0)
                    dataList.Add(page);
            }
            return dataList;
        }
    }
}
