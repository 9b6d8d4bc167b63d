/*
 * Fills a three-slot 5498-ESA template from a list of form objects and either returns the combined
 * PDF in memory or prints it page by page. The matching forms are converted to field lists,
 * grouped by FillFormsData, and written onto the template loaded from the embedded resource named
 * by RESOURCE_NAME. Both entry points share this pipeline and part ways only when saving:
 * PrintToPDF saves a single file and reads it back into a MemoryStream, while Print saves separate
 * files and passes them to Render with the pre-printed offsets.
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
    [Print("5127_L58ESAB-5498ESA-2020-OUTPUT.pdf")]

    public class Print_5127_L58ESAB_5498ESA_2020_OUTPUT : IPrint
    {
        public const string RESOURCE_NAME = "752202b7-242c-434e-bb0d-1ac64fb5fe43";
        /// <summary>
        /// With three slots, a form's '#' fields get suffix 1, 2 or 3 from its position on the
        /// page.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        public List<I_5498_ESA> ExtractOperableItems(List<object> objects)
        {
            var dataType = typeof(I_5498_ESA);
            // Any object whose type does not implement I_5498_ESA is ignored; order is preserved.
            return objects.Where(q => dataType.IsAssignableFrom(q.GetType())).Select(q => (I_5498_ESA)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Extract matching forms
            var formsData = ExtractOperableItems(forms);
            // Throws before loading the template when filtering leaves nothing to print.
            if (formsData.Count == 0)
                throw new Exception("No printable forms found");

            // Get field data from the forms
            var data = new List<List<FieldData>>();
            foreach (var item in formsData)
            {
                // The concrete 2020 class supplies ToFieldData, so extracted items must be that
                // class and not just the interface.
                var recipientForm = item as FireFormData.Forms2020._5498_ESA;
                data.Add(recipientForm.ToFieldData());
            }

            // Fill result
            var result = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // A name not present among the assembly's embedded resources yields a null stream
            // here.
            var resourcestream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Generate the combined pdf
            var generator = new Generate(resourcestream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Landscape);
            // Each inner list fills one template page, in order.
            foreach (var item in result)
                generator.ApplyDataToPage(item);

            // Save combined pdf to temp file and write to memory stream
            var tempfilename = Path.GetTempFileName();
            generator.Save(tempfilename);
            // The returned stream is independent of the temp file, which is deleted next.
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempfilename));
            // A stream built from a byte array starts readable from position 0, and this
            // assignment keeps it at the start for the caller.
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
            // Per-page temp files from SaveToFiles are the input to printing; the offsets are
            // forwarded as given.
            var printer = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            printer.PrintPdf();
        }

        /// <summary>
        /// In distinct-recipient mode, forms fill slots 1 to 3 in turn and a page is emitted after
        /// each third form; with seven forms the pages hold forms 1–3, 4–6, and 7 alone, the last
        /// added after the loop. Same-recipient mode repeats each form in all three slots.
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
                    for (int i = 1; i <= numberOfFormsPerPage; ++i)
                    {
                        foreach (var fd in singleForm)
                        {
                            // A clone is renamed rather than the original, so the same source
                            // field can be reused with each slot suffix.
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
                            // formNum is the form's slot on the current page, e.g. the fifth form
                            // in this mode is in slot 2.
                            newFd.Name += formNum;
                        }
                        newPage.Add(newFd);
                    }
                    if (formNum >= numberOfFormsPerPage)
                    {
                        ret.Add(newPage);
                        formNum = 0;
                        // A fresh list is needed because the closed page is already stored in ret.
                        newPage = new List<FieldData>(); ;
                    }
                    // Advances to the next slot; after a reset this makes the next form slot 1.
                    formNum++;
                }

                // If the final recipients didn't finish filling a page, add them at the end.
                if (newPage.Count > 0)
                    ret.Add(newPage);
            }
            // Each inner list is one page of cloned, renamed fields for ApplyDataToPage.
            return ret;
        }
    }
}
