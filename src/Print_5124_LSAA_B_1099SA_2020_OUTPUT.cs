/*
 * Prints 1099-SA data onto an embedded backer output template holding three forms per page. The
 * input is filtered by ExtractOperableItems and each form is flattened by ToFieldData.
 * FillFormsData then splits the fields into page lists with slot-numbered names, and each list is
 * applied to Generate in turn. PrintToPDF ends by returning a memory stream, whereas Print writes
 * page files and hands them to Render.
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
    [FormType("1099-SA"), FormYear(2020), Print("5124_LSAA_B-1099SA-2020-OUTPUT.pdf")]
    public class Print_5124_LSAA_B_1099SA_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Name of the embedded template resource, which GetManifestResourceStream resolves to null
        /// when nothing is embedded under it.
        /// </summary>
        public const string RESOURCE_NAME = "bab8964c-1ce6-4d5f-a0c0-fc9368fb3242";
        /// <summary>
        /// Sets slot suffixes 1 to 3 and closes a page after every third form in FillFormsData.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        //checks if proper form object was provided for the data
        public List<I_1099_SA> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_SA);
            // Runtime-type test: any I_1099_SA implementation is kept in input order and other
            // objects are discarded.
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_1099_SA)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var operableItems = ExtractOperableItems(forms);
            // Reached when no object passed the filter, before any template is loaded.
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
            // Recipient copies fill all three slots with one form, while other kinds place
            // successive forms in successive slots.
            var DataFilled = FillFormsData(ToPrint, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Recipient);

            Assembly _assembly = Assembly.GetExecutingAssembly();
            Stream stream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            // Draft and pre-printed flags are fixed at construction, before any page is applied.
            Generate generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.PrePrinted);

            foreach (var group in DataFilled)
            {
                generate.ApplyDataToPage(group);
            }

            // The temporary file is copied wholly into memory and deleted, and Position is reset
            // to 0 so the returned stream reads from its start.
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

            // Page files replace the single document here, and their paths go to Render with the
            // pre-printed offsets.
            var paths = generate.SaveToFiles();

            Render render = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Example with five forms A to E: recipient mode gives five pages, each form three times
        /// with # names ending in 1, 2 and 3. Otherwise it gives two pages, A B C and D E, suffixed
        /// 1 2 3 and 1 2.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> loaded = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                foreach (var group in data)
                {
                    List<FieldData> forEachPageData = new List<FieldData>();
                    // Copies the same form once per slot, each copy with its own suffix.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in group)
                        {
                            FieldData clone = field.Clone();
                            // Only names containing # are per slot, so in slot 3 a field named X#
                            // becomes X#3, while other names repeat unchanged in every copy.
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
                // counter is the slot number for the next form, between 1 and
                // numberOfFormsPerPage.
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

                    // The page closes once the third slot is filled, that is, after forms 3, 6, 9
                    // and so on.
                    if (counter >= numberOfFormsPerPage)
                    {
                        //next page move on
                        loaded.Add(forEachPageData);
                        counter = 0;//will increament to 1 with ++
                        forEachPageData = new List<FieldData>();
                    }
                    counter++;
                }
                // Keeps the partly filled last page, such as D E in the five-form example.
                if (forEachPageData.Count > 0)
                {
                    loaded.Add(forEachPageData);
                }
            }

            return loaded;
        }
    }
}
