/*
 * Fills an embedded PDF template with 5498-ESA records and either returns the result as an
 * in-memory PDF or sends it to a printer. PrintToPDF and Print follow the same path.
 * ExtractOperableItems picks out the records, each record becomes a FieldData list, and
 * FillFormsData groups those lists into one field list per page. Each page is then applied in turn
 * to a Generate built from the template. Only the final output step differs between the two
 * methods, and the class keeps no state beyond its two constants.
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
    /// The attributes label this printer with form type, year and a PDF file name, but the template
    /// actually opened is chosen by RESOURCE_NAME, not by the Print attribute.
    /// </summary>
    [FormType("5498-ESA")]
    [FormYear(2020)]
    [Print("5127_L58ESAB-5498ESA-2020-Backer-FrVwing.pdf")]
    public class Print_5127_L58ESAB_5498ESA_2020_Backer_FrVwing : IPrint
    {
        /// <summary>
        /// Must match the name of a manifest resource embedded in the executing assembly; otherwise
        /// GetManifestResourceStream returns null.
        /// </summary>
        public const string RESOURCE_NAME = "230ed1eb-ebb7-4639-b65b-fca8a2a4dcce";
        /// <summary>
        /// With 1, every page holds a single form, so fields whose names contain "#" always get the
        /// suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Filters on runtime type and keeps input order; objects not implementing I_5498_ESA are
        /// dropped silently, and a null element throws when GetType is called on it.
        /// </summary>
        public List<I_5498_ESA> ExtractOperableItems(List<object> objects)
        {
            var t = typeof(I_5498_ESA);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (I_5498_ESA) q).ToList();

        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);
            // An input with no 5498-ESA objects stops here, before the template is opened.
            if (items.Count == 0) throw new Exception("No printable forms found");
            var data = new List<List<FieldData>>();
            foreach (var form in items)
            {
                var record = form as _5498_ESA;
                data.Add(record.ToFieldData());
            }

            // Copy mode is used only for the OriginalOrder form kind; every other kind packs forms
            // in order.
            var pagefills = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OriginalOrder);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var gen = new Generate(resource, parameters.IsDraft,parameters.PrintType==PrintParameters.PrintTypeEnum.Standard);

            foreach (var pagefill in pagefills)
            {
                gen.ApplyDataToPage(pagefill);
            }
            // The document is saved to a temporary file, read back whole and the file deleted, so
            // the returned stream depends on no file.
            var tmp = System.IO.Path.GetTempFileName();
            gen.Save(tmp);
            var res = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tmp));
            // Rewound so the caller reads from the first byte.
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

            // Print writes files instead of a stream and passes them to Render together with the
            // pre-printed offset values from the parameters.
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
                    // Runs once for each copy, 1 through numberOfFormsPerPage, so a field without
                    // "#" is added once per copy under its unchanged name.
                    for (int formsOnPage = 1; !(formsOnPage > numberOfFormsPerPage); formsOnPage++)
                    {
                        foreach (var field in form)
                        {
                            // Cloning leaves the record's own FieldData untouched when the name is
                            // changed.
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

                    // With 1 per page this test passes for every form, so two forms give two
                    // pages. The reset to 0 plus the increment below brings the slot back to 1.
                    if (formsOnPage >= numberOfFormsPerPage)
                    {
                        res.Add(newPage);
                        formsOnPage = 0;
                        newPage = new List<FieldData>();
                    }
                    formsOnPage++;
                }
                // Adds a final, partly filled page; with 1 per page the list is always empty by
                // this point.
                if (newPage.Count > 0)
                    res.Add(newPage);
            }
            return res;
        }

    }
}
