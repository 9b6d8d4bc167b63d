/*
 * Fills a three-form-per-page embedded PDF template with 5498-ESA records and returns the PDF as a
 * stream or prints it. Records are picked from a mixed list, converted to FieldData lists, and
 * grouped into pages by FillFormsData, which gives each form a numbered slot on its page. Each
 * page is then applied in order to a Generate opened on the template. The two public methods
 * differ only in their final output step, and the class keeps no state between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using FireFormCode;

namespace LanviLor.Forms2020
{
    /// <summary>
    /// The template used is the resource named by RESOURCE_NAME; the Print attribute's file name is
    /// not used here.
    /// </summary>
    [FormType("5498-ESA")]
    [FormYear(2020)]
    [Print("5128_L58ESAC-5498ESA-2020-OUTPUT.pdf")]
    public class Print_5128_L58ESAC_5498ESA_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Must match an embedded manifest resource name in the executing assembly, or
        /// GetManifestResourceStream returns null.
        /// </summary>
        public const string RESOURCE_NAME = "06cc4bda-2f4b-42fa-8050-ada8db6d242e";
        /// <summary>
        /// Three slots per page; "#" field names are suffixed 1, 2 or 3 to address one slot.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Keeps objects implementing I_5498_ESA in input order and silently drops the rest; a null
        /// element throws at GetType.
        /// </summary>
        public List<I_5498_ESA> ExtractOperableItems(List<object> objects)
        {
            var t = typeof(I_5498_ESA);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (I_5498_ESA) q).ToList();

        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);
            // Throws when no 5498-ESA object was found, before any template work.
            if (items.Count == 0) throw new Exception("No printable forms found");
            var data = new List<List<FieldData>>();
            foreach (var form in items)
            {
                var record = form as _5498_ESA;
                data.Add(record.ToFieldData());
            }

            // Copy mode, with three copies of each record on its own page, is chosen only for the
            // OriginalOrder form kind.
            var pagefills = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OriginalOrder);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var gen = new Generate(resource, parameters.IsDraft,parameters.PrintType==PrintParameters.PrintTypeEnum.Standard);

            foreach (var pagefill in pagefills)
            {
                gen.ApplyDataToPage(pagefill);
            }
            // Saves to a temporary file, copies its bytes into memory and deletes the file before
            // returning.
            var tmp = System.IO.Path.GetTempFileName();
            gen.Save(tmp);
            var res = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tmp));
            // Rewound so the caller reads from the start.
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

            // Print sends saved files to Render with the pre-printed offsets instead of returning
            // a stream.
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
                    // With 3, the form is written three times, so a field named "X#" becomes X#1,
                    // X#2 and X#3, while fields without "#" appear three times unchanged.
                    for (int formsOnPage = 1; !(formsOnPage > numberOfFormsPerPage); formsOnPage++)
                    {
                        foreach (var field in form)
                        {
                            // The clone is renamed, so the record's own FieldData keeps its name
                            // for the next copy.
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
                // Packing mode: forms fill consecutive slots, and formsOnPage is the slot number.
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

                    // Five forms give a page with forms 1 to 3 in slots 1 to 3, then forms 4 and 5
                    // in slots 1 and 2. The reset to 0 plus the increment below restarts the slot
                    // at 1.
                    if (formsOnPage >= numberOfFormsPerPage)
                    {
                        res.Add(newPage);
                        formsOnPage = 0;
                        newPage = new List<FieldData>();
                    }
                    formsOnPage++;
                }
                // Adds the unfinished last page, such as the one holding forms 4 and 5 above.
                if (newPage.Count > 0)
                    res.Add(newPage);
            }
            return res;
        }

    }
}
