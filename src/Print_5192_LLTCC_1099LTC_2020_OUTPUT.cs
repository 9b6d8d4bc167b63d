/*
 * Fills a three-slot 1099-LTC PDF template, either returning the PDF as a stream or printing it
 * through Render. Both public paths keep input records that implement I_1099_LTC, build each
 * record's field list, and let FillFormsData arrange those lists into pages. The pages are then
 * applied in order to one Generate. Client copies repeat one record in all three slots, while
 * other form kinds pack three different records onto each page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FireFormInterfaces;
using FireFormCode;
using FireFormInterfaces.Forms2020;
using System.Reflection;

namespace LanviLor.Forms2020
{
    [FormType("1099-LTC")]
    [FormYear(2020)]
    [Print("5192_LLTCC-1099LTC-2020-OUTPUT.pdf")]
    public class Print_5192_LLTCC_1099LTC_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Resource name used to load the template stream from this assembly in both output paths.
        /// </summary>
        public const string RESOURCE_NAME = "41bd578a-7191-45d6-ab78-a83d9d17bac5";
        /// <summary>
        /// Slots per page used by FillFormsData for numbering and pagination.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        public List<I_1099_LTC> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_LTC);
            // Non-matching objects are filtered out quietly; a null entry throws on GetType.
            return objects.Where(q => type.IsAssignableFrom(q.GetType()))
                               .Select(q => (I_1099_LTC)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var operableItems = ExtractOperableItems(forms);
            // No printable records means an exception before the template is touched.
            if (operableItems.Count == 0)
                throw new Exception("No printable forms found");
            var data = new List<List<FieldData>>();

            // The foreach performs a cast to _1099_LTC, throwing InvalidCastException for any
            // other implementing class.
            foreach (FireFormData.Forms2020._1099_LTC record in operableItems)
            {
                data.Add(record.ToFieldData());
            }
            // True for ClientCopy, which selects the repeat-in-every-slot layout.
            var dataFilled = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind

                == PrintParameters.FormKindEnum.ClientCopy);

            Assembly asm = Assembly.GetExecutingAssembly();
            var template = asm.GetManifestResourceStream(RESOURCE_NAME);
            // FillOnly print type turns on the last Generate flag.
            Generate generate = new Generate(template, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.FillOnly);

            foreach (var pageData in dataFilled)
            {
                generate.ApplyDataToPage(pageData);
            }
            // Save writes into the empty temporary file created here.
            var tempFileName = Path.GetTempFileName();
            generate.Save(tempFileName);

            // Buffered into memory so the file can be deleted first; position 0 makes reading
            // start at the beginning.
            var mem = new MemoryStream(File.ReadAllBytes(tempFileName));
            mem.Position = 0;
            File.Delete(tempFileName);
            return mem;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var operableItems = ExtractOperableItems(forms);
            if (operableItems.Count == 0)
                throw new Exception("No printable forms found");
            var data = new List<List<FieldData>>();

            foreach (FireFormData.Forms2020._1099_LTC record in operableItems)
            {
                data.Add(record.ToFieldData());
            }
            var dataFilled = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind 
                == PrintParameters.FormKindEnum.ClientCopy);

            Assembly asm = Assembly.GetExecutingAssembly();
            var template = asm.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate = new Generate(template, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.FillOnly);

            foreach (var pageData in dataFilled)
            {
                generate.ApplyDataToPage(pageData);
            }
            // The result stays in saved files, which Render prints using the pre-printed offsets.
            var fileNames = generate.SaveToFiles();


            var render = new Render(fileNames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Clones every field into new page lists and numbers fields whose name contains "#" by
        /// slot, so "A#" becomes "A#1", "A#2" or "A#3".
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage
            ,bool sameRecipientPerPage)
        {
            var newData = new List<List<FieldData>>();

            // Each record fills all numberOfFormsPerPage slots of its own page; with 3, one record
            // gives three copies suffixed 1, 2 and 3.
            if (sameRecipientPerPage)
            {
                foreach (var page in data)
                {
                    var newPage = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var item in page)
                        {
                            var fieldCopy = item.Clone();
                            if (fieldCopy.Name.Contains("#"))
                                fieldCopy.Name += i;
                            newPage.Add(fieldCopy);
                        }
                    }
                    newData.Add(newPage);
                }
            }
            else
            {
                // Records are packed three to a page in order; the check below flushes after slot
                // 3 and resets the counter, which the increment then raises to 1.
                int currentForm = 1;
                var newPage = new List<FieldData>();
                foreach (var page in data)
                {
                    foreach (var item in page)
                    {
                        var fieldCopy = item.Clone();
                        if (fieldCopy.Name.Contains("#"))
                            fieldCopy.Name += currentForm;
                        newPage.Add(fieldCopy);
                    }

                    if (currentForm >= numberOfFormsPerPage)
                    {
                        newData.Add(newPage);
                        currentForm = 0;
                        newPage = new List<FieldData>();
                    }
                    currentForm++;
                }
                // Adds the leftover page: seven records give pages of three, three and one.
                if (newPage.Count > 0)
                {
                    newData.Add(newPage);
                }
            }

            return newData;
        }
    }
}
