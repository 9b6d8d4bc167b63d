/*
 * Places 1098-E records onto an embedded template with three form slots per page, then either
 * returns the result as a PDF stream or prints it. The pipeline is shared: ExtractOperableItems
 * picks out I_1098_E objects, and each becomes a FieldData list. FillFormsData lays the lists into
 * pages, and Generate applies each page to the template in order. Only the last step differs
 * between PrintToPDF and Print.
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
    [Print("5186_L18EB-1098E-2020-OUTPUT.pdf")]
    public class Print_5186_L18EB_1098E_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Manifest resource holding the template; GetManifestResourceStream returns null when it
        /// is absent.
        /// </summary>
        public const string RESOURCE_NAME = "530ae19a-3020-406f-8fde-a391010083f1";
        /// <summary>
        /// Both FillFormsData branches use this as the number of slots filled per page.
        /// </summary>
        public const int FORMS_PER_PAGE = 3; // 3 forms on 1 physical page
        public List<I_1098_E> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1098_E);
            // Tests runtime type against I_1098_E and keeps input order; every element must be
            // non-null for GetType.
            return objects
              .Where(q => type.IsAssignableFrom(q.GetType()))
              .Select(q => (I_1098_E)q)
              .ToList();
        }

        public Stream PrintToPDF( List<object> forms, PrintParameters parameters)
        {
            var toPrint = ExtractOperableItems(forms);
            if (toPrint.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var data = new List<List<FieldData>>();
            foreach (var form in toPrint)
            {
                // The as cast assumes the concrete _1098_E class, so any other I_1098_E becomes
                // null here.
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

            // The PDF goes through a temporary file; copying its bytes into memory allows the file
            // to be deleted before the stream is returned.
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

            // Print saves to files for Render, which applies the pre-printed position and size
            // offsets.
            var files = ppGenerate.SaveToFiles();

            var ppRender = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            ppRender.PrintPdf();

        }

        // Copies fields to last page assuming objects has fields for 1 page in each object
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var answer = new List<List<FieldData>>();

            // Normal kind repeats each record in all three slots of its own page and appends the
            // copy number to names containing "#". A record with "A#" yields "A#1", "A#2" and
            // "A#3" on one page, so four records give four pages.
            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    var formPage = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
                            // Cloning first leaves the record's own list unnumbered for the next
                            // copy.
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
                // Other kinds pack records into slots. For records A, B, C, D: A takes slot 1, B
                // slot 2 and C slot 3. After C, 3 >= 3 closes the page and currentForm goes to 0
                // then 1, so D starts page two at slot 1.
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
                // Adds the partial last page (D alone in the example); a list with no fields is
                // not added.
                if (formPage.Count > 0)
                {
                    answer.Add(formPage);
                }
            }
            return answer;


        }
    }
}
