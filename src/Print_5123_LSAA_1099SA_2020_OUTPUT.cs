/*
 * Fills an embedded 1099-SA PDF template with form data, three form slots to a page. Both public
 * methods share one pipeline. ExtractOperableItems filters the input, ToFieldData flattens each
 * form, and FillFormsData groups the fields into per-page lists and numbers the slot fields.
 * Generate then receives each page in order. PrintToPDF returns the document as a memory stream,
 * while Print saves page files and passes them to Render.
 */
using FireFormCode;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanviLor.Forms2020
{
    [FormType("1099-SA"), FormYear(2020), Print("5123_LSAA-1099SA-2020-OUTPUT.pdf")]
    public class Print_5123_LSAA_1099SA_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Must match the embedded template's name exactly, because GetManifestResourceStream
        /// returns null when no resource has that name.
        /// </summary>
        public const string RESOURCE_NAME = "21a9c463-a73e-4215-9d8a-8adf3099f69b";
        /// <summary>
        /// Drives FillFormsData: slot fields are suffixed 1 to 3, and a new page starts after every
        /// third form.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        //checks if proper form object was provided for the data
        public List<I_1099_SA> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_SA);
            // Checks each element's runtime type, so anything implementing I_1099_SA passes and
            // other objects are dropped. Input order is kept, and it sets the page order.
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_1099_SA)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var operableItems = ExtractOperableItems(forms);
            // Also thrown when every object was filtered out, before any template stream is
            // opened.
            if (operableItems.Count == 0)
            {

                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> ToPrint = new List<List<FieldData>>();

            foreach (var operableForm in operableItems)
            {
                FireFormData.Forms2020._1099_SA form = operableForm as FireFormData.Forms2020._1099_SA;

                ToPrint.Add(form.ToFieldData());
            }
            // Recipient copies repeat each form across all slots of its own page, while other
            // kinds pack different forms into consecutive slots.
            var DataFilled = FillFormsData(ToPrint, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly _assembly = Assembly.GetExecutingAssembly();
            Stream stream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrinted);

            foreach (var group in DataFilled)
            {
                generate.ApplyDataToPage(group);
            }

            // The document goes through a temporary file that is copied into memory and then
            // deleted, so the returned stream needs no file on disk. Position is reset so the
            // caller reads from the start.
            var path = Path.GetTempFileName();
            generate.Save(path);
            var ms = new MemoryStream(File.ReadAllBytes(path));
            ms.Position = 0;
            File.Delete(path);

            return ms;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var operableItems = ExtractOperableItems(forms);
            if (operableItems.Count == 0)
            {

                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> ToPrint = new List<List<FieldData>>();

            foreach (var operableForm in operableItems)
            {
                FireFormData.Forms2020._1099_SA form = operableForm as FireFormData.Forms2020._1099_SA;

                ToPrint.Add(form.ToFieldData());
            }
            var DataFilled = FillFormsData(ToPrint, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly _assembly = Assembly.GetExecutingAssembly();
            Stream stream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrinted);

            foreach (var group in DataFilled)
            {
                generate.ApplyDataToPage(group);
            }

            // Pages are saved as separate files, and their paths go to Render with the pre-printed
            // position and size offsets.
            var paths = generate.SaveToFiles();

            Render render = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Example with seven forms A to G and three slots: in recipient mode it returns seven
        /// pages, each holding three copies of one form with slot fields ending in 1, 2 and 3.
        /// Otherwise it returns three pages, A B C, D E F and G, suffixed 1 2 3, 1 2 3 and 1.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> loaded = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                foreach (var group in data)
                {
                    List<FieldData> forEachPageData = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in group)
                        {
                            FieldData clone = field.Clone();
                            // Only names containing # are per slot, so in slot 2 a field named X#
                            // becomes X#2. Other names are added unchanged to every copy.
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = $"{clone.Name}{i}";
                            }
                            forEachPageData.Add(clone);
                        }
                    }
                    loaded.Add(forEachPageData);
                }
            }
            else
            {
                // Slot number the next form is written to, running from 1 to numberOfFormsPerPage.
                int counter = 1;
                List<FieldData> forEachPageData = new List<FieldData>();
                foreach (var group in data)
                {
                    foreach (var field in group)
                    {
                        FieldData clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = $"{clone.Name}{counter}";
                        }
                        forEachPageData.Add(clone);
                    }

                    if (counter >= numberOfFormsPerPage)
                    {
                        //next page move on
                        loaded.Add(forEachPageData);
                        counter = 0;//will increament to 1 with ++
                        forEachPageData = new List<FieldData>();
                    }
                    counter++;
                }
                // Keeps a last, partly filled page, such as G alone in the seven-form example.
                if (forEachPageData.Count > 0)
                {
                    loaded.Add(forEachPageData);
                }
            }

            return loaded;
        }
    }
}
