/*
 * Prints W-2C data onto an embedded PDF template, returning the filled document as a stream or
 * sending it to a printer. Both public methods pick the IW_2C items, convert each W_2C into a
 * field list, and let FillFormsData arrange the lists into pages. Each page is then applied to a
 * Generate built on the template, in order. The output path differs: a temporary file copied into
 * memory, or saved files handed to Render.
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
    [Print("5314_LW2CB-2020_OUTPUT.pdf")]
    public class Print_5314_LW2CB_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Exact manifest resource name of the template PDF that PrintToPDF and Print load from the
        /// running assembly.
        /// </summary>
        public const string RESOURCE_NAME = "f25b7239-99b9-44fc-a2d9-e2cbb598cc03";
        /// <summary>
        /// Number of forms per page given to FillFormsData. With 1, each form gets its own page and
        /// "#" fields end in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
     
        /// <summary>
        /// Returns the IW_2C entries in their original order and ignores all other types. Each
        /// entry must be non-null, because its GetType is called.
        /// </summary>
        public List<IW_2C> ExtractOperableItems(List<object> objects)
        {
            Type t = typeof(IW_2C);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (IW_2C)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<IW_2C> operables = ExtractOperableItems(forms);
            // With no IW_2C input there is nothing to print, so an exception is raised at once.
            if (operables.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> dataList = new List<List<FieldData>>();
            foreach (var item in operables)
            {
                // W_2C is assumed as the concrete type; for another IW_2C type, as yields null and
                // the ToFieldData call is made on null.
                W_2C frm = item as W_2C;
                dataList.Add(frm.ToFieldData());
            }

            // The Recipient kind means each form fills its own page. Otherwise forms are packed in
            // sequence.
            List<List<FieldData>> allData = FillFormsData(dataList, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = a.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate =
                new Generate(s, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.NoPrint);

            foreach (var item in allData)
            {
                generate.ApplyDataToPage(item);
            }

            // The document goes to a temporary file through Save, is copied into a MemoryStream,
            // and the file is deleted before the stream is returned.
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

            // Saved page files are passed to Render with the pre-printed offsets, which then
            // prints them.
            List<string> files = generate.SaveToFiles();

            Render renderPrint = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderPrint.PrintPdf();
        }

        /// <summary>
        /// Lays the forms out into pages by cloning every field. Names containing "#" get the
        /// form's slot number appended, so several forms on one page do not share a field name. For
        /// example, with 2 per page and three forms in the non-recipient mode, the pages are [form1
        /// "#1", form2 "#2"] and [form3 "#1"].
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> retList = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> onePageList = new List<FieldData>();
                    // Recipient mode copies one form into every slot of its page, numbering the
                    // slots from 1.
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

                    // When the page holds numberOfFormsPerPage forms it is stored and replaced.
                    // The reset to 0 plus the increment below restarts numbering at 1.
                    if (formCount >= numberOfFormsPerPage)
                    {
                        retList.Add(onePageList);
                        formCount = 0;
                        onePageList = new List<FieldData>();
                    }

                    formCount++;
                }

                // Adds the final, partly filled page if one remains.
                if (onePageList.Count > 0)
                {
                    retList.Add(onePageList);
                }
            }
            return retList;
        }
    }
}
