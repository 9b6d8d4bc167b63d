/*
 * Fills an embedded 1099-LTC template, one record per page, and returns the output either as an
 * in-memory PDF or as printed pages. PrintToPDF and Print share their first steps: filter the
 * input objects, build each record's field list, lay the lists out as pages, and apply the pages
 * in order to one Generate instance. At the end, PrintToPDF goes through a temporary file and a
 * MemoryStream, while Print passes the saved files to Render.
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
    [Print("5192_LLTCC-1099LTC-2020-Backer-FrVwing.pdf")]
    public class Print_5192_LLTCC_1099LTC_2020_Backer_FrVwing : IPrint
    {
        /// <summary>
        /// Manifest resource name of the template read in both PrintToPDF and Print.
        /// </summary>
        public const string RESOURCE_NAME = "45be6fcf-8820-4771-854a-4b25a0ebebda";
        /// <summary>
        /// One slot per page, so the two layout branches in FillFormsData produce identical pages.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        public List<I_1099_LTC> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_LTC);
            // Items not implementing I_1099_LTC are skipped, not reported; a null item throws on
            // GetType.
            return objects.Where(q => type.IsAssignableFrom(q.GetType()))
                               .Select(q => (I_1099_LTC)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var operableItems = ExtractOperableItems(forms);
            // Empty matching input throws before any template is loaded.
            if (operableItems.Count == 0)
                throw new Exception("No printable forms found");
            var data = new List<List<FieldData>>();

            // The cast to the concrete _1099_LTC class throws InvalidCastException for any other
            // implementation of the interface.
            foreach (FireFormData.Forms2020._1099_LTC record in operableItems)
            {
                data.Add(record.ToFieldData());
            }
            var dataFilled = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind

                == PrintParameters.FormKindEnum.ClientCopy);

            Assembly asm = Assembly.GetExecutingAssembly();
            var template = asm.GetManifestResourceStream(RESOURCE_NAME);
            // The final flag is true only when PrintType is FillOnly.
            Generate generate = new Generate(template, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.FillOnly);

            foreach (var pageData in dataFilled)
            {
                generate.ApplyDataToPage(pageData);
            }
            // The temporary file is created empty by GetTempFileName, then filled by Save.
            var tempFileName = Path.GetTempFileName();
            generate.Save(tempFileName);

            // The bytes are read fully so the file can be removed before the stream leaves;
            // Position 0 makes the caller read from the beginning.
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
            // Print keeps the output as files and lets Render print them with the pre-printed
            // offset and size offset.
            var fileNames = generate.SaveToFiles();


            var render = new Render(fileNames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Clones each field into a new page list, leaving the input untouched, and suffixes names
        /// containing "#" with the slot number. For example, "X#" in slot 1 becomes "X#1".
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage
            ,bool sameRecipientPerPage)
        {
            var newData = new List<List<FieldData>>();

            // Client copies repeat one record numberOfFormsPerPage times on its page; with 1, that
            // is a single copy suffixed 1.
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
                // Records are packed into pages slot by slot; with 1 slot, each record fills a
                // page, is flushed at once, and currentForm goes 1 to 0 and back to 1.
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
                // Adds a partly filled last page; with one slot, every page was already flushed,
                // so this stays empty.
                if (newPage.Count > 0)
                {
                    newData.Add(newPage);
                }
            }

            return newData;
        }
    }
}
