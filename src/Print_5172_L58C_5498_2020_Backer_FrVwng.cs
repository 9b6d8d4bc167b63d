using System.Collections.Generic;
using FireFormInterfaces.Forms2020;
using FireFormInterfaces;
using FireFormCode;
using System.IO;
using System.Linq;
using System;
using System.Reflection;

namespace LanviLor.Forms2020
{
    /// <summary>
    /// Class metadata used to match this print to tax year 2020, form type 5498 and the named PDF
    /// template.
    /// </summary>
    [FireFormInterfaces.FormYear(2020)]
    [FireFormInterfaces.FormType("5498")]
    [FireFormInterfaces.Print("5172_L58C-5498-2020-Backer-FrVwng.pdf")]
    public class Print_5172_L58C_5498_2020_Backer_FrVwng : IPrint
    {
        //Resource ID of the PDF file in assembly, for internal use only. Every different PDF must have different resource ID
        public const string RESOURCE_NAME = "a3b7c07c-d173-48f4-b71f-3059f3388243";
        //Number of Forms on one page, for PDFs that can contain several forms on one page (Backer PDFs). Otherwise = 1
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps only the objects that implement I_5498, in input order. Other objects are silently
        /// dropped.
        /// </summary>
        public List<I_5498> ExtractOperableItems(List<Object> objects)
        {
            var interfaceType = typeof(I_5498);
            
            //filter the list of forms, returning those that have form interface compatible with this print
            return objects.Where(q => interfaceType.IsAssignableFrom(q.GetType())).Select(q => (I_5498)q ).ToList();
        }


        /// <summary>
        /// Print all forms in List<Object>, returns one stream with all forms.
        /// </summary>
        public Stream PrintToPDF(List<Object> forms, PrintParameters parameters)
        {
            
            var items = this.ExtractOperableItems( forms);

            // Fails before any PDF work, so empty or unmatched input never yields an empty
            // document.
            if (items.Count == 0)
                throw new System.Exception("No printable forms found");


            var dataToPrint = new List<List<FieldData>>();

            foreach (I_5498 form in items)
            {
                // The data must be the concrete _5498 class. Another I_5498 type becomes null and
                // fails on ToFieldData.
                var f  = form as FireFormData.Forms2020._5498;
                dataToPrint.Add(f.ToFieldData());
            }

            // With one slot per page, both kinds give one page per form, in input order.
            var filledData = this.FillFormsData(dataToPrint, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Normal);
            var assembly = Assembly.GetExecutingAssembly();
            // RESOURCE_NAME must match the template embedded in this assembly.
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);
            foreach (List<FieldData> page in filledData)
            {
                generator.ApplyDataToPage(page);
            }

            //Gets the PDF as temp file and then stream it across to calling code
            var tempPath = Path.GetTempFileName();
            generator.Save(tempPath);

            var memoryStream = new MemoryStream(File.ReadAllBytes(tempPath));
            // Rewinds the stream so callers read from the start.
            memoryStream.Position = 0;
            File.Delete(tempPath);

            return memoryStream;       
        }

        /// <summary>
        /// Print all forms in List<Object>, spools to printer 
        /// </summary>
        public void Print(List<Object> forms, PrintParameters parameters)
        {
            var items = this.ExtractOperableItems( forms);

            if (items.Count == 0)
                throw new System.Exception("No printable forms found");


            var dataToPrint = new List<List<FieldData>>();
            foreach (I_5498 form in items)
            {
                var f  = form as FireFormData.Forms2020._5498;
                dataToPrint.Add(f.ToFieldData());
            }

            var filledData = this.FillFormsData(dataToPrint, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Normal);
            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Normal);
            foreach (var page in filledData)
            {
                generator.ApplyDataToPage(page);
            }
            //Saves the generated form to the temp folder
            var paths = generator.SaveToFiles();

            // Offsets align output with pre-printed paper.
            var render = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();           
        }

        /// <summary>
        /// Fills the forms data to be printed on the page correcting the widget names to fit the form number
        /// </summary>
        private List<List<FieldData>> FillFormsData( List< List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> output = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                //Fill all forms on page for the same recipient.
                foreach (var item in data)
                {
                    List<FieldData> currentOutput = new List<FieldData>();
                    // Repeats the form once per slot, which is once here.
                    for (int slot = 1; slot <= numberOfFormsPerPage; slot++)
                    {
                        foreach (FieldData fieldData in item)
                        {
                            FieldData newFieldData = fieldData.Clone();
                            if (newFieldData.Name.Contains("#"))
                            {
                                newFieldData.Name = newFieldData.Name + slot;
                            }

                            currentOutput.Add(newFieldData);
                        }
                    }

                    output.Add(currentOutput);
                }
            }
            else
            {
                int slot = 1;
                var currentOutput = new List<FieldData>();
                foreach (var item in data)
                {
                    foreach (var fieldData in item)
                    {
                        FieldData newFieldData = fieldData.Clone();
                        if (newFieldData.Name.Contains("#"))
                        {
                            newFieldData.Name = newFieldData.Name + slot;
                        }

                        currentOutput.Add(newFieldData);
                    }

                    // With 1 slot, every form closes its page right away.
                    if (slot >= numberOfFormsPerPage)
                    {
                        output.Add(currentOutput);
                        // Reset to 0 because the increment below makes the next form slot 1.
                        slot = 0;
                        currentOutput = new List<FieldData>();
                    }

                    slot++;
                }

                // A leftover page only happens when slots exceed 1. It is kept if not empty.
                if (currentOutput.Count > 0)
                {
                    output.Add(currentOutput);
                }
            }

            return output;
        }

    }
}
