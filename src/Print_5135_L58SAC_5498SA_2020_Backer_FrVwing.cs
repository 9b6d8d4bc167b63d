/*
 * Fills an embedded PDF template with 5498-SA form data, one form per page, returning the PDF in
 * memory or printing it through Render. Both public methods follow one pipeline. Matching forms
 * are filtered out of the input, each one becomes a FieldData list, FillFormsData lays those lists
 * out as pages, and a single Generate built from the template applies each page in turn.
 * PrintToPDF reads the saved document back into a stream. Print saves to files and renders them.
 */
using System;
using System.Collections.Generic;


using System.IO;

using System.Linq;

using System.Reflection;

using FireFormCode;

using FireFormInterfaces;

using FireFormInterfaces.Forms2020;

namespace LanviLor.Forms2020
{
    /// <summary>
    /// The attributes tag the class with form type 5498-SA, year 2020 and a PDF name; no member
    /// here reads them.
    /// </summary>
    [FormType("5498-SA")]
    [FormYear(2020)]
    [Print("5135_L58SAC-5498SA-2020-Backer-FrVwing.pdf")]
    public class Print_5135_L58SAC_5498SA_2020_Backer_FrVwing : IPrint
    {
        /// <summary>
        /// Manifest resource name of this class's PDF template in the executing assembly.
        /// </summary>
        public const string RESOURCE_NAME = "adbcd522-481b-4af3-a31b-9a3981d50eeb";
        /// <summary>
        /// One slot per page makes both layout modes give one page per form, and every "#" field
        /// gets suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        
        public List<I_5498_SA> ExtractOperableItems(List<object> objects)
        {
            Type T = typeof(I_5498_SA);
            // Keeps items whose runtime type implements I_5498_SA in their original order; a null
            // entry throws from GetType.
            return objects.Where(q => 
                T.IsAssignableFrom(q.GetType())
            ).Select(q => (I_5498_SA)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_5498_SA> formsToPrint = ExtractOperableItems(forms);
            if (formsToPrint.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> formsData = new List<List<FieldData>>();

            foreach (I_5498_SA form in formsToPrint)
            {
                // The as-cast returns null for other I_5498_SA implementations, and ToFieldData is
                // then called on it, so items must be the concrete class.
                FireFormData.Forms2020._5498_SA f = form as FireFormData.Forms2020._5498_SA;
                formsData.Add(f.ToFieldData());
            }

            // Passing true for a State form kind picks the repeat layout; with one slot it matches
            // the slot layout.
            List<List<FieldData>> pages = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.State);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resource_stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // Draft and pre-printed flags from the parameters configure the single Generate that
            // gets every page.
            Generate generate = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrinted);

            foreach (List<FieldData> page_data in pages)
            {
                generate.ApplyDataToPage(page_data);
            }
            // Because Generate saves to a path, the PDF is written to a temporary file, loaded
            // into memory and the file deleted.
            string file_name = Path.GetTempFileName();
            generate.Save(file_name);
            MemoryStream ms = new MemoryStream(File.ReadAllBytes(file_name));
            ms.Position = 0;
            File.Delete(file_name);
            return ms;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_5498_SA> formsToPrint = ExtractOperableItems(forms);
            if (formsToPrint.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> formsData = new List<List<FieldData>>();

            foreach (I_5498_SA form in formsToPrint)
            {
                FireFormData.Forms2020._5498_SA f = form as FireFormData.Forms2020._5498_SA;
                formsData.Add(f.ToFieldData());
            }

            List<List<FieldData>> pages = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.State);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resource_stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrinted);
            
            foreach (List<FieldData> page_data in pages)
            {
                generate.ApplyDataToPage(page_data);
            }
            // SaveToFiles output is handed to Render together with the pre-printed position and
            // size offsets.
            List<string> outPutFiles = generate.SaveToFiles();
            Render render = new Render(outPutFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Lays out per-form field lists as pages. In repeat mode each form fills its page with
        /// numberOfFormsPerPage copies. In slot mode forms take consecutive slots and a page closes
        /// once the last slot is taken.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, Boolean sameRecipientPerPage)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> recipientData in data)
                {
                    List<FieldData> newPageData = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (FieldData fd in recipientData)
                        {
                            // Renaming the clone rather than fd keeps the source name intact if
                            // the loop repeats.
                            FieldData newfd = fd.Clone();
                            // Names with "#" get the copy number, e.g. "Box#" becomes "Box#1";
                            // other names are copied unchanged.
                            if (newfd.Name.Contains("#"))
                                newfd.Name += i;
                            newPageData.Add(newfd);
                        }
                    }
                    output.Add(newPageData);
                }
            }
            else
            {
                // With one slot, each form meets the check below at once, so slot goes to 0 and
                // back to 1 per form.
                int slot = 1;
                List<FieldData> newPageData = new List<FieldData>();
                foreach (List<FieldData> recipientData in data)
                {
                    foreach (FieldData fd in recipientData)
                    {
                        FieldData newfd = fd.Clone();
                        if (newfd.Name.Contains("#"))
                            newfd.Name += slot;
                        newPageData.Add(newfd);
                    }
                    if (slot >= numberOfFormsPerPage)
                    {
                        output.Add(newPageData);
                        slot = 0;
                        newPageData = new List<FieldData>();
                    }
                    slot++;
                }
                // Adds an unfinished final page; with one slot per page every page is already
                // flushed, so this list is empty here.
                if (newPageData.Count > 0)
                    output.Add(newPageData);
            }
            return output;
        }
    }
}
