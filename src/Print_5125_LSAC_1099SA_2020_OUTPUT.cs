/*
 * Fills one embedded three-slot PDF template with 1099-SA records and returns it as a memory
 * stream or sends it to print. Both public methods filter the input to I_1099_SA items, turn each
 * _1099_SA into FieldData, and lay the lists out in FillFormsData with three slots per page. They
 * then apply each page list to a Generate over the template. PrintToPDF goes through a temporary
 * file that it deletes, while Print gives the saved files and pre-printed offsets to Render.
 * Nothing is stored between calls.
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
    [FormType("1099-SA"), PrintAttribute("5125_LSAC-1099SA-2020-OUTPUT.pdf"), FormYear(2020)]
    public class Print_5125_LSAC_1099SA_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// The template is found by this exact manifest resource name, not by the PDF name in
        /// PrintAttribute.
        /// </summary>
        public const string RESOURCE_NAME = "e59c4898-cac5-47bd-b7e1-e3498e32decf";
        /// <summary>
        /// Federal trace: each record yields one page whose fields appear three times, suffixed 1,
        /// 2 and 3. Non-Federal with 4 records: records 1–3 fill page one as slots 1–3, and record
        /// 4 sits alone on page two as slot 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;
        /// <summary>
        /// Keeps, in order, the objects whose runtime type implements I_1099_SA; a null element
        /// throws at GetType.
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

            // Stops an input with no I_1099_SA items before the template is opened.
            if (items.Count == 0)
            {
                throw (new Exception("No printable forms found"));
            }

            List<List<FieldData>> formTextsData = new List<List<FieldData>>();

            foreach (I_1099_SA form in items)
            {
                // Gives null, and a NullReferenceException at ToFieldData, for any I_1099_SA that
                // is not a _1099_SA.
                _1099_SA record = form as _1099_SA;
                formTextsData.Add(record.ToFieldData());
            }

            // Federal repeats one record across all three slots of its page; other kinds put up to
            // three records on each page.
            List <List<FieldData>> data2Print = FillFormsData(formTextsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Federal);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // Null comes back if no resource carries this name.
            Stream PdfStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Passes the draft flag and whether the print type is Electronic.
            var generate = new Generate(PdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Electronic);

            foreach (List<FieldData> formData in data2Print)
                generate.ApplyDataToPage(formData);

            // Copy the PDF into a memory-stream
            var tempFile = Path.GetTempFileName();
            generate.Save(tempFile);

            // All bytes are loaded before the delete, so the stream outlives the file; reading
            // starts at Position 0.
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

            // Render receives the saved files and the pre-printed position and size offsets.
            var tempFiles = generate.SaveToFiles();

            var render = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            render.PrintPdf();
        }
        /// <summary>
        /// Produces one FieldData list per page from the per-record lists, renaming clones so that
        /// each # field names its slot.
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
                            // Only # names get the slot number; for example, A# becomes A#1, A#2
                            // and A#3 in the three copies.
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
                // Slot, from 1 to 3, of the record being added to the current page.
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
                        // Reset to 0 because formInPage++ right below makes it 1 for the next
                        // page.
                        formInPage = 0;
                        newFormsData = new List<FieldData>();
                    }
                    formInPage++;
                }

                // With 5 records, record 4 is in slot 1 and record 5 in slot 2, with no third
                // record to close the page, so that two-slot page is added here.
                if (newFormsData.Count > 0)
                    results.Add(newFormsData);
            }

            return results;
        }
        
    }
}
