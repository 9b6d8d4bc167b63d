/*
 * Fills an embedded PDF template with I_3922 records, either returning the PDF as a stream or
 * sending it to print. PrintToPDF and Print share one path: filter the input, turn each record
 * into field data, group it into pages with FillFormsData, then apply each page in order to a
 * Generate built from the embedded resource.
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
    [Print("3922B_2020-CopyB-FrVwng.pdf")]
    public class Print_3922B_2020_CopyB_FrVwng : IPrint
    {
        public const string RESOURCE_NAME = "bcb2ec78-f787-409a-867f-e03b8af69173";
        /// <summary>
        /// With 1, FillFormsData puts each form on its own page in either mode, and every field
        /// whose name holds '#' gets the suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps input order and drops, without error, any object not implementing I_3922; a null
        /// element throws, since GetType is called on it.
        /// </summary>
        public List<I_3922> ExtractOperableItems(List<object> objects) {
            var type = typeof(I_3922);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_3922)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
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
            // The recipient form kind repeats each form across its own page instead of packing
            // different forms onto one page.
            var pdfData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            var assembly = Assembly.GetExecutingAssembly();
            var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrintedPaper);
            foreach (var page in pdfData)
            {
                generator.ApplyDataToPage(page);
            }
            // Generate saves to a path, so the PDF passes through a temp file that is read into
            // memory and deleted before returning.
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
          
            // Here the pages are saved to files, and their paths go to Render together with the
            // pre-printed offsets.
            List<string> paths = generator.SaveToFiles();
            Render render = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Returns one field list per page. Recipient mode copies each form numberOfFormsPerPage
        /// times, with copy i's '#' fields suffixed i. Otherwise forms fill pages in order, and the
        /// k-th form on a page is suffixed k: with 3 per page, 5 forms give pages of forms 1–3
        /// (suffixes 1, 2, 3) and 4–5 (suffixes 1, 2).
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
                    // A full page is closed and iteration is reset to 0, so the increment below
                    // starts the next page at 1.
                    if (iteration >= numberOfFormsPerPage)
                    {
                        ret.Add(newData);
                        iteration = 0;
                        newData = new List<FieldData>();
                    }
                    iteration++;
                }

                // Adds the last partial page; it is skipped when empty, which includes when its
                // forms had no fields.
                if (newData.Count > 0)
                    ret.Add(newData);
            }
            return ret;
        }
    }

  }
