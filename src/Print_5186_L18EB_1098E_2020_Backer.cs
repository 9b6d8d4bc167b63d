/*
 * Fills an embedded 1098-E template with field values from form records and either returns the PDF
 * as a stream or prints it. The attributes label the class with form type 1098-E, year 2020 and a
 * PDF file name. PrintToPDF and Print share one path: ExtractOperableItems filters the input, and
 * each record becomes a FieldData list. FillFormsData then groups those lists into pages, and a
 * Generate opened on the template applies the pages in order. Only the final save differs between
 * the two methods.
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
    [Print("5186_L18EB-1098E-2020-Backer.pdf")]
    public class Print_5186_L18EB_1098E_2020_Backer : IPrint
    {
        /// <summary>
        /// Template name in this assembly's manifest; GetManifestResourceStream returns null if
        /// nothing matches.
        /// </summary>
        public const string RESOURCE_NAME = "c88ff301-da95-4a01-aaca-c7a1b1365291";
        /// <summary>
        /// At 0, Normal kind gives each record an empty page list, while other kinds give each
        /// record its own page with its "#" fields numbered 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;
        /// <summary>
        /// Keeps, in input order, the objects whose runtime type implements I_1098_E; elements must
        /// be non-null, since GetType is called on each.
        /// </summary>
        public List<I_1098_E> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1098_E);
            return objects
              .Where(q => type.IsAssignableFrom(q.GetType()))
              .Select(q => (I_1098_E)q)
              .ToList();
        }
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var toPrint = ExtractOperableItems(forms);
            if (toPrint.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var data = new List<List<FieldData>>();
            foreach (var form in toPrint)
            {
                // The filter admits any I_1098_E, but this step relies on each item being the
                // concrete _1098_E class, since as yields null otherwise.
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

            // GetTempFileName creates an empty file with a unique name, which Save then fills.
            string tempName = Path.GetTempFileName();

            ppGenerate.Save(tempName);

            // Holding the bytes in memory lets the file be deleted before the stream is returned.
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

            // Print instead saves to files, which Render prints with the pre-printed position and
            // size offsets.
            var files = ppGenerate.SaveToFiles();

            var ppRender = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            ppRender.PrintPdf();

        }

        // Copies fields to last page assuming objects has fields for 1 page in each object
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var answer = new List<List<FieldData>>();

            // Normal kind: each record gets one page of numberOfFormsPerPage copies, and a name
            // containing "#" gets the copy number appended ("A#" becomes "A#1", "A#2"). With 0
            // here, the loop below never runs.
            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    var formPage = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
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
                // Other kinds: currentForm is the slot number appended to "#" names. With 0 per
                // page, 1 >= 0 holds after each record, so each record closes its own page.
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
                        // Set to zero rather than one, because the increment below follows at
                        // once.
                        currentForm = 0;
                        formPage = new List<FieldData>();
                    }
                    currentForm++;
                }
                if (formPage.Count > 0)
                {
                    answer.Add(formPage);
                }
            }
            return answer;


        }
    }
}
