/*
 * Fills an embedded PDF template with 3921 form data and either returns the filled document as a
 * memory stream or prints it. PrintToPDF and Print share the same front half: filter the input to
 * I_3921 items, convert each to a FieldData list, group the lists into pages with FillFormsData,
 * and apply each page to a Generate created from the template. With FORMS_PER_PAGE set to 1, the
 * CopyA branch and the continuous branch produce the same result: each form alone on a page, with
 * "#" fields suffixed 1.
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
    [Print("3921B_2020-CopyB-Backer-FrVwng.pdf")]
    public class Print_3921B_2020_CopyB_Backer_FrVwng : IPrint
    {
        /// <summary>
        /// Manifest resource name under which the PDF template is embedded; a name with no match
        /// yields a null stream.
        /// </summary>
        public const string RESOURCE_NAME = "5af6a492-8df2-41a6-ab53-18dfeb8bfd76";
        /// <summary>
        /// One slot per page, so each form fills a page by itself in either branch of
        /// FillFormsData.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps, in input order, only objects whose runtime type implements I_3921; anything else
        /// is skipped.
        /// </summary>
        public List<I_3921> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_3921);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_3921)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var objs = ExtractOperableItems(forms);

            // Stops with an exception when nothing printable remains, including for an empty input
            // list.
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

            // The repeating branch is chosen only when FormKind is CopyA.
            List<List<FieldData>> filledPages = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.CopyA);

            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            Stream pdfTemplate = _assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generate = new Generate(pdfTemplate, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Pdf);

            foreach (var page in filledPages)
            {
                generate.ApplyDataToPage(page);
            }

            // The temporary file exists only long enough to be read back into the returned memory
            // stream, then it is removed.
            string fn = Path.GetTempFileName();

            generate.Save(fn);
            var ms = new MemoryStream(File.ReadAllBytes(fn));
            ms.Position = 0;
            File.Delete(fn);

            return ms;
        }

        /// <summary>
        /// Follows PrintToPDF's steps, but saves the pages as files and passes them with the
        /// pre-printed position and size offsets to Render for printing.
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
        /// Returns one FieldData list per page; for 4 forms with 1 per page, both branches return 4
        /// pages of one form each.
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

                    // The loop runs once per form here (k = 1), so each page holds a single copy
                    // and "Box#" becomes "Box#1".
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
                            // The counter is always 1 when read, matching the CopyA branch's
                            // suffix.
                            cloned.Name += formInPageCounter;
                        }

                        newPage.Add(cloned);
                    }
                    // 1 >= 1 holds after every form, so each page is flushed right after its only
                    // form.
                    if (formInPageCounter >= numberOfFormsPerPage)
                    {
                        ret.Add(newPage);
                        // Reset to 0 because the increment below runs immediately, so the next
                        // form is again in slot 1.
                        formInPageCounter = 0;
                        newPage = new List<FieldData>();
                    }
                    formInPageCounter++;
                }
                // After the loop newPage is always a freshly emptied list here, so nothing further
                // is added.
                if (newPage.Count > 0)
                {
                    ret.Add(newPage);
                }
            }


            return ret;
        }
    }
}
