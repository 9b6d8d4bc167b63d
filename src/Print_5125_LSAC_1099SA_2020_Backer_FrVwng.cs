/*
 * Fills one embedded PDF template with 1099-SA records, either as an in-memory PDF or as a print
 * job. Each public method filters the input to I_1099_SA items, converts each _1099_SA to
 * FieldData, groups the lists into pages through FillFormsData with one record per page, and
 * applies each page list in turn to a Generate over the template. PrintToPDF saves to a temporary
 * file, reads it back and deletes it. Print saves to files and gives them to Render with the
 * pre-printed offsets. Calls share no state.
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
    [FormType("1099-SA"), PrintAttribute("5125_LSAC-1099SA-2020-Backer-FrVwng.pdf"), FormYear(2020)]
    public class Print_5125_LSAC_1099SA_2020_Backer_FrVwng : IPrint
    {
        /// <summary>
        /// Exact manifest resource name of the template, used with GetManifestResourceStream rather
        /// than the PDF name in PrintAttribute.
        /// </summary>
        public const string RESOURCE_NAME = "63c5db14-9cb5-44cc-9b3d-66fa2a91e915";
        /// <summary>
        /// With 1, Federal and non-Federal layouts match: each record fills one page, and its #
        /// names get the suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        /// <summary>
        /// Filters by runtime type with IsAssignableFrom and keeps input order; a null in the list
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

            // No I_1099_SA in the input, or an empty input, throws before any PDF work.
            if (items.Count == 0)
            {
                throw (new Exception("No printable forms found"));
            }

            List<List<FieldData>> formTextsData = new List<List<FieldData>>();

            foreach (I_1099_SA form in items)
            {
                // Items that implement I_1099_SA but are not _1099_SA turn into null here, so
                // ToFieldData throws.
                _1099_SA record = form as _1099_SA;
                formTextsData.Add(record.ToFieldData());
            }

            // A Federal form kind asks for each record to be repeated FORMS_PER_PAGE times; other
            // kinds pack records side by side.
            List <List<FieldData>> data2Print = FillFormsData(formTextsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Federal);

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // Null is returned if the resource name is not found in this assembly.
            Stream PdfStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // Arguments are the template stream, the draft flag and whether the print type is
            // Electronic.
            var generate = new Generate(PdfStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Electronic);

            foreach (List<FieldData> formData in data2Print)
                generate.ApplyDataToPage(formData);

            // Copy the PDF into a memory-stream
            var tempFile = Path.GetTempFileName();
            generate.Save(tempFile);

            // The bytes are copied into memory before the temporary file is deleted; Position 0
            // makes the stream readable from its start.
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

            // Files from SaveToFiles go to Render together with the pre-printed position and size
            // offsets.
            var tempFiles = generate.SaveToFiles();

            var render = new Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            render.PrintPdf();
        }
        /// <summary>
        /// Returns one FieldData list per page built from cloned fields, with # names suffixed by
        /// their slot on the page.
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
                            // Suffixing applies only to names containing #; for example, Z#
                            // becomes Z#1, while other names are added unchanged.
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
                // 1-based slot on the current page for the next record.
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
                        // 0 here becomes 1 after the increment below, so the next page starts at
                        // slot 1.
                        formInPage = 0;
                        newFormsData = new List<FieldData>();
                    }
                    formInPage++;
                }

                // Catches a last, partly filled page; with one record per page no fields remain at
                // this point.
                if (newFormsData.Count > 0)
                    results.Add(newFormsData);
            }

            return results;
        }
        
    }
}
