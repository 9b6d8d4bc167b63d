/*
 * Fills an embedded PDF template with W-2C form data and either returns the result as an in-memory
 * stream or sends it to a printer. PrintToPDF and Print start the same way: they keep only IW_2C
 * inputs, convert each to a field list, group the lists into pages with FillFormsData, and apply
 * each page to a Generate built from the template stream. They differ only at the end: one saves
 * through a temporary file, the other passes saved files to Render.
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
    [Print("5313_LW2CA-2020_OUTPUT.pdf")]
    public class Print_5313_LW2CA_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Manifest resource name of the template PDF that both PrintToPDF and Print open; it must
        /// match the embedded resource's name exactly for the stream to be found.
        /// </summary>
        public const string RESOURCE_NAME = "7c2dee3e-ba88-4911-a413-0f5a3f1b30d5";
        public const int FORMS_PER_PAGE = 1;
     
        /// <summary>
        /// Keeps the entries whose runtime type implements IW_2C, in their input order, and drops
        /// any other type without an error. Every entry must be non-null, because GetType is called
        /// on each one.
        /// </summary>
        public List<IW_2C> ExtractOperableItems(List<object> objects)
        {
            Type t = typeof(IW_2C);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (IW_2C)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<IW_2C> operables = ExtractOperableItems(forms);
            if (operables.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> dataList = new List<List<FieldData>>();
            foreach (var item in operables)
            {
                // Relies on each IW_2C item being a concrete W_2C; for any other implementation,
                // as yields null and ToFieldData is then called on null.
                W_2C frm = item as W_2C;
                dataList.Add(frm.ToFieldData());
            }

            // A Recipient form kind gives each form a page of its own. Any other kind packs
            // consecutive forms onto pages of FORMS_PER_PAGE.
            List<List<FieldData>> allData = FillFormsData(dataList, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly a = Assembly.GetExecutingAssembly();
            Stream s = a.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate =
                new Generate(s, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.NoPrint);

            foreach (var item in allData)
            {
                generate.ApplyDataToPage(item);
            }

            // GetTempFileName creates an empty file and Save writes the PDF into it. The bytes are
            // then copied into memory and the file is deleted, so the returned stream does not
            // depend on the file.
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

            // Instead of returning a stream, the filled pages are written to files, and their
            // paths go to Render together with the pre-printed offsets.
            List<string> files = generate.SaveToFiles();

            Render renderPrint = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderPrint.PrintPdf();
        }

        /// <summary>
        /// Builds one field list per page and clones each field. A field whose name contains "#"
        /// gets its slot number appended, so repeated slots on a page have distinct names. With 2
        /// forms per page and forms A, B, C: recipient mode gives [A#1, A#2], [B#1, B#2], [C#1,
        /// C#2], and the other mode gives [A#1, B#2], [C#1].
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> retList = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var item in data)
                {
                    List<FieldData> onePageList = new List<FieldData>();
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

                    // When the page is full it is emitted and the counter is set to 0, so the
                    // increment below restarts slot numbering at 1.
                    if (formCount >= numberOfFormsPerPage)
                    {
                        retList.Add(onePageList);
                        formCount = 0;
                        onePageList = new List<FieldData>();
                    }

                    formCount++;
                }

                // Emits a last, partly filled page. With FORMS_PER_PAGE at 1, the list is empty
                // here and nothing is added.
                if (onePageList.Count > 0)
                {
                    retList.Add(onePageList);
                }
            }
            return retList;
        }
    }
}
