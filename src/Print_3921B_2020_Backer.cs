/*
 * Fills an embedded PDF template with 3921 form data, either returning the result as a memory
 * stream or printing it. Both public entry points keep the I_3921 items, convert each to a
 * FieldData list, group them into pages with FillFormsData and apply every page, in order, to a
 * Generate made from the template. Because FORMS_PER_PAGE is 0, a CopyA request yields one empty
 * field list per form, while any other kind puts each form on its own page with "#" fields
 * suffixed 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FireFormCode;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;

namespace LanviLor.Forms2020
{
    [FormType("3921")]
    [FormYear(2020)]
    [Print("3921B_2020-Backer.pdf")]
    public class Print_3921B_2020_Backer : IPrint
    {
        /// <summary>
        /// Manifest resource name of the embedded PDF template this class fills.
        /// </summary>
        public const string RESOURCE_NAME = "28279ab0-0a77-4e04-b11c-2e182f9b998a";
        /// <summary>
        /// Zero slots per page: the CopyA repeat loop never runs, and in continuous mode the check
        /// 1 &gt;= 0 flushes the page after every form.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        /// <summary>
        /// Filters by runtime type against I_3921, keeping input order; objects of other types are
        /// dropped without error.
        /// </summary>
        public List<I_3921> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_3921);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_3921)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var objs = ExtractOperableItems(forms);

            // Any input without an I_3921 item, empty included, ends here before a template is
            // opened.
            if (objs.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var data = new List<List<FieldData>>();
            foreach (var item in objs)
            {
                var form = item as _3921;
                data.Add(form.ToFieldData());
            }

            // Only FormKind CopyA selects the repeating branch of FillFormsData.
            List<List<FieldData>> filledPages = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.CopyA);

            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Stream pdfTemplate = _assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(pdfTemplate, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Pdf);

            foreach (var page in filledPages)
            {
                generate.ApplyDataToPage(page);
            }

            // Saved to a temporary file, read fully into memory, then deleted, so only the
            // returned stream holds the document.
            string fn = Path.GetTempFileName();

            generate.Save(fn);
            var ms = new MemoryStream(File.ReadAllBytes(fn));
            ms.Position = 0;
            File.Delete(fn);

            return ms;
        }

        /// <summary>
        /// Runs the same filling steps as PrintToPDF, then writes the pages to files and hands them
        /// to Render with the pre-printed offsets.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var objs = ExtractOperableItems(forms);

            if (objs.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var data = new List<List<FieldData>>();
            foreach (var item in objs)
            {
                var form = item as _3921;
                data.Add(form.ToFieldData());
            }

            List<List<FieldData>> filledPages = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.CopyA);

            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Stream pdfTemplate = _assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(pdfTemplate, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Pdf);

            foreach (var page in filledPages)
            {
                generate.ApplyDataToPage(page);
            }
            List<string> fileList = generate.SaveToFiles();

            Render render = new Render(fileList, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// With numberOfFormsPerPage 0, three CopyA forms give three empty pages, and three forms
        /// in continuous mode give three single-form pages.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var ret = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                // we are filling the same recipient repeatively.

                foreach (var form in data) // we might have multiple formss
                {
                    var newPage = new List<FieldData>();

                    for (int k = 1; k <= numberOfFormsPerPage; k++)
                    {
                        // there can be multiple forms in one page
                        foreach (var field in form)
                        {
                            var cloned = field.Clone();

                            if (cloned.Name.Contains("#")) // this is a one receipient reference. Add the K
                            {
                                cloned.Name += k;
                            }

                            newPage.Add(cloned);
                        }

                    }
                    // Added even when empty, so the page count still matches the form count.
                    ret.Add(newPage);
                }
            }
            else
            {
                // we are filling a data set into the pages many forms continously. 

                int formInPageCounter = 1;
                var newPage = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        var cloned = field.Clone();

                        if (cloned.Name.Contains("#")) // this is a one receipient reference. Add the K
                        {
                            // The counter is 1 every time it is read here, so a field named "Box#"
                            // becomes "Box#1" on every page.
                            cloned.Name += formInPageCounter;
                        }

                        newPage.Add(cloned);
                    }
                    if (formInPageCounter >= numberOfFormsPerPage)
                    {
                        ret.Add(newPage);
                        // Reset to 0 because the increment below follows at once, returning the
                        // counter to 1 for the next form.
                        formInPageCounter = 0;
                        newPage = new List<FieldData>();
                    }
                    formInPageCounter++;
                }
                // With 0 per page every form is flushed inside the loop, so this check finds an
                // empty list and adds nothing.
                if (newPage.Count > 0)
                {
                    ret.Add(newPage);
                }
            }


            return ret;
        }
    }
}
