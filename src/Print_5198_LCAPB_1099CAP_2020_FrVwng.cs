/*
 * Fills the single-form-per-page 1099-CAP template embedded under RESOURCE_NAME with record data.
 * It either returns the filled PDF as a stream or hands the saved pages to Render. PrintToPDF and
 * Print run the same pipeline: ExtractOperableItems filters the input list, each record becomes a
 * FieldData list, FillFormsData groups those lists into pages, and a new Generate built from the
 * template gets one ApplyDataToPage call per page. They part only at the end: PrintToPDF
 * round-trips a temporary file into memory, while Print passes the files from SaveToFiles to
 * Render. Each call builds its own Generate, and no state is kept between calls.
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
    [FireFormInterfaces.Print("5198_LCAPB-1099CAP-2020-FrVwng.pdf")]
    public class Print_5198_LCAPB_1099CAP_2020_FrVwng: IPrint
    {
        /// <summary>
        /// Manifest resource name of the PDF template that both entry points load. It has to match
        /// the name the resource is embedded under, because GetManifestResourceStream returns null
        /// when no resource has that name.
        /// </summary>
        public const string RESOURCE_NAME = "f3cd4779-0665-4a29-a021-35dfe0d86de8";
        /// <summary>
        /// Page size passed to FillFormsData. With 1, each page holds one record in both modes, and
        /// every '#' field name gets the suffix 1, e.g. 'Box#' becomes 'Box#1'.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        #region Miscellaneous

        /// <summary>
        /// Keeps, in their original order, the elements whose runtime type implements I_1099_CAP,
        /// and drops the rest without error. An empty result is what makes the callers throw.
        /// Elements must be non-null, since q.GetType() is called on each.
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
                // Raised before any template is loaded, when nothing in the list implements
                // I_1099_CAP.
                throw new Exception("No printable forms found");
            }

            // Converts Data to FieldData
            List<List<FieldData>> formsFieldData = new List<List<FieldData>>();
            foreach (I_1099_CAP form in formsData)
            {
                // The as-cast gives null for any I_1099_CAP implementation other than
                // FireFormData.Forms2020._1099_CAP, so the input must hold that concrete type for
                // ToFieldData to be reached.
                FireFormData.Forms2020._1099_CAP record = form as FireFormData.Forms2020._1099_CAP;

                formsFieldData.Add(record.ToFieldData());
            }


            // Fills the data as individual forms
            List<List<FieldData>> printData = FillFormsData(formsFieldData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient); 			// Function to fill the data should be determined by the person. For Example: "FillData5On1"

            // Get resource, load it in new document
            Assembly currentAssembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = currentAssembly.GetManifestResourceStream(RESOURCE_NAME);

            // The two flags come from the parameters: the draft setting, and whether the print
            // type is Original. The template stream is passed to Generate and is not read or
            // disposed in this method.
            Generate gen = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Original);

            foreach (List<FieldData> formData in printData)
            {
                // Pages are applied in the order FillFormsData built them, which follows the order
                // of the input records.
                gen.ApplyDataToPage(formData);
            }

            // Get temp file name, save pdf as the temp file
            string saveLocation = Path.GetTempFileName();
            gen.Save(saveLocation);

            // Get bytes from the temporary file, save it to the MemoryStream, set the position, and delete the file
            MemoryStream pdfData = new MemoryStream(File.ReadAllBytes(saveLocation));
            // Rewinds so that a caller reading the stream starts at the first byte of the PDF.
            pdfData.Position = 0;

            // The bytes are already in memory, so the temporary file can go before returning; the
            // caller owns the returned MemoryStream.
            File.Delete(saveLocation);

            return pdfData;
        }

        /// <summary>
        /// Same extraction, conversion and page grouping as PrintToPDF; only the final step
        /// differs.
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
            // The file names returned by SaveToFiles are what Render receives, together with the
            // pre-printed position and size offsets from the parameters.
            List<string> formsToPrint = gen.SaveToFiles();

            Render render = new Render(formsToPrint, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Turns one field list per record into one field list per page. With sameRecipientPerPage,
        /// each record gets its own page, repeated numberOfFormsPerPage times with '#' names
        /// suffixed 1..n. Otherwise records are packed in order, numberOfFormsPerPage to a page,
        /// with each '#' name suffixed by the record's slot. A partly filled last page is still
        /// returned. Names are changed on the objects from field.Clone(), not on the input fields.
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

                            if (fieldCopy.Name.Contains("#"))
                            {
                                // Only names containing '#' get the suffix; other names are copied
                                // as they are, so they repeat across copies on one page.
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
                            // With numberOfFormsPerPage 1, formCounter is 1 for every record,
                            // because the check below flushes the page and resets the counter
                            // after each one.
                            fieldCopy.Name += formCounter;
                        }

                        allForms.Add(fieldCopy);
                    }

                    // Closes a full page and sets the counter to 0, so the increment below brings
                    // it back to 1 for the next record.
                    if (formCounter >= numberOfFormsPerPage)
                    {
                        returnData.Add(allForms);
                        formCounter = 0;
                        allForms = new List<FieldData>();
                    }
                    formCounter++;
                }

                // Adds the last, partly filled page. With one form per page, every page is flushed
                // inside the loop, so this list is empty here.
                if (allForms.Count > 0)
                {
                    returnData.Add(allForms);
                }
            }

            return returnData;
        }
    }
}
