/*
 * Fills the 1099-CAP backer template embedded under RESOURCE_NAME with one record per page, for
 * output as an in-memory PDF or through Render. PrintToPDF and Print share the same steps: keep
 * the I_1099_CAP items, convert each to FieldData, group them into pages with FillFormsData, and
 * apply each page to a new Generate. PrintToPDF then writes a temporary file, copies it into a
 * MemoryStream and deletes it. Print hands the files from SaveToFiles to Render with the
 * pre-printed offsets.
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
    [FireFormInterfaces.Print("5199_LCAPC-1099CAP-2020-Backer-FrVwing.pdf")]
    public class Print_5199_LCAPC_1099CAP_2020_Backer_FrVwing: IPrint
    {
        /// <summary>
        /// Template resource name looked up in this assembly. A mismatch leaves the stream null,
        /// because GetManifestResourceStream returns null for unknown names.
        /// </summary>
        public const string RESOURCE_NAME = "dab11275-1c0d-4235-b1f4-628d31cafab4";
        /// <summary>
        /// One record per page. In recipient mode the copy loop runs once, and in the other mode
        /// every record closes a page, so each '#' field ends in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        #region Miscellaneous

        /// <summary>
        /// Type filter shared by both entry points. Items not implementing I_1099_CAP are silently
        /// skipped, and each element must be non-null for q.GetType() to run.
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
                // The empty-result check comes before any resource or file work, so nothing needs
                // cleaning up when it throws.
                throw new Exception("No printable forms found");
            }

            // Converts Data to FieldData
            List<List<FieldData>> formsFieldData = new List<List<FieldData>>();
            foreach (I_1099_CAP form in formsData)
            {
                // Only the concrete _1099_CAP class has the ToFieldData used next; the as-cast
                // returns null for other I_1099_CAP implementations.
                FireFormData.Forms2020._1099_CAP record = form as FireFormData.Forms2020._1099_CAP;

                formsFieldData.Add(record.ToFieldData());
            }


            // Fills the data as individual forms
            List<List<FieldData>> printData = FillFormsData(formsFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient); 			// Function to fill the data should be determined by the person. For Example: "FillData5On1"

            // Get resource, load it in new document
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = currentAssembly.GetManifestResourceStream(RESOURCE_NAME);

            // Draft mode and the Original flag are fixed when Generate is created, before any page
            // is applied.
            Generate gen = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Original);

            foreach (List<FieldData> formData in printData)
            {
                // Page order follows the record order from ExtractOperableItems.
                gen.ApplyDataToPage(formData);
            }

            // Get temp file name, save pdf as the temp file
            string saveLocation = Path.GetTempFileName();
            gen.Save(saveLocation);

            // Get bytes from the temporary file, save it to the MemoryStream, set the position, and delete the file
            MemoryStream pdfData = new MemoryStream(File.ReadAllBytes(saveLocation));
            // Positioned at 0 so the caller can read or copy the PDF without seeking first.
            pdfData.Position = 0;

            // The PDF bytes live on only in the returned MemoryStream, which the caller owns.
            File.Delete(saveLocation);

            return pdfData;
        }

        /// <summary>
        /// Repeats the PrintToPDF pipeline, then ends with Render rather than a returned stream.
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
            // SaveToFiles returns the file names that Render is built from, together with the
            // pre-printed position and size offsets.
            List<string> formsToPrint = gen.SaveToFiles();

            Render render = new Render(formsToPrint, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Maps per-record field lists to per-page field lists. In recipient mode, each record gets
        /// a page holding numberOfFormsPerPage copies, numbered 1..n. In the other mode, records
        /// share pages in input order, numbered by slot, and any partly filled last page is kept.
        /// Suffixes are appended on clones from field.Clone().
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
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
                            FieldData fieldCopy = field.Clone();

                            // Fields whose names lack '#' keep their name, so only numbered fields
                            // differ between copies.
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
                            // For this class, formCounter is 1 for each record, so a field 'Box#'
                            // becomes 'Box#1' on every page.
                            fieldCopy.Name += formCounter;
                        }

                        allForms.Add(fieldCopy);
                    }

                    // Once the page is full it is stored and replaced by a new list; the counter
                    // is set to 0 so the increment below makes it 1 again.
                    if (formCounter >= numberOfFormsPerPage)
                    {
                        returnData.Add(allForms);
                        formCounter = 0;
                        allForms = new List<FieldData>();
                    }
                    formCounter++;
                }

                // Catches a trailing partial page. With one record per page, the loop has already
                // stored every page, so this list is empty.
                if (allForms.Count > 0)
                {
                    returnData.Add(allForms);
                }
            }

            return returnData;
        }
    }
}
