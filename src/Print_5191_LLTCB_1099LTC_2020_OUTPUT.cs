/*
 * Places up to three 1099-LTC forms on each page of an embedded PDF template and either returns
 * the PDF or prints it. Both public methods filter the input to I_1099_LTC items, convert each
 * through _1099_LTC.ToFieldData, and let FillFormsData build one renamed field list per page. Each
 * page is applied in order to a single Generate instance. PrintToPDF then copies a saved temporary
 * file into memory, while Print sends the files from SaveToFiles to Render.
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
    [Print("5191_LLTCB-1099LTC-2020-OUTPUT.pdf")]
    public class Print_5191_LLTCB_1099LTC_2020_OUTPUT : IPrint
    {
        public const string RESOURCE_NAME = "75a9c63f-f53a-42bb-86be-0b3226eed77f";
        
        /// <summary>
        /// Three slots per page: 7 forms in mixed mode give pages holding forms 1–3, 4–6 and 7, and
        /// in same-recipient mode each form fills all three slots of its own page.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Keeps objects whose runtime type implements or derives from I_1099_LTC, in input order;
        /// a null entry throws when GetType is called on it.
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
            // Raised for an empty list and for a list with no I_1099_LTC items alike.
            if (eformsData.Count == 0) { throw new Exception("No printable forms found"); }

            var fieldsData = new List<List<FieldData>>();
            foreach (var eform in eformsData)
            {
                var eFormImplementation = eform as _1099_LTC;
                fieldsData.Add(eFormImplementation.ToFieldData());
            }

            // The SameRecipientPerPage form kind repeats one recipient across the page; any other
            // kind fills the slots with different recipients.
            var fieldsDataArranged = FillFormsData(fieldsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);
            
            var assembly = Assembly.GetExecutingAssembly();
            var stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.WithoutPrinting);
            foreach (var data in fieldsDataArranged) { generator.ApplyDataToPage(data); }
            var tempFilePath = System.IO.Path.GetTempFileName();
            // Save writes to a path, so the PDF is read back into memory and the temporary file is
            // deleted before returning.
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
            // All pages are applied first; SaveToFiles then hands its files to Render along with
            // the pre-printed position and size offsets.
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Returns one field list per page; fields are cloned so each slot's renamed copy is a
        /// separate object and the input lists stay unchanged.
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

                    // For a form, every field is copied three times; "Box#" becomes "Box#1",
                    // "Box#2" and "Box#3", while names without '#' repeat unchanged.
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
                        // The suffix is the slot on the current page: the fourth form goes into
                        // slot 1 of page two and gets "1".
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name += n;
                        }

                        currentList.Add(newField);
                    }

                    // When slot 3 is filled the page is added; n goes to 0 and the increment below
                    // makes it 1 for the next form.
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
                    // Adds the partly filled last page, such as the single seventh form; a group
                    // whose forms gave no fields adds no page.
                    output.Add(currentList);
                }
            }
            return output;
        }
    }
}
