/*
 * Fills an embedded PDF template with 3921 form data and either hands back the filled document as
 * a memory stream or sends it to a printer. Both entry points keep the I_3921 items, convert each
 * to a FieldData list, arrange the lists into pages with FillFormsData, and apply each page to a
 * Generate made from the template. A CopyA request repeats each form three times on a page of its
 * own, while any other kind packs three different forms per page. Fields whose names contain "#"
 * get a slot number appended so the forms on one page stay distinct.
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
    [Print("3921B_2020-CopyB-OUTPUT.pdf")]
    public class Print_3921B_2020_CopyB_OUTPUT : IPrint
    {
        /// <summary>
        /// Manifest resource name of the PDF template loaded from this assembly on every call.
        /// </summary>
        public const string RESOURCE_NAME = "47010e8b-5494-471d-8495-12763934a283";
        /// <summary>
        /// Three slots per page: the copy count in CopyA mode and the page capacity in continuous
        /// mode.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Runtime-type filter against I_3921; order is kept and non-matching objects are dropped
        /// without error.
        /// </summary>
        public List<I_3921> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_3921);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_3921)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var objs = ExtractOperableItems(forms);

            // No I_3921 items, or an empty list, means no template is opened and an exception is
            // thrown.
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

            // A temporary file carries the saved document into memory and is deleted once its
            // bytes are read.
            string fn = Path.GetTempFileName();

            generate.Save(fn);
            var ms = new MemoryStream(File.ReadAllBytes(fn));
            ms.Position = 0;
            File.Delete(fn);

            return ms;
        }

        /// <summary>
        /// Shares PrintToPDF's filling steps, then writes the pages to files for Render with the
        /// pre-printed offsets.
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
        /// Returns one FieldData list per page; CopyA on 2 forms gives 2 pages of 3 copies each,
        /// and continuous mode on 5 forms gives pages holding forms 1-3 and 4-5.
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

                    // Each pass appends a full copy of the form, so a form of 10 fields fills a
                    // 30-field page.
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
                            // The slot number runs 1, 2, 3 on each page, so "Box#" becomes
                            // "Box#1", "Box#2" or "Box#3" depending on its position.
                            cloned.Name += formInPageCounter;
                        }

                        newPage.Add(cloned);
                    }
                    if (formInPageCounter >= numberOfFormsPerPage)
                    {
                        ret.Add(newPage);
                        // Set to 0 rather than 1 because the increment below runs next, giving the
                        // next page's first form slot 1.
                        formInPageCounter = 0;
                        newPage = new List<FieldData>();
                    }
                    formInPageCounter++;
                }
                // Adds the leftover partial page, such as forms 4-5 of 5; an empty trailing list
                // is never added.
                if (newPage.Count > 0)
                {
                    ret.Add(newPage);
                }
            }


            return ret;
        }
    }
}
