/*
 * Fills one embedded PDF template with 1099-SA records and either returns the filled PDF as an
 * in-memory stream or sends it to print. Both public entry points take the same path: keep the
 * I_1099_SA items, turn each _1099_SA into a FieldData list, group those lists into pages in
 * FillFormsData, then apply each page list to a Generate built from the embedded template.
 * PrintToPDF saves to a temporary file and reads it back. Print hands the saved files to Render
 * with the pre-printed offsets. Nothing is kept between calls, and the template is loaded again on
 * each call.
 */
using FireFormCode;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanviLor.Forms2020
{
    [FormType("1099-SA"), PrintAttribute("5124_LSAA_B-1099SA-2020-FrVwng.pdf"), FormYear(2020)]
    public class Print_5124_LSAA_B_1099SA_2020_FrVwng : IPrint
    {
        /// <summary>
        /// Looked up with GetManifestResourceStream, so it must match the embedded resource name
        /// exactly. The file name in PrintAttribute plays no part in that lookup.
        /// </summary>
        public const string RESOURCE_NAME = "31ffcfcc-3b20-4076-8c92-bbc7d1fb0482";
        /// <summary>
        /// With 1, both branches of FillFormsData give the same layout: one page list per record,
        /// and every field name containing # gets the suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        /// <summary>
        /// Keeps, in input order, only objects whose runtime type implements I_1099_SA, and drops
        /// the rest without notice. A null element throws, because GetType is called on it.
        /// </summary>
        public List<I_1099_SA> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_SA);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_1099_SA)q).ToList();
        }
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Prepare objects for computer operations
            List<I_1099_SA> items = ExtractOperableItems(forms);

            // An input with no I_1099_SA items, including an empty list, stops here before any
            // template is loaded.
            if (items.Count == 0)
            {
                throw (new Exception("No printable forms found"));
            }

            List<List<FieldData>> formTextsData = new List<List<FieldData>>();

            foreach (I_1099_SA form in items)
            {
                // The as cast yields null for an I_1099_SA that is not a _1099_SA, and ToFieldData
                // then throws NullReferenceException.
                _1099_SA record = form as _1099_SA;
                formTextsData.Add(record.ToFieldData());
            }

            // The Federal form kind selects the branch that repeats each record FORMS_PER_PAGE
            // times on a page of its own. Any other kind packs different records onto shared
            // pages.
            List <List<FieldData>> data2Print = FillFormsData(formTextsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Federal);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // GetManifestResourceStream returns null when no resource has this name.
            Stream PdfStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The last two arguments carry the draft flag and whether the print type is
            // Electronic.
            var generate = new Generate(PdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Electronic);

            foreach (List<FieldData> formData in data2Print)
                generate.ApplyDataToPage(formData);

            // Copy the PDF into a memory-stream
            var tempFile = Path.GetTempFileName();
            // Path.GetTempFileName has already created an empty file with a unique name, and Save
            // writes into it.
            generate.Save(tempFile);

            // All bytes are read into memory before the delete, so the returned stream does not
            // depend on the file. Position 0 lets the caller read from the start.
            var res = new MemoryStream(File.ReadAllBytes(tempFile)) { Position = 0 };

            File.Delete(tempFile);

            return res;
        }
        public void Print(List<object> forms, PrintParameters parameters)
        {
            // Prepare objects for computer operations
            List<I_1099_SA> items = ExtractOperableItems(forms);

            if (items.Count == 0)
            {
                throw (new Exception("No printable forms found"));
            }

            List<List<FieldData>> formTextsData = new List<List<FieldData>>();
             
            foreach (I_1099_SA form in items)
            {
                _1099_SA record = form as _1099_SA;
                formTextsData.Add(record.ToFieldData());
            }

            List<List<FieldData>> data2Print = FillFormsData(formTextsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Federal);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            Stream PdfStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generate = new Generate(PdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Electronic);

            foreach (List<FieldData> formData in data2Print)
                generate.ApplyDataToPage(formData);

            // Instead of a single file, SaveToFiles gives Render the files it needs, together with
            // the pre-printed position and size offsets.
            var tempFiles = generate.SaveToFiles();

            var render = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            render.PrintPdf();
        }
        /// <summary>
        /// Turns one FieldData list per record into one FieldData list per page, keeping the input
        /// order. The renamed fields are clones, and the input field names are not reassigned here.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> results = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    List<FieldData> newFormsData = new List<FieldData>();

                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var formData in form)
                        {
                            FieldData cloned = formData.Clone();
                            // Only names containing # get the slot number appended. For example,
                            // X# becomes X#1 for the first copy; names without # stay the same in
                            // every copy.
                            if (cloned.Name.Contains("#"))
                                cloned.Name = cloned.Name + i;

                            newFormsData.Add(cloned);
                        }
                    }

                    results.Add(newFormsData);
                }
            }
            else
            {
                // formInPage is the 1-based slot of the current record on the page being filled.
                int formInPage = 1;
                List<FieldData> newFormsData = new List<FieldData>();

                foreach (var form in data)
                {
                    foreach (var formData in form)
                    {
                        FieldData cloned = formData.Clone();
                        if (cloned.Name.Contains("#"))
                            cloned.Name = cloned.Name + formInPage;

                        newFormsData.Add(cloned);
                    }

                    if (formInPage >= numberOfFormsPerPage)
                    {
                        results.Add(newFormsData);
                        // Set to 0 because the increment just below runs straight after, so the
                        // next record starts at slot 1.
                        formInPage = 0;
                        newFormsData = new List<FieldData>();
                    }
                    formInPage++;
                }

                // Adds a last, partly filled page when the record count is not a multiple of
                // numberOfFormsPerPage. With 1, each page is closed right after its record, so
                // this adds nothing.
                if (newFormsData.Count > 0)
                    results.Add(newFormsData);
            }

            return results;
        }
        
    }
}
