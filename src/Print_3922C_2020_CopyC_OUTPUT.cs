/*
 * Packs I_3922 records three to a page on an embedded template. PrintToPDF and Print both filter
 * the input, convert each record with ToFieldData, group the lists into pages with FillFormsData
 * and apply the pages in order to a Generate built from the resource. PrintToPDF then returns the
 * PDF bytes in memory, and Print renders saved page files.
 */
using System;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using FireFormInterfaces.Forms2020;
using FireFormData.Forms2020;
using FireFormCode;
using FireFormInterfaces;

namespace LanviLor.Forms2020
{
    [FormType("3922")]
    [FormYear(2020)]
    [Print("3922C_2020-CopyC-OUTPUT.pdf")]
    public class Print_3922C_2020_CopyC_OUTPUT : IPrint
    {
        public const string RESOURCE_NAME = "5e60f2c6-01fb-44fb-9651-29c25682940a";
        /// <summary>
        /// Three forms per page. In non-recipient mode, 7 forms give pages of 3, 3 and 1, with '#'
        /// suffixes 1–3, 1–3 and 1; in recipient mode each page holds three copies of one form,
        /// suffixed 1, 2, 3.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Keeps only objects whose runtime type implements I_3922, in input order; a null element
        /// throws at GetType.
        /// </summary>
        public List<I_3922> ExtractOperableItems(List<object> objects) {
            var type = typeof(I_3922);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_3922)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {

            List<I_3922> formObjects = ExtractOperableItems(forms);
            // Fails early when no I_3922 objects remain, before any resource is opened.
            if (formObjects.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            // Fill the generator layers an ordered list of
            // variable/value arrays.
            List<List<FieldData>> data = new List<List<FieldData>>();

            foreach (I_3922 item in formObjects)
            {
                _3922 record = item as _3922;
                data.Add(record.ToFieldData());
            }
            // The recipient form kind selects the branch that fills a whole page with one form's
            // copies.
            var pdfData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            var assembly = Assembly.GetExecutingAssembly();
            var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrintedPaper);
            foreach (var page in pdfData)
            {
                generator.ApplyDataToPage(page);
            }
            // The PDF is saved to a temp file, copied into memory, and the file is deleted, so
            // only the stream outlives the call.
            var fileName = Path.GetTempFileName();
            generator.Save(fileName);

            var stream = new MemoryStream(File.ReadAllBytes(fileName));
            stream.Position = 0;
            File.Delete(fileName);

            return stream;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {

            List<I_3922> formObjects = ExtractOperableItems(forms);
            if (formObjects.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            // Fill the generator layers an ordered list of
            // variable/value arrays.
            List<List<FieldData>> data = new List<List<FieldData>>();

            foreach (I_3922 item in formObjects)
            {
                _3922 record = item as _3922;
                data.Add(record.ToFieldData());
            }
            var pdfData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            var assembly = Assembly.GetExecutingAssembly();
            var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrintedPaper);
            foreach (var page in pdfData)
            {
                generator.ApplyDataToPage(page);
            }
          
            // Page files from SaveToFiles are handed to Render along with the pre-printed position
            // and size offsets.
            List<string> paths = generator.SaveToFiles();
            Render render = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Maps forms to pages. Recipient mode writes each form n times per page, suffixing '#'
        /// fields with the copy number. Otherwise forms are laid out n per page, suffixed by slot 1
        /// to n: with n = 3, forms A to D give A1 B2 C3, then D1.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage) {
            List<List<FieldData>> ret = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> form in data)
                {
                    List<FieldData> newData = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++) {
                        foreach (FieldData fieldData in form) {
                            FieldData fieldDataNew = fieldData.Clone();
                            // Suffixing only '#' names gives each copy distinct field names; the
                            // suffix goes on Clone's result.
                            if (fieldDataNew.Name.Contains("#")) {
                                fieldDataNew.Name += i;
                            }
                            newData.Add(fieldDataNew);
                        }
                    }
                    ret.Add(newData);
                }
            }
            else {
                int iteration = 1;
                List<FieldData> newData = new List<FieldData>();
                foreach (List<FieldData> form in data) {
                    foreach (FieldData fieldData in form) {
                        FieldData fieldDataNew = fieldData.Clone();
                        if (fieldDataNew.Name.Contains("#")) {
                            fieldDataNew.Name += iteration;
                        }
                        newData.Add(fieldDataNew);
                    }
                    // Once the third slot is filled, the page is stored and iteration resets so
                    // the next page begins at slot 1.
                    if (iteration >= numberOfFormsPerPage)
                    {
                        ret.Add(newData);
                        iteration = 0;
                        newData = new List<FieldData>();
                    }
                    iteration++;
                }

                // Adds a final page holding one or two forms, as long as it has any fields.
                if (newData.Count > 0)
                    ret.Add(newData);
            }
            return ret;
        }
    }
}
