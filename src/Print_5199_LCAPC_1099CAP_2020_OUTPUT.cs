/*
 * Fills the three-per-page 1099-CAP output template embedded under RESOURCE_NAME, either into a
 * returned PDF stream or through Render. Both public entry points keep the I_1099_CAP items,
 * convert each record with ToFieldData, group the results into pages with FillFormsData, and apply
 * each page to a new Generate. PrintToPDF saves to a temporary file and copies it into memory.
 * Print passes the files from SaveToFiles to Render. The page size of 3 is where the numbered '#'
 * field suffixes matter most.
 */
using System.Collections.Generic;
using FireFormInterfaces;
using System.Linq;
using FireFormCode;
using FireFormInterfaces.Forms2020;
using System;
using FireFormData.Forms2020;
using System.Reflection;
using System.IO;

namespace LanviLor.Forms2020
{
    [FormTypeAttribute("1099-CAP")]
    [FormYearAttribute(2020)]
    [FireFormInterfaces.Print("5199_LCAPC-1099CAP-2020-OUTPUT.pdf")]
    public class Print_5199_LCAPC_1099CAP_2020_OUTPUT: IPrint
    {
        /// <summary>
        /// Embedded template name. GetManifestResourceStream returns null when nothing is embedded
        /// under this string.
        /// </summary>
        public const string RESOURCE_NAME = "2f49a819-80a0-47de-aa01-262c6fc41e52";
        /// <summary>
        /// Three forms per page. In recipient mode, each record fills one page three times with
        /// suffixes 1, 2 and 3. Otherwise records are packed three to a page, e.g. five records
        /// give a page of three and a page of two.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        #region Miscellaneous

        /// <summary>
        /// Skips objects that do not implement I_1099_CAP and keeps the rest in order. A null
        /// element would throw in q.GetType().
        /// </summary>
        public List<I_1099_CAP> ExtractOperableItems(List<Object> objects)
        {
            Type type = typeof(I_1099_CAP);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_1099_CAP)q).ToList();
        }

        #endregion

        public System.IO.Stream PrintToPDF(List<Object> forms, PrintParameters parameters)
        {
            List<I_1099_CAP> formsData = ExtractOperableItems(forms);
            if (formsData.Count == 0)
            {
                // Thrown before the template is opened when the filter leaves nothing.
                throw new Exception("No printable forms found");
            }

            // Converts Data to FieldData
            List<List<FieldData>> formsFieldData = new List<List<FieldData>>();
            foreach (I_1099_CAP form in formsData)
            {
                // The as-cast yields null for any I_1099_CAP implementation other than
                // FireFormData.Forms2020._1099_CAP, so only that concrete type reaches
                // ToFieldData.
                FireFormData.Forms2020._1099_CAP record = form as FireFormData.Forms2020._1099_CAP;

                formsFieldData.Add(record.ToFieldData());
            }


            // Fills the data as individual forms
            List<List<FieldData>> printData = FillFormsData(formsFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient); 			// Function to fill the data should be determined by the person. For Example: "FillData5On1"

            // Get resource, load it in new document
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = currentAssembly.GetManifestResourceStream(RESOURCE_NAME);

            // Draft and Original-print flags are fixed on Generate before pages are applied.
            Generate gen = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Original);

            foreach (List<FieldData> formData in printData)
            {
                // Each list holds up to three records' fields, told apart by their '#' suffixes.
                gen.ApplyDataToPage(formData);
            }

            // Get temp file name, save pdf as the temp file
            string saveLocation = Path.GetTempFileName();
            gen.Save(saveLocation);

            // Get bytes from the temporary file, save it to the MemoryStream, set the position, and delete the file
            MemoryStream pdfData = new MemoryStream(File.ReadAllBytes(saveLocation));
            // Rewinds the stream so the caller reads the PDF from its first byte.
            pdfData.Position = 0;

            // The whole file has already been read into memory, so it can be deleted before
            // returning.
            File.Delete(saveLocation);

            return pdfData;
        }

        /// <summary>
        /// Same grouping as PrintToPDF, so a page sent to Render holds the same records as a page
        /// in the returned PDF.
        /// </summary>
        public void Print(List<Object> forms, PrintParameters parameters)
        {
            List<I_1099_CAP> formsData = ExtractOperableItems(forms);
            if (formsData.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            // Converts Data to FieldData
            List<List<FieldData>> formsFieldData = new List<List<FieldData>>();
            foreach (I_1099_CAP form in formsData)
            {
                FireFormData.Forms2020._1099_CAP record = form as FireFormData.Forms2020._1099_CAP;

                formsFieldData.Add(record.ToFieldData());
            }

            // Fills the data as individual forms
            List<List<FieldData>> printData = FillFormsData(formsFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient); 			// Function to fill the data should be determined by the person. For Example: "FillData5On1"

            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = currentAssembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate gen = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Original);

            foreach (List<FieldData> orderedData in printData)
            {
                gen.ApplyDataToPage(orderedData);
            }
            // The file names returned by SaveToFiles, plus the pre-printed position and size
            // offsets, are what Render uses.
            List<string> formsToPrint = gen.SaveToFiles();

            Render render = new Render(formsToPrint, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Groups per-record field lists into per-page lists. With sameRecipientPerPage, each
        /// record is repeated numberOfFormsPerPage times on its own page. Otherwise records fill
        /// pages in order, each '#' name suffixed with the record's slot 1..numberOfFormsPerPage,
        /// and a last partial page is kept. Names are changed on the objects returned by
        /// field.Clone().
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            // Setup defaults for method
            List<List<FieldData>> returnData = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                // For each form, copy the given number of times, fill out the #s with the iteration number
                foreach (List<FieldData> form in data)
                {
                    List<FieldData> thisFormCopies = new List<FieldData>();
                    // For 3, one 'Box#' field from a record produces 'Box#1', 'Box#2' and 'Box#3',
                    // all with that record's value.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
                            FieldData fieldCopy = field.Clone();

                            if (fieldCopy.Name.Contains("#"))
                            {
                                fieldCopy.Name += i;
                            }

                            thisFormCopies.Add(fieldCopy);
                        }
                    }
                    returnData.Add(thisFormCopies);
                }
            }
            else
            {
                int formCounter = 1;
                List<FieldData> allForms = new List<FieldData>();
                foreach (List<FieldData> form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData fieldCopy = field.Clone();

                        if (fieldCopy.Name.Contains("#"))
                        {
                            // Records A, B, C, D get suffixes 1, 2, 3 and then 1 again, because D
                            // starts a new page.
                            fieldCopy.Name += formCounter;
                        }

                        allForms.Add(fieldCopy);
                    }

                    // After the third record the page is stored and the counter set to 0; the
                    // increment then gives 1 for the fourth record's slot.
                    if (formCounter >= numberOfFormsPerPage)
                    {
                        returnData.Add(allForms);
                        formCounter = 0;
                        allForms = new List<FieldData>();
                    }
                    formCounter++;
                }

                // With five records, the last two are still held here and form a final page with
                // no slot-3 fields.
                if (allForms.Count > 0)
                {
                    returnData.Add(allForms);
                }
            }

            return returnData;
        }
    }
}
