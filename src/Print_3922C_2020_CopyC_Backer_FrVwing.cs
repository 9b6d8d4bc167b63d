/*
 * Renders I_3922 records onto an embedded template, one form per page. Both public methods extract
 * the I_3922 objects, call ToFieldData on each, page the results through FillFormsData and apply
 * the pages in order to a Generate. PrintToPDF ends with an in-memory PDF, and Print ends with
 * rendered page files.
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
    [Print("3922C_2020-CopyC-Backer-FrVwing.pdf")]
    public class Print_3922C_2020_CopyC_Backer_FrVwing : IPrint
    {
        /// <summary>
        /// Names the embedded resource read through GetManifestResourceStream; a name with no
        /// matching resource passes null on to Generate.
        /// </summary>
        public const string RESOURCE_NAME = "37feda9e-b5dd-476b-8ded-ec16cbd82c9a";
        /// <summary>
        /// A value of 1 makes both branches of FillFormsData give the same pages: one per form,
        /// with '#' fields ending in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Objects of other types are dropped without error, so the caller sees them only as fewer
        /// pages or as the empty-input exception.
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
            // A recipient form kind sends the data through the branch that repeats one form per
            // page; other kinds pack forms in order.
            var pdfData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            var assembly = Assembly.GetExecutingAssembly();
            var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // IsDraft and the pre-printed-paper check are fixed on the generator before any page
            // is applied.
            var generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrintedPaper);
            // Pages are applied in FillFormsData's order, which follows the input order of the
            // forms.
            foreach (var page in pdfData)
            {
                generator.ApplyDataToPage(page);
            }
            // Generate writes to a path, so the bytes are read back from a temp file that is
            // deleted before the stream is returned.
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
          
            // Print renders from saved page files instead of a stream, passing the pre-printed
            // offsets to Render.
            List<string> paths = generator.SaveToFiles();
            Render render = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Builds the per-page field lists. In recipient mode each page holds numberOfFormsPerPage
        /// copies of one form, suffixed 1 to n. Otherwise forms are packed n per page, suffixed by
        /// slot: with n = 2, forms A, B, C give A1 B2 and C1.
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
                            // Only names holding '#' receive the slot number; the change is made
                            // on Clone's result, not on the field held in data.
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
                    // Closes the page once its slots are used and restarts numbering at 1 for the
                    // next form.
                    if (iteration >= numberOfFormsPerPage)
                    {
                        ret.Add(newData);
                        iteration = 0;
                        newData = new List<FieldData>();
                    }
                    iteration++;
                }

                // Keeps a final page that filled fewer slots than the limit, unless it is empty.
                if (newData.Count > 0)
                    ret.Add(newData);
            }
            return ret;
        }
    }

  }
