/*
 * Fills an embedded PDF template with 5498-SA form data, one form per page, and either returns the
 * result as an in-memory PDF stream or sends it to Render for printing. PrintToPDF and Print run
 * the same steps in the same order. They filter the input with ExtractOperableItems, turn each
 * form into a FieldData list and lay those lists out as pages with FillFormsData. They then apply
 * every page to a single Generate built from the template resource. Only the way the output leaves
 * Generate differs between them.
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
    /// These attributes tag the class with form type 5498-SA, year 2020 and a PDF name; nothing in
    /// the class reads them.
    /// </summary>
    [FormType("5498-SA")]
    [FormYear(2020)]
    [Print("5134_L58SAB-5498SA-2020-FrVwng.pdf")]
    public class Print_5134_L58SAB_5498SA_2020_FrVwng : IPrint
    {
        /// <summary>
        /// Manifest resource name of the PDF template that both output methods load from the
        /// executing assembly.
        /// </summary>
        public const string RESOURCE_NAME = "248f6785-afb8-44ef-aea0-a2bb686529e7";
        /// <summary>
        /// With one slot per page, FillFormsData gives every form its own page in either mode, and
        /// each "#" field gets the suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        
        public List<I_5498_SA> ExtractOperableItems(List<object> objects)
        {
            Type T = typeof(I_5498_SA);
            // Keeps only items whose runtime type implements I_5498_SA, in input order; a null
            // entry throws from GetType.
            return objects.Where(q => 
                T.IsAssignableFrom(q.GetType())
            ).Select(q => (I_5498_SA)q).ToList();
        }

        /// <summary>
        /// Returns the filled PDF as a MemoryStream, so the caller holds no file on disk.
        /// </summary>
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
                // ToFieldData is called on the result of the as-cast, so each accepted item has to
                // be the concrete FireFormData.Forms2020._5498_SA class.
                FireFormData.Forms2020._5498_SA f = form as FireFormData.Forms2020._5498_SA;
                formsData.Add(f.ToFieldData());
            }

            // A State form kind selects the repeat-per-page layout; any other kind packs forms
            // into slots.
            List<List<FieldData>> pages = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.State);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resource_stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // One Generate receives every page in list order before anything is written out.
            Generate generate = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrinted);

            foreach (List<FieldData> page_data in pages)
            {
                generate.ApplyDataToPage(page_data);
            }
            // Generate saves to a path, so a temporary file is written, read back whole into
            // memory and deleted before returning.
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
            // Print hands the saved files to Render with the pre-printed offsets instead of
            // returning data.
            List<string> outPutFiles = generate.SaveToFiles();
            Render render = new Render(outPutFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Builds pages from per-form field lists. With sameRecipientPerPage, each form gets a page
        /// holding numberOfFormsPerPage copies of its fields. Otherwise consecutive forms fill
        /// slots 1..numberOfFormsPerPage, and a page closes when its last slot is used.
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
                            // Renaming a clone leaves fd's name untouched for the next repetition;
                            // renaming fd itself would stack suffixes, e.g. "X#" to "X#1" to
                            // "X#12".
                            FieldData newfd = fd.Clone();
                            // Only names containing "#" get the copy number appended; other names
                            // are added unchanged.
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
                // slot is the 1-based position on the current page. With 1 per page the check
                // below passes after every form, so slot drops to 0 and is incremented back to 1.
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
                // Adds a partly filled last page; with 1 per page this list is always empty by
                // now.
                if (newPageData.Count > 0)
                    output.Add(newPageData);
            }
            return output;
        }
    }
}
