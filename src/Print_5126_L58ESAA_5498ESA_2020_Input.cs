/*
 * Turns 5498-ESA form objects into filled PDF pages, one form per page, and either returns them as
 * an in-memory PDF or sends them to a printer. PrintToPDF and Print run the same sequence: filter
 * the input with ExtractOperableItems, convert each form to field data, group the fields into
 * pages with FillFormsData, then apply each page to a Generate built over the embedded template
 * named by RESOURCE_NAME. They differ only at the end, where PrintToPDF round-trips through a temp
 * file and Print hands per-page files to Render. With FORMS_PER_PAGE at 1, both grouping modes of
 * FillFormsData produce the same pages.
 */
using FireFormData;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using FireFormCode;

namespace LanviLor.Forms2020
{
    [FormYear(2020)]
    [FormType("5498-ESA")]
    [Print("5126_L58ESAA-5498ESA-2020-INPUT.pdf")]

    public class Print_5126_L58ESAA_5498ESA_2020_INPUT : IPrint
    {
        public const string RESOURCE_NAME = "23f41950-508c-4cf0-90d9-33395a3a3b45";
        /// <summary>
        /// Passed to FillFormsData, so every page holds exactly one form and every '#' field gets
        /// the suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        public List<I_5498_ESA> ExtractOperableItems(List<object> objects)
        {
            var dataType = typeof(I_5498_ESA);
            // Keeps only items whose runtime type implements I_5498_ESA, in input order; a null
            // element would throw at GetType.
            return objects.Where(q => dataType.IsAssignableFrom(q.GetType())).Select(q => (I_5498_ESA)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Extract matching forms
            var formsData = ExtractOperableItems(forms);
            // Fails the whole call when no input item is a 5498-ESA, so a PDF with no pages is
            // never generated.
            if (formsData.Count == 0)
                throw new Exception("No printable forms found");

            // Get field data from the forms
            var data = new List<List<FieldData>>();
            foreach (var item in formsData)
            {
                // ToFieldData is reached through the concrete 2020 class, so each extracted item
                // must be that class, because as yields null for any other implementation of the
                // interface.
                var recipientForm = item as FireFormData.Forms2020._5498_ESA;
                data.Add(recipientForm.ToFieldData());
            }

            // Fill result
            var result = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Loads the blank template embedded under RESOURCE_NAME; a missing resource gives a
            // null stream.
            var resourcestream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Generate the combined pdf
            var generator = new Generate(resourcestream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Landscape);
            // Pages are applied in the order FillFormsData built them, which follows the input
            // order of the forms.
            foreach (var item in result)
                generator.ApplyDataToPage(item);

            // Save combined pdf to temp file and write to memory stream
            var tempfilename = Path.GetTempFileName();
            generator.Save(tempfilename);
            // Copying the bytes into memory lets the temp file be deleted before returning; the
            // caller owns the returned stream.
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempfilename));
            // Rewinds so the caller reads from the first byte.
            ms.Position = 0;
            File.Delete(tempfilename);
            return ms;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            // Extract matching forms
            var formsData = ExtractOperableItems(forms);
            if (formsData.Count == 0)
                throw new Exception("No printable forms found");

            // Get field data from the forms
            var data = new List<List<FieldData>>();
            foreach (var item in formsData)
            {
                var recipientForm = item as FireFormData.Forms2020._5498_ESA;
                data.Add(recipientForm.ToFieldData());
            }

            // Fill result
            var result = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resourcestream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Generate the combined pdf
            var generator = new Generate(resourcestream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Landscape);
            foreach (var item in result)
                generator.ApplyDataToPage(item);

            // Save pages to temp files and print them
            var tempFiles = generator.SaveToFiles();
            // Render receives one saved file per page, with the pre-printed offsets passed through
            // from the parameters unchanged.
            var printer = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            printer.PrintPdf();
        }

        /// <summary>
        /// Groups per-form field lists into per-page lists; a field whose name contains '#' gets
        /// its slot number on the page appended, so forms sharing a page fill distinct fields, e.g.
        /// 'Name#' in slot 2 becomes 'Name#2'.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var ret = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                // Puts (numberOfFormsPerPage) forms into ret with the same recipient on each form
                foreach (var singleForm in data)
                {
                    var newPage = new List<FieldData>();
                    // Copies the same form into slots 1..numberOfFormsPerPage of one page; with
                    // the value 1 used here that is a single copy.
                    for (int i = 1; i <= numberOfFormsPerPage; ++i)
                    {
                        foreach (var fd in singleForm)
                        {
                            // Cloning keeps the caller's field lists and their names unchanged
                            // when suffixes are appended.
                            var newFd = fd.Clone();
                            if (newFd.Name.Contains("#"))
                            {
                                newFd.Name += i;
                            }
                            newPage.Add(newFd);
                        }
                    }
                    ret.Add(newPage);
                }
            }
            else
            {
                // Puts (numberOfFormsPerPage) forms into ret with unique recipients on each form
                int formNum = 1;
                var newPage = new List<FieldData>();
                foreach (var singleForm in data)
                {
                    foreach (var fd in singleForm)
                    {
                        var newFd = fd.Clone();
                        if (newFd.Name.Contains("#"))
                        {
                            newFd.Name += formNum;
                        }
                        newPage.Add(newFd);
                    }
                    // Once the last slot is filled the page is closed; formNum is reset to 0 so
                    // the increment below starts the next page at slot 1. With one form per page,
                    // every form closes its own page.
                    if (formNum >= numberOfFormsPerPage)
                    {
                        ret.Add(newPage);
                        formNum = 0;
                        newPage = new List<FieldData>(); ;
                    }
                    formNum++;
                }

                // If the final recipients didn't finish filling a page, add them at the end.
                if (newPage.Count > 0)
                    ret.Add(newPage);
            }
            // One inner list per page, in the shape ApplyDataToPage consumes.
            return ret;
        }
    }
}
