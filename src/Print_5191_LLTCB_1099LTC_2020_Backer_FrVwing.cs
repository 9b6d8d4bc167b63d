/*
 * Builds filled 1099-LTC pages from an embedded PDF template, returning them either as a PDF
 * stream or as a print job. Both public methods keep the items that implement I_1099_LTC and
 * convert each to a FieldData list. FillFormsData then groups those lists into pages, and each
 * page is applied in order to a single Generate instance. The output step is the only difference:
 * PrintToPDF copies a saved temporary file into memory, while Print renders files returned by
 * SaveToFiles.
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
    [Print("5191_LLTCB-1099LTC-2020-Backer-FrVwing.pdf")]
    public class Print_5191_LLTCB_1099LTC_2020_Backer_FrVwing : IPrint
    {
        public const string RESOURCE_NAME = "00990de5-36b8-41b6-8b3e-09eb1182725b";
        
        /// <summary>
        /// With one form per page, both FillFormsData branches give the same result: one page per
        /// form, with its '#' fields suffixed "1".
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Filters on IsAssignableFrom of each object's runtime type and keeps the input order;
        /// calling GetType on a null entry throws.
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
            // Covers both an empty input list and input in which no object implements I_1099_LTC.
            if (eformsData.Count == 0) { throw new Exception("No printable forms found"); }

            var fieldsData = new List<List<FieldData>>();
            foreach (var eform in eformsData)
            {
                // ToFieldData is reached through the _1099_LTC class, so each filtered item is
                // expected to be that concrete type.
                var eFormImplementation = eform as _1099_LTC;
                fieldsData.Add(eFormImplementation.ToFieldData());
            }

            // Only the SameRecipientPerPage form kind selects the repeating branch; every other
            // kind packs forms one after another.
            var fieldsDataArranged = FillFormsData(fieldsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);
            
            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.WithoutPrinting);
            foreach (var data in fieldsDataArranged) { generator.ApplyDataToPage(data); }
            // The PDF is written to a temporary path, then read fully into a MemoryStream so the
            // file can be deleted before the stream is returned.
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
            // Every page is applied before the files are saved; Render then prints them using the
            // pre-printed offsets from parameters.
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Clones each field before it is renamed, so the caller's lists are left unchanged and
        /// repeated copies do not share a name.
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

                    // Repeats the form's fields numberOfFormsPerPage times, numbering each copy by
                    // its slot.
                    for (int n = 1; n <= numberOfFormsPerPage; n++)
                    {
                        foreach (var field in eForm)
                        {
                            //Copy the original FiledData object
                            FieldData newField = field.Clone();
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
                        // n is the form's slot on the current page, so '#' fields are numbered by
                        // position on the page, not by their index in data.
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name += n;
                        }

                        currentList.Add(newField);
                    }

                    // With the limit at 1 this is true for every form, so each form closes its
                    // page at once.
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
                    // With one form per page every page is already closed inside the loop, so this
                    // remainder step adds nothing here.
                    output.Add(currentList);
                }
            }
            return output;
        }
    }
}
