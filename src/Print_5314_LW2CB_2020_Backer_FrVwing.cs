/*
 * Produces a filled W-2C PDF from a template stored as a manifest resource, either as a returned
 * stream or as a print job. Both public entry points filter the inputs to IW_2C, turn each W_2C
 * into field data, and split that data into pages through FillFormsData. Each page is then applied
 * in turn to a Generate instance opened on the template. Only the last step differs: a temporary
 * file for the stream, or saved files handed to Render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using FireFormCode;

namespace LanviLor.Forms2020
{
    [FormType("W-2C")]
    [FormYear(2020)]
    [Print("5314-LW2CB-2020-Backer-FrVwing.pdf")]
    public class Print_5314_LW2CB_2020_Backer_FrVwing : IPrint
    {
        /// <summary>
        /// Name under which the template PDF is embedded. GetManifestResourceStream looks it up by
        /// exact match in both PrintToPDF and Print.
        /// </summary>
        public const string RESOURCE_NAME = "ac57d4f5-0f21-45ad-b3a9-54d938e9c146";
        /// <summary>
        /// Page capacity handed to FillFormsData. At 1, every page carries one form and every "#"
        /// field name ends in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
     
        public List<IW_2C> ExtractOperableItems(List<object> objects)
        {
            Type t = typeof(IW_2C);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (IW_2C)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<IW_2C> operables = ExtractOperableItems(forms);
            // Throws when no input implements IW_2C, so an empty or unrelated list never opens the
            // template.
            if (operables.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> dataList = new List<List<FieldData>>();
            foreach (var item in operables)
            {
                // The as cast assumes each IW_2C is a W_2C; otherwise frm is null when ToFieldData
                // is called on it.
                W_2C frm = item as W_2C;
                dataList.Add(frm.ToFieldData());
            }

            // The Recipient kind selects the branch that repeats one form across all slots of its
            // own page.
            List<List<FieldData>> allData = FillFormsData(dataList, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = a.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate =
                new Generate(s, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.NoPrint);

            foreach (var item in allData)
            {
                generate.ApplyDataToPage(item);
            }

            // The PDF goes through a temporary file: Save fills it, its bytes are read into a
            // MemoryStream, and the file is removed before the stream is returned.
            string tempFileName = Path.GetTempFileName();
            generate.Save(tempFileName);

            MemoryStream retStream = new MemoryStream(File.ReadAllBytes(tempFileName));
            retStream.Position = 0;
            File.Delete(tempFileName);
            return retStream;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<IW_2C> operables = ExtractOperableItems(forms);
            if (operables.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> dataList = new List<List<FieldData>>();
            foreach (var item in operables)
            {
                W_2C frm = item as W_2C;
                dataList.Add(frm.ToFieldData());
            }

            List<List<FieldData>> allData = FillFormsData(dataList, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = a.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate =
                new Generate(s, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.NoPrint);

            foreach (var item in allData)
            {
                generate.ApplyDataToPage(item);
            }

            // SaveToFiles yields file paths rather than a stream, and Render prints them with the
            // pre-printed position and size offsets.
            List<string> files = generate.SaveToFiles();

            Render renderPrint = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderPrint.PrintPdf();
        }

        /// <summary>
        /// Turns per-form field lists into per-page lists. Each field is cloned, and a name
        /// containing "#" gets the form's slot number on the page appended. For example, with 3 per
        /// page in the non-recipient mode, the fourth form's "Box#" becomes "Box#1" on a new page.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> retList = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> onePageList = new List<FieldData>();
                    // Slots are numbered 1 through numberOfFormsPerPage, and each slot receives a
                    // copy of the same form.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var fd in item)
                        {
                            FieldData fdIndexed = fd.Clone();
                            if (fdIndexed.Name.Contains("#"))
                            {
                                fdIndexed.Name += i;
                            }
                            onePageList.Add(fdIndexed);
                        }
                    }
                    retList.Add(onePageList);
                }
            }
            else
            {
                // The counter starts at 1 so that the first form's "#" fields get suffix 1.
                int formCount = 1;
                List<FieldData> onePageList = new List<FieldData>();
                foreach (var item in data)
                {
                    foreach (var fd in item)
                    {
                        FieldData fdIndexed = fd.Clone();
                        if (fdIndexed.Name.Contains("#"))
                        {
                            fdIndexed.Name += formCount;
                        }

                        onePageList.Add(fdIndexed);
                    }

                    // A full page is stored and a new one started. Resetting to 0 works with the
                    // increment below to bring the next slot back to 1.
                    if (formCount >= numberOfFormsPerPage)
                    {
                        retList.Add(onePageList);
                        formCount = 0;
                        onePageList = new List<FieldData>();
                    }

                    formCount++;
                }

                // Adds any remaining forms that did not fill a whole page.
                if (onePageList.Count > 0)
                {
                    retList.Add(onePageList);
                }
            }
            return retList;
        }
    }
}
