/*
 * Fills one embedded PDF template with 1099-SA records, returning the result as a memory stream or
 * sending it to print. PrintToPDF and Print share every step up to saving. They filter the input
 * to I_1099_SA items, turn each _1099_SA into FieldData, lay the data out in FillFormsData with
 * FORMS_PER_PAGE set to 0, and apply each page list to a Generate over the embedded template.
 * PrintToPDF round-trips through a temporary file, while Print passes the saved files and the
 * pre-printed offsets to Render. No state is shared between calls.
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
    [FormType("1099-SA"), PrintAttribute("5125_LSAC-1099SA-2020-Backer.pdf"), FormYear(2020)]
    public class Print_5125_LSAC_1099SA_2020_Backer : IPrint
    {
        /// <summary>
        /// The manifest resource name handed to GetManifestResourceStream; the lookup is by this
        /// exact string, not by the PDF name in PrintAttribute.
        /// </summary>
        public const string RESOURCE_NAME = "bc4371c7-c81d-4df8-bd1b-ee3d0f67aae0";
        /// <summary>
        /// Traced through FillFormsData with 0: in the Federal branch the copy loop never runs, so
        /// each record yields an empty page list. In the other branch 1 &gt;= 0 is true at once, so
        /// each record gets its own page with suffix 1 on its # names.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;
        /// <summary>
        /// Returns, in input order, the objects whose runtime type implements I_1099_SA, cast to
        /// it; other objects are skipped, and a null element throws at GetType.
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

            // Reached when nothing in the input implements I_1099_SA, including an empty list, so
            // no template is opened.
            if (items.Count == 0)
            {
                throw (new Exception("No printable forms found"));
            }

            List<List<FieldData>> formTextsData = new List<List<FieldData>>();

            foreach (I_1099_SA form in items)
            {
                // Any I_1099_SA that is not a _1099_SA becomes null here, and ToFieldData then
                // throws NullReferenceException.
                _1099_SA record = form as _1099_SA;
                formTextsData.Add(record.ToFieldData());
            }

            // Only the Federal form kind takes the repeat-per-record branch; every other kind uses
            // page packing.
            List <List<FieldData>> data2Print = FillFormsData(formTextsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Federal);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // The stream is null if the assembly has no resource of this name.
            Stream PdfStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Passes the draft flag and whether the output is Electronic.
            var generate = new Generate(PdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Electronic);

            foreach (List<FieldData> formData in data2Print)
                generate.ApplyDataToPage(formData);

            // Copy the PDF into a memory-stream
            var tempFile = Path.GetTempFileName();
            generate.Save(tempFile);

            // Reading every byte before the delete keeps the returned stream independent of the
            // temporary file. Position 0 puts the reader at the start.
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

            // Print keeps its output in files for Render, which also takes the pre-printed offset
            // and size offset.
            var tempFiles = generate.SaveToFiles();

            var render = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            render.PrintPdf();
        }
        /// <summary>
        /// Builds the per-page FieldData lists from the per-record lists. Each output field is a
        /// clone, so the suffixing below reassigns names on the clones only.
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
                            // A # in the name marks a field that gets a slot number; for example,
                            // Y# turns into Y#1 for slot 1.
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
                // Counts the slot, from 1, that the next record takes on the current page.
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
                        // Set to 0 rather than 1 because formInPage++ follows at once and brings
                        // it back to 1.
                        formInPage = 0;
                        newFormsData = new List<FieldData>();
                    }
                    formInPage++;
                }

                // Adds a last page that was not closed inside the loop; with 0 every record closes
                // its page at once, so this list is empty here.
                if (newFormsData.Count > 0)
                    results.Add(newFormsData);
            }

            return results;
        }
        
    }
}
