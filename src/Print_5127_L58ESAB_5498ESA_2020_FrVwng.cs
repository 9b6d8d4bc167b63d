/*
 * Turns 5498-ESA records into filled pages of an embedded PDF template and either returns the
 * document as a stream or prints it. Both public methods work the same way up to the output step.
 * They select the records, convert each one to FieldData, group the field lists into pages with
 * FillFormsData, and apply each page in order to a Generate opened on the template. PrintToPDF
 * ends by returning the saved bytes, while Print ends by handing saved files to Render. No state
 * is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FireFormCode;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;

namespace LanviLor.Forms2020
{
    /// <summary>
    /// The template that is loaded comes from RESOURCE_NAME below; the Print attribute's file name
    /// is not read in this class.
    /// </summary>
    [FormType("5498-ESA")]
    [FormYear(2020)]
    [Print("5127_L58ESAB-5498ESA-2020-FrVwng.pdf")]
    public class Print_5127_L58ESAB_5498ESA_2020_FrVwng : IPrint
    {
        /// <summary>
        /// Manifest resource name in the executing assembly; a mismatch makes
        /// GetManifestResourceStream return null.
        /// </summary>
        public const string RESOURCE_NAME = "9dfe03ae-fcd2-48d3-adc5-929dd21fc059";
        /// <summary>
        /// One form per page, so every "#" field is suffixed with 1 in both modes.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Any object whose runtime type implements I_5498_ESA is kept, in input order; other
        /// objects are skipped without error, and a null element throws at GetType.
        /// </summary>
        public List<I_5498_ESA> ExtractOperableItems(List<object> objects)
        {
            var t = typeof(I_5498_ESA);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (I_5498_ESA) q).ToList();

        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);
            // Throws when nothing printable remains after filtering, so later steps never see an
            // empty list.
            if (items.Count == 0) throw new Exception("No printable forms found");
            var data = new List<List<FieldData>>();
            foreach (var form in items)
            {
                var record = form as _5498_ESA;
                data.Add(record.ToFieldData());
            }

            // The flag is true only for the OriginalOrder form kind, which selects copy mode.
            var pagefills = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OriginalOrder);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var gen = new Generate(resource, parameters.IsDraft,parameters.PrintType==PrintParameters.PrintTypeEnum.Standard);

            foreach (var pagefill in pagefills)
            {
                gen.ApplyDataToPage(pagefill);
            }
            // Saving goes through a temporary file whose bytes are copied into memory before the
            // file is deleted.
            var tmp = System.IO.Path.GetTempFileName();
            gen.Save(tmp);
            var res = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tmp));
            // Reset so the caller starts reading at the beginning of the PDF.
            res.Position = 0;
            System.IO.File.Delete(tmp);
            return res;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);
            if (items.Count == 0) throw new Exception("No printable forms found");
            var data = new List<List<FieldData>>();
            foreach (var form in items)
            {
                var record = form as _5498_ESA;
                data.Add(record.ToFieldData());
            }

            var pagefills = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OriginalOrder);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var gen = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Standard);

            foreach (var pagefill in pagefills)
            {
                gen.ApplyDataToPage(pagefill);
            }

            // Files are saved and passed to Render with the pre-printed offsets; nothing is
            // returned.
            var files = gen.SaveToFiles();
            var printer = new FireFormCode.Render(files,parameters.PrePrintedOffset,parameters.PrePrintedSizeOffset);
            printer.PrintPdf();
        }

        /// <summary>
        /// Takes the entry and produces a serise of pagefills that correspond to setting numberOfFormsPerPage into the fields
        /// metols will be left as-is on this transformation.
        /// </summary>
        /// <param name="data">The data entry</param>
        /// <param name="numberOfFormsPerPage"></param>
        /// <param name="sameRecipientPerPage">Try to set each data multiple times on the page</param>
        /// <returns>The set of fields sets that will be on each page. there should be as many enumerables as there are pages.</returns>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var res = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            { 
                foreach (var form in data)
                {
                    var newPage = new List<FieldData>();
                    // Repeats the form numberOfFormsPerPage times; a "#" field gets the copy
                    // number as suffix, and any other field is added once per copy unchanged.
                    for (int formsOnPage = 1; !(formsOnPage > numberOfFormsPerPage); formsOnPage++)
                    {
                        foreach (var field in form)
                        {
                            // Cloning lets the name change without altering the record's own
                            // FieldData.
                            var newfield = field.Clone();
                            if (newfield.Name.Contains("#"))
                                newfield.Name = newfield.Name + formsOnPage;
                            newPage.Add(newfield);
                        }
                    }
                    res.Add(newPage);
                }
            }
            else
            {
                // Packing mode: formsOnPage is the slot within the current page and is appended to
                // "#" fields.
                int formsOnPage = 1;
                List<FieldData> newPage = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        var newfield = field.Clone();
                        if (newfield.Name.Contains("#"))
                            newfield.Name = newfield.Name + formsOnPage;
                        newPage.Add(newfield);
                    }

                    // With 1 per page, every form closes its page, so three forms produce three
                    // pages. Setting 0 lets the increment below restore slot 1.
                    if (formsOnPage >= numberOfFormsPerPage)
                    {
                        res.Add(newPage);
                        formsOnPage = 0;
                        newPage = new List<FieldData>();
                    }
                    formsOnPage++;
                }
                // Adds the last unfinished page; with 1 per page none is left over.
                if (newPage.Count > 0)
                    res.Add(newPage);
            }
            return res;
        }

    }
}
