/*
 * Fills an embedded 1099-LTC PDF template with data from a mixed list of objects. PrintToPDF
 * returns the result as an in-memory stream, and Print sends it to Render. Both paths do the same
 * first steps in the same order: filter the input, turn each record into a field list, lay the
 * lists out as pages with FillFormsData, and apply each page to one Generate. With FORMS_PER_PAGE
 * at 0, the page layout depends on the form kind, as traced in FillFormsData.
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
    [Print("5192_LLTCC-1099LTC-2020-Backer.pdf")]
    public class Print_5192_LLTCC_1099LTC_2020_Backer : IPrint
    {
        /// <summary>
        /// Manifest resource name that both output paths use to load the PDF template from this
        /// assembly.
        /// </summary>
        public const string RESOURCE_NAME = "4f4426a8-be78-4ad8-9a4c-e68c31c78504";
        /// <summary>
        /// Passed to FillFormsData as the slot count for each page.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        public List<I_1099_LTC> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_LTC);
            // Keeps only items whose runtime type implements I_1099_LTC and silently drops the
            // rest; a null item throws when GetType is called on it.
            return objects.Where(q => type.IsAssignableFrom(q.GetType()))
                               .Select(q => (I_1099_LTC)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var operableItems = ExtractOperableItems(forms);
            // Input with no matching item fails here, before any template is opened.
            if (operableItems.Count == 0)
                throw new Exception("No printable forms found");
            var data = new List<List<FieldData>>();

            // The foreach casts each item to the concrete _1099_LTC class, so an item that
            // implements I_1099_LTC through another class throws InvalidCastException.
            foreach (FireFormData.Forms2020._1099_LTC record in operableItems)
            {
                data.Add(record.ToFieldData());
            }
            // Client copies take the same-record branch of FillFormsData; every other form kind
            // takes the grouping branch.
            var dataFilled = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind

                == PrintParameters.FormKindEnum.ClientCopy);

            Assembly asm = Assembly.GetExecutingAssembly();
            var template = asm.GetManifestResourceStream(RESOURCE_NAME);
            Generate generate = new Generate(template, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.FillOnly);

            foreach (var pageData in dataFilled)
            {
                generate.ApplyDataToPage(pageData);
            }
            // GetTempFileName creates an empty, uniquely named file, which Save then overwrites.
            var tempFileName = Path.GetTempFileName();
            generate.Save(tempFileName);

            // Copying the bytes into memory lets the temporary file be deleted before returning;
            // resetting Position makes the caller read from the start.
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
            // The output stays in the files named by SaveToFiles, and Render prints them using the
            // pre-printed offsets.
            var fileNames = generate.SaveToFiles();


            var render = new Render(fileNames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }
        /// <summary>
        /// Builds the pages handed to Generate, cloning every field so the input lists stay
        /// unchanged, and appending a slot number to each field name that contains "#".
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage
            ,bool sameRecipientPerPage)
        {
            var newData = new List<List<FieldData>>();

            // Each record gets one page holding numberOfFormsPerPage numbered copies of its
            // fields; at 0 the copy loop never runs, so every page is empty.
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
                // Records fill pages in order, numbered by slot. At 0 the check below is true for
                // every record, so each record gets its own page with suffix 1.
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
                // At 0 every record was already flushed above, so nothing is left here.
                if (newPage.Count > 0)
                {
                    newData.Add(newPage);
                }
            }

            return newData;
        }
    }
}
