/*
 * Fills a PDF template loaded from a manifest resource with data from 1099-CAP objects, one form
 * slot per page. PrintToPDF and Print share one path: ExtractOperableItems keeps the matching
 * objects, each becomes a field list, FillFormsData turns them into page lists with slot-numbered
 * field names, and Generate takes one page list at a time. PrintToPDF saves through a temporary
 * file into a memory stream, while Print gives the generator's files to Render with the
 * pre-printed offsets. With one slot, the Corrected and uncorrected layouts match: one page per
 * form, with "#" names ending in 1.
 */
using System.Reflection;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using FireFormCode;
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;

namespace LanviLor.Forms2020
{

    [FormType("1099-CAP"), FormYear(2020), Print("5198_LCAPB-1099CAP-2020-Backer-FrVwing.pdf")]
    public class Print_5198_LCAPB_1099CAP_2020_Backer_FrVwing : IPrint
    {
        /// <summary>
        /// Manifest resource name of the template; an unknown name makes GetManifestResourceStream
        /// return null, which then goes to Generate.
        /// </summary>
        public const string RESOURCE_NAME = "72e2a7fd-51b8-47e8-8758-c15a56d05ba3";
        /// <summary>
        /// With 1 slot, each form gets its own page in both layouts of FillFormsData, and its "#"
        /// names end in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Keeps objects that implement or derive from I_1099_CAP, by runtime type and in input
        /// order; a null element throws because GetType is called on it.
        /// </summary>
        public List<I_1099_CAP> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_CAP);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_1099_CAP)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var callerForms = ExtractOperableItems(forms);
            // Throws before any page work if nothing matched, so FillFormsData always gets at
            // least one form here.
            if (callerForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var formsData = new List<List<FieldData>>();

            foreach (var iform in callerForms)
            {
                // An I_1099_CAP that is not a _1099_CAP becomes null here, and the ToFieldData
                // call then throws NullReferenceException.
                var form = iform as _1099_CAP;

                formsData.Add(form.ToFieldData());
            }
            // Corrected selects copy mode, but with one slot it gives the same pages as packing
            // mode.
            var pages = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Corrected) ;
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // The draft flag and the all-pages choice go straight to the generator; each list in
            // pages fills one template page.
            var gen = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AllPages);
            foreach (var item in pages)
            {
                gen.ApplyDataToPage(item);
            }
            // The generator saves to a path, so a temporary file that GetTempFileName creates
            // empty is used as the go-between.
            var path = System.IO.Path.GetTempFileName();
            gen.Save(path);

            // Bytes are loaded into memory before the delete, so the returned stream stays
            // readable afterwards; disposing it is left to the caller.
            var ms = new MemoryStream(File.ReadAllBytes(path));
            ms.Position = 0;
            File.Delete(path);
            return ms;
        }
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var callerForms = ExtractOperableItems(forms);
            if (callerForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var formsData = new List<List<FieldData>>();

            foreach (var iform in callerForms)
            {
                var form = iform as _1099_CAP;

                formsData.Add(form.ToFieldData());
            }
            var pages = FillFormsData(formsData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Corrected);
            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var gen = new Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AllPages);
            foreach (var item in pages)
            {
                gen.ApplyDataToPage(item);
            }
            // Here the generator's own saved files are printed: their paths go to Render with the
            // pre-printed position and size offsets.
            var paths = gen.SaveToFiles();
            var rend = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            rend.PrintPdf();


        }


        /// <summary>
        /// Returns one field list per page. sameRecipientPerPage puts numberOfFormsPerPage copies
        /// of each form on its own page, with 1..N appended to names containing "#"; otherwise
        /// forms are packed in order, counter holds the slot, and a page closes when counter
        /// reaches numberOfFormsPerPage.
        /// </summary>
        List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> numbered = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    var numberedForm = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; ++i)
                    {
                        foreach (var field in form)
                        {
                            var cloned = field.Clone();
                            // Only names containing "#" get the slot number; the rest stay as they
                            // are.
                            if (cloned.Name.Contains("#"))
                                cloned.Name = cloned.Name + i;
                            numberedForm.Add(cloned);
                        }
                    }
                    numbered.Add(numberedForm);
                }
            }
            else
            {
                int counter = 1;
                var numberedForm = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        var cloned = field.Clone();
                        if (cloned.Name.Contains("#"))
                            cloned.Name = cloned.Name + counter;
                        numberedForm.Add(cloned);
                    }

                    // With 1 slot, counter is 1 at every check: the page closes after each form,
                    // and counter is reset to 0 and then incremented back to 1.
                    if (counter >= numberOfFormsPerPage)
                    {
                        numbered.Add(numberedForm);
                        counter = 0;
                        numberedForm = new List<FieldData>();
                    }
                    counter++;
                }
                // Adds any unfinished last page; with 1 slot nothing is left over, because each
                // form has already closed its page.
                if (numberedForm.Count > 0)
                {
                    numbered.Add(numberedForm);
                }
            }

            return numbered;
        }
    }
}
