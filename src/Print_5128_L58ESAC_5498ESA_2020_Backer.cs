/*
 * Prints 5498-ESA records onto an embedded PDF template, producing either a PDF stream or printer
 * output. Records are filtered from a mixed list, each is converted to a FieldData list, and
 * FillFormsData groups the lists into pages. Each page is then applied in order to a Generate
 * opened on the template resource. PrintToPDF and Print share these steps and differ only in how
 * the finished document leaves the class. Besides its constants the class holds no state.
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
    /// RESOURCE_NAME, not the Print attribute's file name, decides which template this class opens.
    /// </summary>
    [FormType("5498-ESA")]
    [FormYear(2020)]
    [Print("5128_L58ESAC-5498ESA-2020-Backer.pdf")]
    public class Print_5128_L58ESAC_5498ESA_2020_Backer : IPrint
    {
        /// <summary>
        /// Must equal an embedded manifest resource name in the executing assembly, or
        /// GetManifestResourceStream returns null.
        /// </summary>
        public const string RESOURCE_NAME = "69a2af9c-e0dc-40d5-a465-f458b4c0af14";
        /// <summary>
        /// Passed as numberOfFormsPerPage; in packing mode 0 behaves like 1, because the test 1
        /// &gt;= 0 closes a page after each form.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        /// <summary>
        /// Keeps objects whose runtime type implements I_5498_ESA, in their original order; others
        /// are dropped silently, and a null element throws at GetType.
        /// </summary>
        public List<I_5498_ESA> ExtractOperableItems(List<object> objects)
        {
            var t = typeof(I_5498_ESA);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (I_5498_ESA) q).ToList();

        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);
            // Nothing printable left after filtering ends the call before the template is read.
            if (items.Count == 0) throw new Exception("No printable forms found");
            var data = new List<List<FieldData>>();
            foreach (var form in items)
            {
                var record = form as _5498_ESA;
                data.Add(record.ToFieldData());
            }

            // Copy mode applies only when the form kind is OriginalOrder.
            var pagefills = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OriginalOrder);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var gen = new Generate(resource, parameters.IsDraft,parameters.PrintType==PrintParameters.PrintTypeEnum.Standard);

            foreach (var pagefill in pagefills)
            {
                gen.ApplyDataToPage(pagefill);
            }
            // The document is saved to a temporary file, loaded into memory and the file removed,
            // so no file outlives the call.
            var tmp = System.IO.Path.GetTempFileName();
            gen.Save(tmp);
            var res = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tmp));
            // Positioned at 0 so reading starts at the first byte.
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

            // Print saves to files and lets Render print them, passing the pre-printed offsets
            // from the parameters.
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
                    // The copy number runs from 1 up to numberOfFormsPerPage and is appended only
                    // to names containing "#".
                    for (int formsOnPage = 1; !(formsOnPage > numberOfFormsPerPage); formsOnPage++)
                    {
                        foreach (var field in form)
                        {
                            // Working on a clone keeps the record's own FieldData names unchanged.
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
                // Packing mode: forms fill pages in order, and formsOnPage is the slot suffix for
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

                    // With 0 per page the test is true for every form, so two forms give two
                    // pages, each using slot 1. The reset to 0 followed by the increment restores
                    // slot 1.
                    if (formsOnPage >= numberOfFormsPerPage)
                    {
                        res.Add(newPage);
                        formsOnPage = 0;
                        newPage = new List<FieldData>();
                    }
                    formsOnPage++;
                }
                // Adds a final partial page; with 0 per page nothing is pending here.
                if (newPage.Count > 0)
                    res.Add(newPage);
            }
            return res;
        }

    }
}
