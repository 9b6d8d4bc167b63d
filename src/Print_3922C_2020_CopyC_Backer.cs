/*
 * Runs the same pipeline for another embedded template. I_3922 records become per-record field
 * lists, FillFormsData groups them into pages, and a Generate built from the resource receives
 * each page in order. PrintToPDF returns the saved PDF as a memory stream, while Print saves page
 * files and hands them to Render.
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
    [Print("3922C_2020-CopyC-Backer.pdf")]
    public class Print_3922C_2020_CopyC_Backer : IPrint
    {
        public const string RESOURCE_NAME = "743d9ae7-4783-4263-bf08-148356cc182c";
        /// <summary>
        /// Set to 0. In the non-recipient branch of FillFormsData a page still closes after every
        /// form, because iteration starts at 1 and 1 &gt;= 0, so each form sits alone with suffix
        /// 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        /// <summary>
        /// Filters by runtime type with IsAssignableFrom, so every implementer of I_3922 passes, in
        /// input order.
        /// </summary>
        public List<I_3922> ExtractOperableItems(List<object> objects) {
            var type = typeof(I_3922);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_3922)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {

            List<I_3922> formObjects = ExtractOperableItems(forms);
            // Throws when nothing in the input implements I_3922, before any template is loaded.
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
            // The bool chooses FillFormsData's recipient branch, which gives each form a page of
            // its own repeated copies.
            var pdfData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            var assembly = Assembly.GetExecutingAssembly();
            var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrintedPaper);
            foreach (var page in pdfData)
            {
                generator.ApplyDataToPage(page);
            }
            // The temp file exists only until its bytes are copied into the MemoryStream; the
            // position is reset to 0 so callers read from the start.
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
          
            // SaveToFiles supplies the paths that Render needs; this path returns no stream.
            List<string> paths = generator.SaveToFiles();
            Render render = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Groups field lists into pages and numbers the fields whose names contain '#'. With
        /// numberOfFormsPerPage = 2 and forms A, B, C, recipient mode gives pages A1 A2, B1 B2, C1
        /// C2, and the other mode gives A1 B2, then C1.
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
                            // Names without '#' stay as they are, so only numbered slots change;
                            // the suffix is set on Clone's result, not on the field held in data.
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
                    // Because the test is >= rather than ==, any limit below 1 closes a page after
                    // each form.
                    if (iteration >= numberOfFormsPerPage)
                    {
                        ret.Add(newData);
                        iteration = 0;
                        newData = new List<FieldData>();
                    }
                    iteration++;
                }

                // Flushes the remainder; an empty remainder adds no page.
                if (newData.Count > 0)
                    ret.Add(newData);
            }
            return ret;
        }
    }
}
