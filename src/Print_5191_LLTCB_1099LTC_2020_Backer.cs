/*
 * Fills an embedded PDF template with 1099-LTC data and either returns the result as an in-memory
 * PDF or sends it to a printer. PrintToPDF and Print run the same steps: keep the I_1099_LTC
 * items, turn each into a FieldData list, group the lists into pages with FillFormsData, then
 * apply each page in order to one Generate instance. They differ only at the end, where PrintToPDF
 * saves through a temporary file and Print passes saved files to Render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormCode;
using FireFormData;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;

namespace LanviLor.Forms2020
{
    [FormType("1099-LTC")]
    [FormYear(2020)]
    [Print("5191_LLTCB-1099LTC-2020-Backer.pdf")]
    public class Print_5191_LLTCB_1099LTC_2020_Backer : IPrint
    {
        public const string RESOURCE_NAME = "afb3a6fd-4b56-4f4f-9bf5-37048fc0a94c";
        
        /// <summary>
        /// Passed to FillFormsData as numberOfFormsPerPage. With 0 and mixed recipients, n starts
        /// at 1, which already satisfies n &gt;= 0, so each form gets its own page and its '#'
        /// fields get the suffix "1".
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        /// <summary>
        /// Keeps items whose runtime type implements or derives from I_1099_LTC, in input order; a
        /// null entry throws when GetType is called on it.
        /// </summary>
        public List<I_1099_LTC> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_LTC);
            return objects
                .Where(q => type.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_LTC)q)
                .ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var eformsData = ExtractOperableItems(forms);
            // Raised both for an empty list and for a list with no matching items, so
            // FillFormsData never gets empty input from here.
            if (eformsData.Count == 0) { throw new Exception("No printable forms found"); }

            var fieldsData = new List<List<FieldData>>();
            foreach (var eform in eformsData)
            {
                var eFormImplementation = eform as _1099_LTC;
                fieldsData.Add(eFormImplementation.ToFieldData());
            }

            var fieldsDataArranged = FillFormsData(fieldsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);
            
            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // The last argument is true only for the WithoutPrinting print type; every page is
            // applied before Save is called.
            var generator = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.WithoutPrinting);
            foreach (var data in fieldsDataArranged) { generator.ApplyDataToPage(data); }
            // Save needs a path, so the PDF is staged in a temporary file, read fully into memory,
            // and the file deleted; the returned stream starts at its first byte and no longer
            // needs the file.
            var tempFilePath = System.IO.Path.GetTempFileName();
            generator.Save(tempFilePath);
            var returnStream = new MemoryStream(File.ReadAllBytes(tempFilePath));
            returnStream.Position = 0;
            File.Delete(tempFilePath);
            return returnStream;
        }
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var eformsData = ExtractOperableItems(forms);
            if (eformsData.Count == 0) { throw new Exception("No printable forms found"); }

            var fieldsData = new List<List<FieldData>>();
            foreach (var eform in eformsData)
            {
                var eFormImplementation = eform as _1099_LTC;
                fieldsData.Add(eFormImplementation.ToFieldData());
            }

            var fieldsDataArranged = FillFormsData(fieldsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);
            
            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.WithoutPrinting);
            foreach (var data in fieldsDataArranged) { generator.ApplyDataToPage(data); }
            // Up to this point the steps match PrintToPDF; here the pages are saved as files and
            // rendered with the pre-printed position and size offsets from parameters.
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Returns one FieldData list per page. Each field is cloned before it is renamed, so the
        /// lists from ToFieldData stay unchanged and one source field can be added several times
        /// under different names.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                //Each element retrieved from data has the fields of a recipient

                foreach (var eForm in data)
                {
                    List<FieldData> recipientFormData = new List<FieldData>();

                    // Same-recipient mode builds one page per form, repeating that form's fields
                    // once for each slot number from 1 to numberOfFormsPerPage.
                    for (int n = 1; n <= numberOfFormsPerPage; n++)
                    {
                        foreach (var field in eForm)
                        {
                            //Copy the original FiledData object
                            FieldData newField = field.Clone();
                            // Only names containing '#' receive the slot number; other fields keep
                            // their name on every copy.
                            if (newField.Name.Contains("#"))
                            {
                                newField.Name += n.ToString();
                            }
                            recipientFormData.Add(newField);
                        }
                    }

                    output.Add(recipientFormData);
                }
            }
            else
            {
                //All elements will be packed into one for numberOfFormsPerPage per page.
                int n = 1;
                List<FieldData> currentList = new List<FieldData>();
                foreach (var eForm in data)
                {
                    foreach (var field in eForm)
                    {
                        //Copy the original FiledData object
                        FieldData newField = field.Clone();
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name += n;
                        }

                        currentList.Add(newField);
                    }

                    // Setting n to 0 lets the n++ below start the next page at slot 1.
                    if (n >= numberOfFormsPerPage)
                    {
                        output.Add(currentList);
                        //Restart the conter and create a new object to populate for the next item
                        n = 0;
                        currentList = new List<FieldData>();
                    }

                    n++;
                }

                //Packs the remaining if any
                if (currentList.Count > 0)
                {
                    // Adds the last, partly filled page; a trailing group whose forms produced no
                    // fields adds no page.
                    output.Add(currentList);
                }
            }
            return output;
        }
    }
}
