/*
 * Produces filled 1099-A pages from an embedded PDF template, either as a returned PDF stream or
 * as a print job. Both public methods filter the input to I_1099_A items and turn each form into a
 * field list. FillFormsData shapes those lists into per-page lists, and Generate receives the
 * pages one by one before saving.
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
    [PrintAttribute("5147_LAB-1099A-2020-FrVwng.pdf")]
    public class Print_5147_LAB_1099A_2020_FrVwng : IPrint
    {
        /// <summary>
        /// Embedded resource key used to open the template stream. A name that does not match
        /// yields a null stream from GetManifestResourceStream.
        /// </summary>
        public const string RESOURCE_NAME = "010b0f9f-c10d-4ca6-a809-fa72cb672ffa";
        /// <summary>
        /// With 1, both layouts give the same result: one page per form, with '#' fields suffixed
        /// 1. The recipient loop runs once, and the other layout closes a page after every form.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Filters on the runtime type, so any implementation of I_1099_A passes. Input order is
        /// kept, and an input without matches returns an empty list.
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

            // Only the Recipient form kind takes the repeating layout; every other kind uses the
            // packing layout.
            var data = FillFormsData(combinedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream manifestResourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generate = new FireFormCode.Generate(manifestResourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.OCR);

            foreach (var page in data)
            {
                generate.ApplyDataToPage(page);
            }

            // The temp file exists only long enough to be read into memory. The MemoryStream is
            // handed back at position 0 for the caller to read and dispose.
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

            // Unlike PrintToPDF, this saves to file paths, which Render prints using the
            // pre-printed position and size offsets.
            var pdfPaths = generate.SaveToFiles();

            var render = new Render(pdfPaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Returns one list per page. Names containing '#' receive the slot number, so repeated
        /// template fields on a page stay distinct.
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
                            // Renaming the clone rather than field leaves the source list
                            // unchanged, which matters because it is reused on each pass of i.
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
                // count tracks the current slot and runs from 1 up to numberOfFormsPerPage before
                // the page is stored.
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
                        // Zeroed here because count++ follows at once and brings it back to 1.
                        count = 0;
                        page = new List<FieldData>();
                    }
                    count++;
                }
                // Stores the trailing page when the forms ran out before the page was closed.
                if (page.Count > 0)
                    dataList.Add(page);
            }
            return dataList;
        }
    }
}
