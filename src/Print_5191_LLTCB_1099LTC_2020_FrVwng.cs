/*
 * Renders 1099-LTC data onto an embedded PDF template, either returning a PDF stream or printing
 * through Render. PrintToPDF and Print share the front half: filter the input to I_1099_LTC items,
 * turn each into FieldData through _1099_LTC.ToFieldData, and group the results into pages with
 * FillFormsData. Each page is then applied in order to one Generate built from the manifest
 * resource, and the result is either saved through a temporary file or saved to files and printed.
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
    [Print("5191_LLTCB-1099LTC-2020-FrVwng.pdf")]
    public class Print_5191_LLTCB_1099LTC_2020_FrVwng : IPrint
    {
        /// <summary>
        /// Name of the manifest resource that both entry points load from the executing assembly as
        /// the page template.
        /// </summary>
        public const string RESOURCE_NAME = "7def040c-2174-423f-8350-e6dc231adbc9";
        
        /// <summary>
        /// One form per page: in both layout modes each form is placed alone on its own page, and
        /// its '#' fields are suffixed "1".
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Type test on the runtime type keeps classes that implement or derive from I_1099_LTC;
        /// the order of the input is kept.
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
            // Throws when nothing printable remains after filtering, including when the list is
            // empty.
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
            // The boolean flag is true only when PrintType is WithoutPrinting; IsDraft is passed
            // through unchanged.
            var generator = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.WithoutPrinting);
            foreach (var data in fieldsDataArranged) { generator.ApplyDataToPage(data); }
            var tempFilePath = System.IO.Path.GetTempFileName();
            generator.Save(tempFilePath);
            // The temporary file is read completely before it is deleted, so the caller gets a
            // self-contained stream positioned at the start.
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
            // The pipeline matches PrintToPDF up to this point; the pages are saved as files and
            // printed with the pre-printed position and size offsets.
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Produces one FieldData list per page. Fields are cloned so renaming leaves the
        /// ToFieldData output unchanged.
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

                    // Same-recipient branch: for each form, its fields are copied once for each
                    // slot number up to numberOfFormsPerPage.
                    for (int n = 1; n <= numberOfFormsPerPage; n++)
                    {
                        foreach (var field in eForm)
                        {
                            //Copy the original FiledData object
                            FieldData newField = field.Clone();
                            // Only names containing '#' take the slot number; other fields are
                            // copied with their names unchanged.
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

                    // A page is closed when the slot number reaches the limit; resetting n to 0
                    // lets the increment below start the next page at 1.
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
                    // Keeps a last page that was not closed in the loop; it is added only when it
                    // holds at least one field.
                    output.Add(currentList);
                }
            }
            return output;
        }
    }
}
