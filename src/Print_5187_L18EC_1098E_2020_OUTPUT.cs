/*
 * Fills an embedded 1098-E template that holds three forms per page, producing a PDF stream from
 * PrintToPDF or a print job from Print. Each method filters the input to I_1098_E records and
 * converts each to FieldData. FillFormsData then arranges the lists into pages, which are fed in
 * order to a Generate opened on the template stream. PrintToPDF ends with a temporary-file save,
 * and Print ends with Render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormData;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using FireFormCode;

namespace LanviLor.Forms2020
{
    [FormType("1098-E")]
    [FormYear(2020)]
    [Print("5187_L18EC-1098E-2020-OUTPUT.pdf")]
    public class Print_5187_L18EC_1098E_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Embedded template name; the lookup through GetManifestResourceStream yields null if it
        /// is not in the assembly.
        /// </summary>
        public const string RESOURCE_NAME = "1286e3ca-a0b5-43e4-a559-debf648f060a";
        /// <summary>
        /// Slots per page for FillFormsData in both layouts.
        /// </summary>
        public const int FORMS_PER_PAGE = 3; // 3 forms on 1 physical page

        /// <summary>
        /// Items pass only if their runtime type implements I_1098_E, and order is preserved;
        /// entries must be non-null, since GetType is called on each.
        /// </summary>
        public List<I_1098_E> ExtractOperableItems(List<object> objects )
        {
            var type = typeof(I_1098_E);
            return objects
              .Where(q => type.IsAssignableFrom(q.GetType()))
              .Select(q => (I_1098_E)q)
              .ToList();
        }


       
        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {

            var toPrint = ExtractOperableItems(forms);
            if (toPrint.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            // Extracts form data from arbitrary objects
            var data = new List<List<FieldData>>();
            foreach (var form in toPrint)
            {
                // Relies on every filtered item being the concrete _1098_E class, as the as
                // operator returns null for other implementers.
                var record = form as FireFormData.Forms2020._1098_E;
                data.Add(record.ToFieldData());
            }

            // Copies forms on same page
            var allFormsData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Normal);
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var templateStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var ppGenerate = new Generate(templateStream, parameters.IsDraft, (parameters.PrintType == PrintParameters.PrintTypeEnum.Glare));
            foreach (var page in allFormsData)
            {
                ppGenerate.ApplyDataToPage(page);
            }

            // Save fills this new empty temp file; its bytes are then copied to memory so the file
            // can be deleted before return.
            string tempName = Path.GetTempFileName();

            ppGenerate.Save(tempName);

            var st = new MemoryStream(File.ReadAllBytes(tempName));

            st.Position = 0;

            File.Delete(tempName);

            return st;
        }
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var toPrint = ExtractOperableItems(forms);
            if (toPrint.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            // Extracts form data from arbitrary objects
            var data = new List<List<FieldData>>();
            foreach (var form in toPrint)
            {
                var record = form as FireFormData.Forms2020._1098_E;
                data.Add(record.ToFieldData());
            }

            // Copies forms on same page
            var allFormsData = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Normal);
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var templateStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            var ppGenerate = new Generate(templateStream, parameters.IsDraft, (parameters.PrintType == PrintParameters.PrintTypeEnum.Glare));
            foreach (var page in allFormsData)
            {
                ppGenerate.ApplyDataToPage(page);
            }

            var files = ppGenerate.SaveToFiles();

            // Render takes the saved files and the pre-printed position and size offsets for the
            // physical print.
            var ppRender = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            ppRender.PrintPdf();

        }

        // Copies fields to last page assuming objects has fields for 1 page in each object
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var answer = new List<List<FieldData>>();

            // Normal kind gives each record a page filled three times, and fields with "#" get the
            // copy number appended. "A#" appears as "A#1", "A#2" and "A#3", so two records give
            // two pages.
            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    var formPage = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
                            // Numbers are appended to the clone, keeping the source name
                            // unnumbered for the following copy.
                            var newField = field.Clone();
                            if (newField.Name.Contains("#"))
                            {
                                newField.Name = newField.Name + i;
                            }
                            formPage.Add(newField);
                        }
                    }
                    answer.Add(formPage);
                }
            }
            else
            {
                // Other kinds fill slots with consecutive records. For A, B, C, D: slots 1, 2 and
                // 3 go to A, B and C. Then 3 >= 3 closes the page, currentForm resets to 0, and
                // the increment makes D slot 1 of the next page.
                int currentForm = 1;
                var formPage = new List<FieldData>();
                foreach (var fields in data)
                {
                    foreach (var field in fields)
                    {
                        var newField = field.Clone();
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name = newField.Name + currentForm;
                        }
                        formPage.Add(newField);
                    }
                    if (currentForm >= numberOfFormsPerPage)
                    {
                        answer.Add(formPage);
                        currentForm = 0;
                        formPage = new List<FieldData>();
                    }
                    currentForm++;
                }
                // Keeps the incomplete final page (D alone above); after an exact multiple of
                // three records the list is empty and is skipped.
                if (formPage.Count > 0)
                {
                    answer.Add(formPage);
                }
            }
            return answer;
        }
    }
}
