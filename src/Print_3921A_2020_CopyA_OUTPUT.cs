/*
 * Fills an embedded PDF template with 3921 form data and either returns the result as an in-memory
 * stream or sends it to a printer. PrintToPDF and Print run the same steps: keep the I_3921 items,
 * turn each into a FieldData list, group those lists into pages with FillFormsData, and apply each
 * page to a Generate built from the template. A CopyA request repeats each form three times on its
 * own page, while any other kind packs three different forms onto each page.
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
    [Print("3921A_2020-CopyA-OUTPUT.pdf")]
    public class Print_3921A_2020_CopyA_OUTPUT : IPrint
    {
        /// <summary>
        /// Name of the manifest resource holding the PDF template; GetManifestResourceStream
        /// returns null if no embedded resource has exactly this name.
        /// </summary>
        public const string RESOURCE_NAME = "aa5c1d86-a6db-4488-bf21-a97234092404";
        /// <summary>
        /// Slots per template page: the repeat count in CopyA mode, and the number of forms packed
        /// per page otherwise.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Keeps only objects whose runtime type implements I_3921, preserving input order and
        /// dropping the rest without error.
        /// </summary>
        public List<I_3921> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_3921);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_3921)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var objs = ExtractOperableItems(forms);

            // A list with no I_3921 items, including an empty one, stops here before the template
            // is loaded.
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

            // The document goes through a temporary file so its bytes can be returned in memory;
            // the file is deleted once it has been read.
            string fn = Path.GetTempFileName();

            generate.Save(fn);
            var ms = new MemoryStream(File.ReadAllBytes(fn));
            ms.Position = 0;
            File.Delete(fn);

            return ms;
        }

        /// <summary>
        /// Same steps as PrintToPDF up to page filling, then the pages are saved as files and
        /// passed to Render with the pre-printed offsets.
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
        /// Returns one FieldData list per output page; with 3 per page, CopyA on 2 forms gives 2
        /// pages of 3 copies, and continuous mode on 7 forms gives pages holding forms 1-3, 4-6 and
        /// 7.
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
                                // A field named "Box#" becomes "Box#1", "Box#2" and "Box#3" across
                                // the three copies; names without "#" repeat unchanged.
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
                            cloned.Name += formInPageCounter;
                        }

                        newPage.Add(cloned);
                    }
                    if (formInPageCounter >= numberOfFormsPerPage)
                    {
                        ret.Add(newPage);
                        // Set to 0 rather than 1 because the increment just below runs next, so
                        // the following form gets slot 1.
                        formInPageCounter = 0;
                        newPage = new List<FieldData>();
                    }
                    formInPageCounter++;
                }
                // Flushes a partly filled last page, such as the seventh of seven forms; an empty
                // trailing list is never added.
                if (newPage.Count > 0)
                {
                    ret.Add(newPage);
                }
            }


            return ret;
        }
    }
}
