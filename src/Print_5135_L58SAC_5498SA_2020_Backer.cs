/*
 * Fills an embedded PDF template with 5498-SA form data and returns it as a memory stream or
 * prints it through Render. FORMS_PER_PAGE is 0, which changes how FillFormsData lays out pages.
 * Both public methods filter the input, convert each form to a FieldData list, group those lists
 * into pages and apply each page to one Generate instance. Only the final output step differs.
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
    /// These attributes tag the class with form type 5498-SA, year 2020 and a PDF name; the class
    /// itself never reads them.
    /// </summary>
    [FormType("5498-SA")]
    [FormYear(2020)]
    [Print("5135_L58SAC-5498SA-2020-Backer.pdf")]
    public class Print_5135_L58SAC_5498SA_2020_Backer : IPrint
    {
        /// <summary>
        /// Manifest resource name of the template read from the executing assembly.
        /// </summary>
        public const string RESOURCE_NAME = "7e7b72bc-e41b-4a5e-8174-0c199c27d921";
        /// <summary>
        /// With 0, State mode yields an empty field list per form. Slot mode still gives one page
        /// per form, with "#" fields suffixed 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;
        
        public List<I_5498_SA> ExtractOperableItems(List<object> objects)
        {
            Type T = typeof(I_5498_SA);
            // Only items whose runtime type implements I_5498_SA pass, in input order; a null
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
                // ToFieldData is called on the as-cast result, so each item must be the concrete
                // FireFormData.Forms2020._5498_SA class.
                FireFormData.Forms2020._5498_SA f = form as FireFormData.Forms2020._5498_SA;
                formsData.Add(f.ToFieldData());
            }

            // The State form kind chooses repeat mode, which with 0 repeats adds no fields to each
            // form's page.
            List<List<FieldData>> pages = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.State);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resource_stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // One Generate collects every page in order, with draft and pre-printed flags taken
            // from the parameters.
            Generate generate = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrinted);

            foreach (List<FieldData> page_data in pages)
            {
                generate.ApplyDataToPage(page_data);
            }
            // Output goes through a temporary file that is read fully into a MemoryStream and then
            // deleted.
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
            // Print writes the pages to files and renders them with the pre-printed offsets,
            // returning nothing.
            List<string> outPutFiles = generate.SaveToFiles();
            Render render = new Render(outPutFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Groups per-form field lists into pages. In repeat mode a form's fields are copied
        /// numberOfFormsPerPage times onto its own page. In slot mode forms fill consecutive slots
        /// until numberOfFormsPerPage is reached.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, Boolean sameRecipientPerPage)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> recipientData in data)
                {
                    List<FieldData> newPageData = new List<FieldData>();
                    // With numberOfFormsPerPage 0 this loop runs no times, so the page added below
                    // is empty but still one per form.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (FieldData fd in recipientData)
                        {
                            // Cloning before renaming keeps the source field name unchanged across
                            // repetitions.
                            FieldData newfd = fd.Clone();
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
                // slot starts at 1, and 1 >= 0 passes at once, so each form closes its own page
                // and slot cycles 0 to 1.
                int slot = 1;
                List<FieldData> newPageData = new List<FieldData>();
                foreach (List<FieldData> recipientData in data)
                {
                    foreach (FieldData fd in recipientData)
                    {
                        FieldData newfd = fd.Clone();
                        // Only "#" names receive the slot number, which is 1 for every form here.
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
                // Adds any unfinished page; with 0 per page every form's page is already flushed,
                // so this list is empty.
                if (newPageData.Count > 0)
                    output.Add(newPageData);
            }
            return output;
        }
    }
}
