/*
 * Renders 1098-E records onto an embedded single-slot template, returning a PDF stream from
 * PrintToPDF or sending pages to the printer from Print. Both methods filter the input to
 * I_1098_E, turn each record into a FieldData list, group the lists into pages through
 * FillFormsData, and apply each page to a Generate built over the template stream. PrintToPDF
 * saves through a temporary file, while Print hands saved files to Render.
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
    [Print("5186_L18EB-1098E-2020-FrVwng.pdf")]
    public class Print_5186_L18EB_1098E_2020_FrVwng : IPrint
    {
        /// <summary>
        /// Looked up with GetManifestResourceStream, which returns null if the assembly embeds no
        /// resource of this name.
        /// </summary>
        public const string RESOURCE_NAME = "647b5e0d-b279-45d3-8355-35e962f82922";
        /// <summary>
        /// With 1, both FillFormsData branches produce one page per record, with every "#" field
        /// numbered 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1; // 1 form on 1 physical page
        /// <summary>
        /// Filters by runtime type against I_1098_E and keeps input order; elements must be
        /// non-null, since GetType is called on each.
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
                // Depends on each filtered item being the concrete _1098_E class, because as
                // returns null for other implementers of the interface.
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

            // A fresh empty temp file receives the saved PDF, which is then read in whole so the
            // file can be removed before returning.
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

            // Print writes the generated pages to files and lets Render print them, applying the
            // pre-printed position and size offsets.
            var files = ppGenerate.SaveToFiles();

            var ppRender = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            ppRender.PrintPdf();

        }

        // Copies fields to last page assuming objects has fields for 1 page in each object
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var answer = new List<List<FieldData>>();

            // Normal kind: each record gets a page with numberOfFormsPerPage copies, and a name
            // containing "#" gets the copy number appended. Here that is one copy, so "A#" becomes
            // "A#1".
            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    var formPage = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
                            // The rename touches only the returned clone, so the next copy still
                            // starts from the unnumbered name.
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
                // Other kinds: currentForm is the slot number. Since 1 >= 1 holds after the first
                // record, each page closes at once, and the reset below brings the next record
                // back to slot 1.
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
                // At one per page the final list is always empty here, so nothing more is added.
                if (formPage.Count > 0)
                {
                    answer.Add(formPage);
                }
            }
            return answer;


        }
    }
}
