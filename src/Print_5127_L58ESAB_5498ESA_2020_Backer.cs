/*
 * Fills the 5498-ESA back-side template from form data and produces either a PDF stream or printed
 * output. The flow matches the other print classes: ExtractOperableItems filters the input, each
 * form becomes a field list, FillFormsData packs the lists into pages, and Generate applies them
 * to the template embedded under RESOURCE_NAME. Because FORMS_PER_PAGE is 0, the packing differs
 * by mode. Same-recipient mode yields one empty field list per form, while distinct-recipient mode
 * yields one page per form with its '#' fields suffixed 1.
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
    [Print("5127_L58ESAB-5498ESA-2020-Backer.pdf")]

    public class Print_5127_L58ESAB_5498ESA_2020_Backer : IPrint
    {
        public const string RESOURCE_NAME = "999f4435-15fa-4dc1-842b-b7c19dc65091";
        /// <summary>
        /// Passed as numberOfFormsPerPage; a zero makes the same-recipient loop run no times and
        /// makes the distinct-recipient page test true after every form.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        public List<I_5498_ESA> ExtractOperableItems(List<object> objects)
        {
            var dataType = typeof(I_5498_ESA);
            // Only items implementing I_5498_ESA pass, in their original order.
            return objects.Where(q => dataType.IsAssignableFrom(q.GetType())).Select(q => (I_5498_ESA)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Extract matching forms
            var formsData = ExtractOperableItems(forms);
            // Rejects input that contains no 5498-ESA item before any template work starts.
            if (formsData.Count == 0)
                throw new Exception("No printable forms found");

            // Get field data from the forms
            var data = new List<List<FieldData>>();
            foreach (var item in formsData)
            {
                // Requires each item to be the concrete 2020 class; any other implementation of
                // the interface gives a null reference from as.
                var recipientForm = item as FireFormData.Forms2020._5498_ESA;
                data.Add(recipientForm.ToFieldData());
            }

            // Fill result
            var result = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The embedded template stream is handed straight to Generate.
            var resourcestream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Generate the combined pdf
            var generator = new Generate(resourcestream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Landscape);
            // Even an empty field list is applied, so the page count still equals the number of
            // forms.
            foreach (var item in result)
                generator.ApplyDataToPage(item);

            // Save combined pdf to temp file and write to memory stream
            var tempfilename = Path.GetTempFileName();
            generator.Save(tempfilename);
            // Reading the bytes first allows the temp file to be deleted right after.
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
            var printer = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            // Sends the per-page files produced by SaveToFiles to the printer.
            printer.PrintPdf();
        }

        /// <summary>
        /// Packs per-form field lists into pages and appends slot numbers to names containing '#'.
        /// With the 0 used by this class, same-recipient mode gives each form an empty page.
        /// Distinct-recipient mode gives each form its own page with suffix 1, e.g. 'Box#' becomes
        /// 'Box#1'.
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
                    // With numberOfFormsPerPage at 0 the condition is false at once, so no fields
                    // are copied and the page stays empty.
                    for (int i = 1; i <= numberOfFormsPerPage; ++i)
                    {
                        foreach (var fd in singleForm)
                        {
                            var newFd = fd.Clone();
                            if (newFd.Name.Contains("#"))
                            {
                                newFd.Name += i;
                            }
                            newPage.Add(newFd);
                        }
                    }
                    // The page is added even when empty, keeping one page per input form.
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
                    // With numberOfFormsPerPage at 0 this is true after every form while formNum
                    // is 1, so each form is closed into its own page.
                    if (formNum >= numberOfFormsPerPage)
                    {
                        ret.Add(newPage);
                        // The reset and the increment below return formNum to 1, so the next form
                        // also gets suffix 1.
                        formNum = 0;
                        newPage = new List<FieldData>(); ;
                    }
                    formNum++;
                }

                // If the final recipients didn't finish filling a page, add them at the end.
                if (newPage.Count > 0)
                    ret.Add(newPage);
            }
            // Because every form closes its own page in the loop, the trailing partial-page add
            // never runs for this class.
            return ret;
        }
    }
}
