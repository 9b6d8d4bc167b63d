/*
 * Fills a 5498-ESA PDF template that holds three forms per page, either returning the combined PDF
 * as a stream or printing it. Both public entry points filter the input to I_5498_ESA items, turn
 * each into a field list, pack those lists into pages with FillFormsData, and apply every page to
 * a Generate loaded from the embedded resource RESOURCE_NAME. PrintToPDF saves one combined file
 * and reads it back into memory, while Print saves per-page files and passes them to Render. The
 * page packing depends on whether the caller asked for the same recipient repeated on a page or
 * distinct recipients.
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
    [Print("5126_L58ESAA-5498ESA-2020-OUTPUT.pdf")]

    public class Print_5126_L58ESAA_5498ESA_2020_OUTPUT : IPrint
    {
        public const string RESOURCE_NAME = "d201c150-61c2-41fa-bde3-e561576b19a5";
        /// <summary>
        /// Three slots per page: field names containing '#' get the suffix 1, 2 or 3 depending on
        /// the slot a form lands in.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        public List<I_5498_ESA> ExtractOperableItems(List<object> objects)
        {
            var dataType = typeof(I_5498_ESA);
            // Filters by runtime type against the interface and keeps input order; non-matching
            // objects are dropped silently.
            return objects.Where(q => dataType.IsAssignableFrom(q.GetType())).Select(q => (I_5498_ESA)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Extract matching forms
            var formsData = ExtractOperableItems(forms);
            // An input with no 5498-ESA items is rejected here rather than producing an empty
            // document.
            if (formsData.Count == 0)
                throw new Exception("No printable forms found");

            // Get field data from the forms
            var data = new List<List<FieldData>>();
            foreach (var item in formsData)
            {
                // The cast targets the concrete 2020 data class, so input items must be of that
                // class for ToFieldData to be called.
                var recipientForm = item as FireFormData.Forms2020._5498_ESA;
                data.Add(recipientForm.ToFieldData());
            }

            // Fill result
            var result = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The template comes from the assembly's manifest resources; GetManifestResourceStream
            // returns null if the name is not embedded.
            var resourcestream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Generate the combined pdf
            var generator = new Generate(resourcestream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Landscape);
            foreach (var item in result)
                generator.ApplyDataToPage(item);

            // Save combined pdf to temp file and write to memory stream
            var tempfilename = Path.GetTempFileName();
            // Writes the whole multi-page document to the temp path created just above.
            generator.Save(tempfilename);
            // The file is fully read before deletion, so the returned stream does not depend on
            // the temp file.
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(tempfilename));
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
            // Printing works from the per-page files saved just above, together with the offsets
            // from the parameters.
            var printer = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            printer.PrintPdf();
        }

        /// <summary>
        /// Builds pages of up to numberOfFormsPerPage forms. For five forms in distinct-recipient
        /// mode, forms 1 to 3 fill slots 1 to 3 of page one, and forms 4 and 5 fill slots 1 and 2
        /// of a second page added after the loop. In same-recipient mode each form is copied into
        /// slots 1 to 3, giving five full pages.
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
                    // Each pass writes another copy of the same form, so i becomes the slot
                    // suffix.
                    for (int i = 1; i <= numberOfFormsPerPage; ++i)
                    {
                        foreach (var fd in singleForm)
                        {
                            var newFd = fd.Clone();
                            // Only names containing '#' are slot-specific; all other fields are
                            // added with their names unchanged, once per copy.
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
                    // Closes the page after its third form; setting formNum to 0 before the
                    // increment makes the next form use slot 1.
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
            // Pages come back in input order, with a partial final page only in distinct-recipient
            // mode.
            return ret;
        }
    }
}
