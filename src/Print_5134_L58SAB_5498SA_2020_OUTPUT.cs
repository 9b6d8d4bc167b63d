/*
 * Fills an embedded PDF template with 5498-SA form data, three slots per page, and either returns
 * the PDF as a memory stream or renders it for printing. Both public methods share one pipeline.
 * ExtractOperableItems filters the input, each form becomes a FieldData list, FillFormsData groups
 * those lists into pages, and a single Generate built from the template receives every page.
 * PrintToPDF reads the saved result back into memory. Print passes the saved files to Render.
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
    /// The attributes tag the class with form type 5498-SA, year 2020 and a PDF name; the class
    /// does not read them itself.
    /// </summary>
    [FormType("5498-SA")]
    [FormYear(2020)]
    [Print("5134_L58SAB-5498SA-2020-OUTPUT.pdf")]
    public class Print_5134_L58SAB_5498SA_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Name of the PDF template in the executing assembly's manifest resources.
        /// </summary>
        public const string RESOURCE_NAME = "083f2801-056a-44d0-8d16-9ae1d3f4ce90";
        /// <summary>
        /// Three slots per page: 7 forms in slot mode give pages of forms 1-3, 4-6 and 7.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;
        
        public List<I_5498_SA> ExtractOperableItems(List<object> objects)
        {
            Type T = typeof(I_5498_SA);
            // Filters by runtime type against I_5498_SA and preserves input order; a null item
            // throws from GetType.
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
                // The as-cast yields null for any other I_5498_SA implementation, and ToFieldData
                // is then called on it, so only the concrete class gets through.
                FireFormData.Forms2020._5498_SA f = form as FireFormData.Forms2020._5498_SA;
                formsData.Add(f.ToFieldData());
            }

            // State form kind repeats one form across all three slots of its page; other kinds
            // share a page among up to three forms.
            List<List<FieldData>> pages = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.State);

            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream resource_stream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrinted);

            foreach (List<FieldData> page_data in pages)
            {
                generate.ApplyDataToPage(page_data);
            }
            // Generate writes to a file path, so the PDF passes through a temporary file that is
            // read back into memory and deleted.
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
            // SaveToFiles output goes to Render, which takes the pre-printed position and size
            // offsets.
            List<string> outPutFiles = generate.SaveToFiles();
            Render render = new Render(outPutFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Returns one field list per page. In repeat mode each form's fields appear
        /// numberOfFormsPerPage times, so a State page here holds three copies of one form. In slot
        /// mode forms are packed in order.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, Boolean sameRecipientPerPage)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> recipientData in data)
                {
                    List<FieldData> newPageData = new List<FieldData>();
                    // For a field "Amt#" this loop yields "Amt#1", "Amt#2" and "Amt#3" on the same
                    // page.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (FieldData fd in recipientData)
                        {
                            // Each repetition clones fd, so the source name stays "Amt#" rather
                            // than growing to "Amt#12".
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
                // slot tracks the next 1-based position. After forms 1 and 2 it is 2 and 3; form 3
                // reaches 3, closes the page, and slot resets to 0 then becomes 1.
                int slot = 1;
                List<FieldData> newPageData = new List<FieldData>();
                foreach (List<FieldData> recipientData in data)
                {
                    foreach (FieldData fd in recipientData)
                    {
                        FieldData newfd = fd.Clone();
                        // "#" fields get the slot number, so the second form on a page writes to
                        // names ending in 2.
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
                // Adds the last page when forms run out before filling all three slots, e.g. the
                // single form 7 of 7.
                if (newPageData.Count > 0)
                    output.Add(newPageData);
            }
            return output;
        }
    }
}
