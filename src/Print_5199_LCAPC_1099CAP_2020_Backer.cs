/*
 * Fills the 1099-CAP backer template embedded under RESOURCE_NAME and either returns the PDF as a
 * stream or hands the saved pages to Render. Both public entry points filter the input to
 * I_1099_CAP items, convert each record with ToFieldData, group the lists with FillFormsData, and
 * apply each group as one page to a new Generate. PrintToPDF then saves to a temporary file and
 * reads it back into memory. Print passes the files from SaveToFiles to Render. Because
 * FORMS_PER_PAGE is 0 here, the page grouping behaves differently from the one-per-page templates.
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
    [FireFormInterfaces.Print("5199_LCAPC-1099CAP-2020-Backer.pdf")]
    public class Print_5199_LCAPC_1099CAP_2020_Backer: IPrint
    {
        /// <summary>
        /// Name of the embedded template. GetManifestResourceStream returns null if no resource is
        /// embedded under exactly this string.
        /// </summary>
        public const string RESOURCE_NAME = "c44d14b6-78f0-4545-a74d-0abd2ab170d1";
        /// <summary>
        /// With 0, FillFormsData gives one page per record in both modes. In recipient mode the
        /// copy loop never runs, so each page's field list is empty. Otherwise the check
        /// formCounter &gt;= 0 closes a page after every record, and each '#' name gets the suffix
        /// 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        #region Miscellaneous

        /// <summary>
        /// Filters by runtime type rather than throwing on foreign objects, so mixed lists are
        /// accepted; a null element would make q.GetType() throw.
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
                // Stops before the template is opened when no element implements I_1099_CAP.
                throw new Exception("No printable forms found");
            }

            // Converts Data to FieldData
            List<List<FieldData>> formsFieldData = new List<List<FieldData>>();
            foreach (I_1099_CAP form in formsData)
            {
                // Requires the concrete FireFormData.Forms2020._1099_CAP type; the as-cast gives
                // null for any other I_1099_CAP implementation.
                FireFormData.Forms2020._1099_CAP record = form as FireFormData.Forms2020._1099_CAP;

                formsFieldData.Add(record.ToFieldData());
            }


            // Fills the data as individual forms
            List<List<FieldData>> printData = FillFormsData(formsFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient); 			// Function to fill the data should be determined by the person. For Example: "FillData5On1"

            // Get resource, load it in new document
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = currentAssembly.GetManifestResourceStream(RESOURCE_NAME);

            // Generate receives the template stream along with the draft flag and an
            // Original-print flag derived from PrintType.
            Generate gen = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Original);

            foreach (List<FieldData> formData in printData)
            {
                // One call per page list, so the number of pages applied equals the number of
                // records here.
                gen.ApplyDataToPage(formData);
            }

            // Get temp file name, save pdf as the temp file
            string saveLocation = Path.GetTempFileName();
            gen.Save(saveLocation);

            // Get bytes from the temporary file, save it to the MemoryStream, set the position, and delete the file
            MemoryStream pdfData = new MemoryStream(File.ReadAllBytes(saveLocation));
            // Rewinds so the returned stream can be read from its start.
            pdfData.Position = 0;

            // Safe to remove at this point, because File.ReadAllBytes has already copied the whole
            // PDF into the MemoryStream.
            File.Delete(saveLocation);

            return pdfData;
        }

        /// <summary>
        /// Shares every step with PrintToPDF up to the last ApplyDataToPage call.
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
            // Instead of one saved PDF, SaveToFiles yields a list of file names for Render, which
            // also gets the pre-printed position and size offsets.
            List<string> formsToPrint = gen.SaveToFiles();

            Render render = new Render(formsToPrint, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Builds per-page field lists. In recipient mode it repeats each record
        /// numberOfFormsPerPage times on its own page. Otherwise it packs records
        /// numberOfFormsPerPage to a page. In both modes, names containing '#' get a number
        /// appended on cloned fields.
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
                    // With numberOfFormsPerPage 0, the test 1 <= 0 fails at once, so no fields are
                    // copied and an empty list is added for the record.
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
                // Slots are numbered from 1, matching the suffixes used in recipient mode.
                int formCounter = 1;
                List<FieldData> allForms = new List<FieldData>();
                foreach (List<FieldData> form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData fieldCopy = field.Clone();

                        if (fieldCopy.Name.Contains("#"))
                        {
                            fieldCopy.Name += formCounter;
                        }

                        allForms.Add(fieldCopy);
                    }

                    // Any formCounter is at least 0, so with this class's value every record
                    // closes its own page; the counter drops to 0 and is raised back to 1 before
                    // the next record.
                    if (formCounter >= numberOfFormsPerPage)
                    {
                        returnData.Add(allForms);
                        formCounter = 0;
                        allForms = new List<FieldData>();
                    }
                    formCounter++;
                }

                // After the loop, allForms is a fresh empty list whenever the last record closed
                // its page, so this adds a page only for a leftover partial page.
                if (allForms.Count > 0)
                {
                    returnData.Add(allForms);
                }
            }

            return returnData;
        }
    }
}
