/*
 * Fills a single-slot 1099-LTC PDF template with record data. PrintToPDF returns the PDF bytes as
 * a stream; Print sends the output to Render. Both filter the incoming objects to I_1099_LTC
 * records, map each to a field list, paginate the lists in FillFormsData, and apply each page in
 * order to a Generate built from the embedded template. Because FORMS_PER_PAGE is 1, every record
 * ends up on its own page whatever the form kind.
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
    [Print("5192_LLTCC-1099LTC-2020-FrVwng.pdf")]
    public class Print_5192_LLTCC_1099LTC_2020_FrVwng : IPrint
    {
        /// <summary>
        /// Name of the embedded template resource, loaded from the executing assembly.
        /// </summary>
        public const string RESOURCE_NAME = "921210d3-467f-496c-9409-51ab87aa1ad6";
        /// <summary>
        /// Slot count per page; at 1, both branches of FillFormsData give the same single-record
        /// pages.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        public List<I_1099_LTC> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_LTC);
            // Filters by runtime type against I_1099_LTC; unmatched items are dropped without
            // error, and null items throw on GetType.
            return objects.Where(q => type.IsAssignableFrom(q.GetType()))
                               .Select(q => (I_1099_LTC)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var operableItems = ExtractOperableItems(forms);
            // Nothing to print raises an exception instead of producing an empty document.
            if (operableItems.Count == 0)
                throw new Exception("No printable forms found");
            var data = new List<List<FieldData>>();

            // Iteration casts every record to _1099_LTC, so other I_1099_LTC implementations throw
            // InvalidCastException.
            foreach (FireFormData.Forms2020._1099_LTC record in operableItems)
            {
                data.Add(record.ToFieldData());
            }
            // Only the client copy kind selects the repeat-per-page layout.
            var dataFilled = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind

                == PrintParameters.FormKindEnum.ClientCopy);

            Assembly asm = Assembly.GetExecutingAssembly();
            var template = asm.GetManifestResourceStream(RESOURCE_NAME);
            // The third argument is true only for the FillOnly print type.
            Generate generate = new Generate(template, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.FillOnly);

            foreach (var pageData in dataFilled)
            {
                generate.ApplyDataToPage(pageData);
            }
            // A uniquely named empty file is created, then overwritten by Save.
            var tempFileName = Path.GetTempFileName();
            generate.Save(tempFileName);

            // Reading the file into memory lets it be deleted while the stream remains usable;
            // position 0 makes reading start at the first byte.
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
            // The saved files go straight to Render together with the pre-printed offsets, and
            // nothing is returned.
            var fileNames = generate.SaveToFiles();


            var render = new Render(fileNames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Produces the page lists for Generate from cloned fields, so the caller's lists are not
        /// altered; any name with "#" gets its slot number appended.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage
            ,bool sameRecipientPerPage)
        {
            var newData = new List<List<FieldData>>();

            // Client copy: numberOfFormsPerPage copies of each record per page, numbered from 1;
            // here that means one copy with suffix 1.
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
                // Other kinds: records fill page slots in sequence; at 1 slot, the check below
                // flushes after every record and resets the counter to 1.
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
                // Flushes a trailing partial page, which cannot occur with a single slot.
                if (newPage.Count > 0)
                {
                    newData.Add(newPage);
                }
            }

            return newData;
        }
    }
}
