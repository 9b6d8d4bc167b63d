/*
 * Loads an embedded W-2C template PDF, fills it page by page with field data from W_2C objects,
 * and either returns the PDF as a stream or prints it. PrintToPDF and Print share one sequence:
 * filter the inputs to IW_2C, call ToFieldData on each, lay the results out into pages with
 * FillFormsData, then call ApplyDataToPage once per page on a Generate built from the template.
 * The end differs: a round trip through a temporary file, or files passed to Render for printing.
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
    [Print("5314_LW2CB-2020_FrVwng.pdf")]
    public class Print_5314_LW2CB_2020_FrVwng : IPrint
    {
        /// <summary>
        /// Embedded resource name of this class's template. Both public methods read the template
        /// through it, so it must match the resource's name exactly.
        /// </summary>
        public const string RESOURCE_NAME = "26ab7844-0764-4a13-a2ff-877a087cceba";
        public const int FORMS_PER_PAGE = 1;
     
        /// <summary>
        /// Filters by runtime type, keeping anything that implements IW_2C and skipping the rest.
        /// Null entries are not allowed, since GetType is called on each element.
        /// </summary>
        public List<IW_2C> ExtractOperableItems(List<object> objects)
        {
            Type t = typeof(IW_2C);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (IW_2C)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<IW_2C> operables = ExtractOperableItems(forms);
            // An input containing no IW_2C item ends the call with an exception before any PDF
            // work starts.
            if (operables.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> dataList = new List<List<FieldData>>();
            foreach (var item in operables)
            {
                // Each item must be a W_2C, because as returns null for other IW_2C
                // implementations and ToFieldData would then be called on null.
                W_2C frm = item as W_2C;
                dataList.Add(frm.ToFieldData());
            }

            // Chooses the layout: the Recipient kind gets one page per form with the form
            // repeated, and other kinds fill pages in order.
            List<List<FieldData>> allData = FillFormsData(dataList, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = a.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate =
                new Generate(s, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.NoPrint);

            foreach (var item in allData)
            {
                generate.ApplyDataToPage(item);
            }

            // The PDF is written to a fresh temporary file, loaded fully into memory, and the file
            // is deleted, so the caller only holds the MemoryStream.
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

            // Here the pages are saved to files, and Render prints those files using the
            // pre-printed offsets.
            List<string> files = generate.SaveToFiles();

            Render renderPrint = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderPrint.PrintPdf();
        }

        /// <summary>
        /// Returns the page lists in order. Fields are cloned, and a name containing "#" has its
        /// slot number on the page added. For example, "Name#" in the second slot becomes "Name#2".
        /// With one form per page, as here, both branches give one page per form with suffix 1.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> retList = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> onePageList = new List<FieldData>();
                    // Recipient mode fills all numberOfFormsPerPage slots with the same form,
                    // numbered from 1.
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
                // Counts the slot of the current form on its page, beginning at 1.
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

                    // Once the slot count reaches the page capacity, the page is closed. Setting
                    // the count to 0 lets the increment below reset it to 1 for the next page.
                    if (formCount >= numberOfFormsPerPage)
                    {
                        retList.Add(onePageList);
                        formCount = 0;
                        onePageList = new List<FieldData>();
                    }

                    formCount++;
                }

                // Adds the trailing page when the form count is not a multiple of the page
                // capacity.
                if (onePageList.Count > 0)
                {
                    retList.Add(onePageList);
                }
            }
            return retList;
        }
    }
}
