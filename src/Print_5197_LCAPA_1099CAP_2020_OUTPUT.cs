/*
 * Fills a PDF template loaded from a manifest resource with data from 1099-CAP objects, three form
 * slots to a page. PrintToPDF and Print share one path: ExtractOperableItems keeps the matching
 * objects, each becomes a field list, FillFormsData groups the lists into pages and numbers field
 * names by slot, and Generate takes one page list at a time. PrintToPDF saves through a temporary
 * file into a memory stream, while Print saves to files and hands their paths to Render with the
 * pre-printed offsets. The Corrected form kind switches FillFormsData from packing different forms
 * onto a page to repeating one form in every slot.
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

    [FormType("1099-CAP"), FormYear(2020), Print("5197_LCAPA-1099CAP-2020-OUTPUT.pdf")]
    public class Print_5197_LCAPA_1099CAP_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Manifest resource name of the template; GetManifestResourceStream returns null when no
        /// resource has this name, and that null is then passed to Generate.
        /// </summary>
        public const string RESOURCE_NAME = "a4b19d9f-6383-4a15-8797-83d4fc2998f3";
        /// <summary>
        /// Slots per page for FillFormsData: five uncorrected forms make two pages (slots 1-3, then
        /// 1-2), and each corrected form gets one page holding three copies of itself.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Keeps objects whose runtime type implements or derives from I_1099_CAP, in input order,
        /// and drops the rest without error; a null element throws here because GetType is called
        /// on it.
        /// </summary>
        public List<I_1099_CAP> ExtractOperableItems(List<object> objects)
        {
            var type = typeof(I_1099_CAP);
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_1099_CAP)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var callerForms = ExtractOperableItems(forms);
            // Input with no matching objects stops here, so FillFormsData is never given an empty
            // list on this path.
            if (callerForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var formsData = new List<List<FieldData>>();

            foreach (var iform in callerForms)
            {
                // `as` gives null for an I_1099_CAP that is not a _1099_CAP, and ToFieldData then
                // throws NullReferenceException, so every kept item must be a _1099_CAP.
                var form = iform as _1099_CAP;

                formsData.Add(form.ToFieldData());
            }
            // Only the Corrected form kind selects the one-form-per-page layout; every other kind
            // packs forms into slots.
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
            // Generate saves to a path, so the PDF goes through a temporary file, which
            // GetTempFileName creates empty first.
            var path = System.IO.Path.GetTempFileName();
            gen.Save(path);

            // All bytes are read into memory before the file is deleted, so the returned stream no
            // longer depends on the file; the caller owns it.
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
            // Here the generator writes its own files, and their paths go to Render together with
            // the pre-printed position and size offsets.
            var paths = gen.SaveToFiles();
            var rend = new Render(paths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            rend.PrintPdf();


        }

        /// <summary>
        /// Returns one field list per page. With sameRecipientPerPage, each form gets its own page
        /// with numberOfFormsPerPage copies, and names containing "#" get the copy number 1..N
        /// appended. Otherwise forms fill pages in order: counter is the current form's slot, and
        /// once it reaches numberOfFormsPerPage the page is closed and counter goes to 0, then 1.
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
                            // Only names containing "#" get a slot number; other names repeat
                            // unchanged in every copy, so one page can hold several fields with
                            // the same name.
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

                    // With 3 slots, forms A, B, C, D get suffixes 1, 2, 3, 1: the page closes
                    // after C, and D starts a new one.
                    if (counter >= numberOfFormsPerPage)
                    {
                        numbered.Add(numberedForm);
                        counter = 0;
                        numberedForm = new List<FieldData>();
                    }
                    counter++;
                }
                // Adds the last, partly filled page; with no forms at all the result is an empty
                // list.
                if (numberedForm.Count > 0)
                {
                    numbered.Add(numberedForm);
                }
            }

            return numbered;
        }
    }
}
