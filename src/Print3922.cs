/*
 * Turns 2020 form 3922 records into filled PDF pages, returned either as an in-memory PDF or as
 * spool files handed to a renderer, through four near-identical IPrint classes that differ only in
 * output name attribute, embedded template resource and forms-per-page count. In each class both
 * entry points run one pipeline: filter the input down to I_3922 items, convert each to a
 * FieldData list, group those lists into pages with FillFormsData, and apply each page to a
 * Generate instance built from the template. PrintToPDF then saves through a temporary file and
 * returns the bytes, while Print writes spool files and passes them to Render. No state is kept
 * between calls; every call loads its own template stream and generator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using LanviLor.Forms2020;
using FireFormData.Forms2020;
using FireFormCode;


namespace LanviLor.Forms2020
{
    #region 3922A_2020

    /// <summary>
    ///  Print class for the 3922 2020 Copy A form
    /// </summary>
    [FormType("3922"), FormYear(FormYear.Form2020), Print("3922A_2020-CopyA-OUTPUT.pdf")]
    public class Print_3922A_2020_CopyA_OUTPUT : IPrint
    {
        /// <summary>
        /// Name of the embedded manifest resource holding the PDF template;
        /// GetManifestResourceStream returns null when the executing assembly has no resource of
        /// exactly this name, so renaming either side breaks template loading.
        /// </summary>
        public const string RESOURCE_NAME = "b0620e23-8ea7-415f-9de2-6356d9e90439";
        /// <summary>
        /// Number of form slots on one template page; FillFormsData uses it as the repeat count for
        /// one recipient, as the packing size for distinct forms, and as the highest "#" suffix
        /// number.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Keeps only items whose runtime type implements I_3922, in input order, and drops every
        /// other object. A null entry makes q.GetType() throw, so the list must hold no nulls.
        /// </summary>
        public List<I_3922> ExtractOperableItems(List<Object> objects)
        {
            Type type = typeof(I_3922);

            return objects
                .Where(q => type.IsAssignableFrom(q.GetType()))
                .Select(q => q as I_3922).ToList();
        }

        /// <summary>
        /// Builds the whole PDF and returns it as a stream positioned at its start; the caller owns
        /// the returned stream.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_3922> filteredForms = this.ExtractOperableItems(forms);

            // Reached when the input was empty or held no I_3922 items, so no template is loaded
            // and nothing is written.
            if (filteredForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> parsedData = new List<List<FieldData>>();

            foreach (var item in filteredForms)
            {
                // Every I_3922 item must actually be a _3922: for any other implementation the as
                // cast yields null and the ToFieldData call throws a NullReferenceException.
                var form = item as _3922;
                parsedData.Add(form.ToFieldData());
            }

            // The grouping mode comes from FormKind, while the generator flag below comes from
            // PrintType; these are separate settings and neither is derived from the other.
            var fillData = this.FillFormsData(parsedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.EmployerCopy);

            var assembly = Assembly.GetExecutingAssembly();
            // A missing resource gives a null stream here, and it is passed to Generate without a
            // check.
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            // The two flags are the draft setting and whether PrintType is EmployerCopy; what they
            // change in the output is decided inside Generate.
            var pdfGenerator = new FireFormCode.Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.EmployerCopy);

            foreach (var page in fillData)
            {
                // Pages are applied in the order FillFormsData produced them, which follows the
                // input order of the forms.
                pdfGenerator.ApplyDataToPage(page);
            }

            /* Save the final pdf to a temp file to return */
            var tempOutputFile = Path.GetTempFileName();
            // The generator is saved to a file path, so a temp file bridges to the returned
            // stream; GetTempFileName has already created an empty file at that path.
            pdfGenerator.Save(tempOutputFile);
            // Reading all bytes first lets the temp file be deleted before returning, so the
            // stream no longer depends on the file.
            MemoryStream finalFile = new MemoryStream(File.ReadAllBytes(tempOutputFile));
            finalFile.Position = 0;
            File.Delete(tempOutputFile);
            return finalFile;
        }

        /// <summary>
        /// Same preparation as PrintToPDF, but the result goes to Render instead of back to the
        /// caller, and nothing is returned.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_3922> filteredForms = this.ExtractOperableItems(forms);

            if (filteredForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> parsedData = new List<List<FieldData>>();

            foreach (var item in filteredForms)
            {
                var form = item as _3922;
                parsedData.Add(form.ToFieldData());
            }

            var fillData = this.FillFormsData(parsedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.EmployerCopy);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var pdfGenerator = new FireFormCode.Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.EmployerCopy);

            foreach (var page in fillData)
            {
                pdfGenerator.ApplyDataToPage(page);
            }

            // The returned paths are the whole input that Render receives.
            List<string> spoolFiles = pdfGenerator.SaveToFiles();

            // Both pre-printed offsets are passed through unchanged; this class does not read
            // them.
            Render renderer = new Render(spoolFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            renderer.PrintPdf();
        }

        /// <summary>
        /// Returns one FieldData list per output page. Fields are cloned before renaming, so the
        /// lists in data are never modified by the renaming.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> fillData = new List<List<FieldData>>();

            // Single-recipient mode: each form gets a page of its own, filled numberOfFormsPerPage
            // times. With 3 slots and 2 forms the result is 2 pages of 3 copies each.
            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    List<FieldData> filledPage = new List<FieldData>();
                    // Slot numbers run from 1 to numberOfFormsPerPage; a field named "Box#"
                    // becomes "Box#1", "Box#2" and "Box#3" on the same page.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
                            FieldData newField = field.Clone();
                            // Only names containing "#" are slot-specific; any other field keeps
                            // its name, so with 3 slots it appears three times on the page under
                            // one identical name.
                            if (newField.Name.Contains("#"))
                                newField.Name = newField.Name + i;

                            filledPage.Add(newField);
                        }
                    }
                    fillData.Add(filledPage);
                }
            }
            else
            {
                // i is the slot number the current form takes on the page being packed, starting
                // at 1.
                int i = 1;
                List<FieldData> filledPage = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData newField = field.Clone();
                        if (newField.Name.Contains("#"))
                            newField.Name = newField.Name + i;

                        filledPage.Add(newField);
                    }
                    // Trace with 3 slots and 7 forms: forms 1 to 3 take slots 1 to 3 and close
                    // page one, forms 4 to 6 close page two, and form 7 takes slot 1 of a third
                    // page that stays open.
                    if (i >= numberOfFormsPerPage)
                    {
                        fillData.Add(filledPage);
                        // Set to 0 because the i++ below runs straight after, so the next form
                        // starts again at slot 1.
                        i = 0;
                        filledPage = new List<FieldData>();
                    }
                    i++;
                }

                // Adds the last, partly filled page, such as form 7 in the trace above; when the
                // form count is an exact multiple of the slot count this list is empty and no
                // blank page is added.
                if (filledPage.Count > 0)
                {
                    fillData.Add(filledPage);
                }
            }

            return fillData;
        }
    }
    #endregion

    #region 3922B_2020_CopyB

    /// <summary>
    /// Copy B output with the same three-slot layout and pipeline as Copy A; only the output name
    /// and template resource differ.
    /// </summary>
    [FormType("3922"), FormYear(FormYear.Form2020), Print("3922B_2020-CopyB-OUTPUT.pdf")]
    public class Print_3922B_2020_CopyB_OUTPUT : IPrint
    {
        /// <summary>
        /// Names the Copy B template; it differs from the Copy A resource, so the two classes load
        /// different templates.
        /// </summary>
        public const string RESOURCE_NAME = "716aa5e9-fbee-4d19-b9e3-cfae380334ed";
        public const int FORMS_PER_PAGE = 3;

        public List<I_3922> ExtractOperableItems(List<Object> objects)
        {
            Type type = typeof(I_3922);

            return objects
                .Where(q => type.IsAssignableFrom(q.GetType()))
                .Select(q => q as I_3922).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_3922> filteredForms = this.ExtractOperableItems(forms);

            if (filteredForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> parsedData = new List<List<FieldData>>();

            foreach (var item in filteredForms)
            {
                var form = item as _3922;
                parsedData.Add(form.ToFieldData());
            }

            // With the EmployerCopy form kind each recipient gets a full page of three identical
            // copies; otherwise up to three different recipients share a page.
            var fillData = this.FillFormsData(parsedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.EmployerCopy);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var pdfGenerator = new FireFormCode.Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.EmployerCopy);

            foreach (var page in fillData)
            {
                pdfGenerator.ApplyDataToPage(page);
            }

            /* Save the final pdf to a temp file to return */
            var tempOutputFile = Path.GetTempFileName();
            pdfGenerator.Save(tempOutputFile);
            // File.ReadAllBytes loads the whole PDF into memory, so memory use grows with the
            // number of pages.
            MemoryStream finalFile = new MemoryStream(File.ReadAllBytes(tempOutputFile));
            finalFile.Position = 0;
            File.Delete(tempOutputFile);
            return finalFile;
        }

        /// <summary>
        /// Prints through the Copy B template; the steps match Copy A's Print.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_3922> filteredForms = this.ExtractOperableItems(forms);

            if (filteredForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> parsedData = new List<List<FieldData>>();

            foreach (var item in filteredForms)
            {
                var form = item as _3922;
                parsedData.Add(form.ToFieldData());
            }

            var fillData = this.FillFormsData(parsedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.EmployerCopy);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var pdfGenerator = new FireFormCode.Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.EmployerCopy);

            foreach (var page in fillData)
            {
                pdfGenerator.ApplyDataToPage(page);
            }

            List<string> spoolFiles = pdfGenerator.SaveToFiles();

            Render renderer = new Render(spoolFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            renderer.PrintPdf();
        }

        /// <summary>
        /// Each class keeps its own copy of this grouping, so a change to slot numbering must be
        /// repeated in every class.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> fillData = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    List<FieldData> filledPage = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
                            FieldData newField = field.Clone();
                            if (newField.Name.Contains("#"))
                                newField.Name = newField.Name + i;

                            filledPage.Add(newField);
                        }
                    }
                    fillData.Add(filledPage);
                }
            }
            else
            {
                int i = 1;
                List<FieldData> filledPage = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData newField = field.Clone();
                        if (newField.Name.Contains("#"))
                            newField.Name = newField.Name + i;

                        filledPage.Add(newField);
                    }
                    if (i >= numberOfFormsPerPage)
                    {
                        fillData.Add(filledPage);
                        i = 0;
                        filledPage = new List<FieldData>();
                    }
                    i++;
                }

                if (filledPage.Count > 0)
                {
                    fillData.Add(filledPage);
                }
            }

            return fillData;
        }
    }
    #endregion

    #region 3922B_2020_CopyB_Backer

    /// <summary>
    /// Backer output; same pipeline, but its slot count of zero changes how FillFormsData groups
    /// the forms.
    /// </summary>
    [FormType("3922"), FormYear(FormYear.Form2020), Print("3922B_2020-CopyB-Backer.pdf")]
    public class Print_3922B_2020_CopyB_Backer : IPrint
    {
        public const string RESOURCE_NAME = "aa4803a7-7870-47cd-848c-c7da269d040d";
        /// <summary>
        /// Zero slots: in single-recipient mode the repeat loop never runs, so each form yields a
        /// page with no fields; in packing mode every form gets a page of its own.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;

        public List<I_3922> ExtractOperableItems(List<Object> objects)
        {
            Type type = typeof(I_3922);

            return objects
                .Where(q => type.IsAssignableFrom(q.GetType()))
                .Select(q => q as I_3922).ToList();
        }

        /// <summary>
        /// With the EmployerCopy form kind, every page list passed to ApplyDataToPage here is
        /// empty; otherwise each list holds one form's fields.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_3922> filteredForms = this.ExtractOperableItems(forms);

            if (filteredForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> parsedData = new List<List<FieldData>>();

            foreach (var item in filteredForms)
            {
                var form = item as _3922;
                parsedData.Add(form.ToFieldData());
            }

            var fillData = this.FillFormsData(parsedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.EmployerCopy);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var pdfGenerator = new FireFormCode.Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.EmployerCopy);

            foreach (var page in fillData)
            {
                pdfGenerator.ApplyDataToPage(page);
            }

            /* Save the final pdf to a temp file to return */
            var tempOutputFile = Path.GetTempFileName();
            pdfGenerator.Save(tempOutputFile);
            MemoryStream finalFile = new MemoryStream(File.ReadAllBytes(tempOutputFile));
            finalFile.Position = 0;
            File.Delete(tempOutputFile);
            return finalFile;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_3922> filteredForms = this.ExtractOperableItems(forms);

            if (filteredForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> parsedData = new List<List<FieldData>>();

            foreach (var item in filteredForms)
            {
                var form = item as _3922;
                parsedData.Add(form.ToFieldData());
            }

            var fillData = this.FillFormsData(parsedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.EmployerCopy);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var pdfGenerator = new FireFormCode.Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.EmployerCopy);

            foreach (var page in fillData)
            {
                pdfGenerator.ApplyDataToPage(page);
            }

            List<string> spoolFiles = pdfGenerator.SaveToFiles();

            Render renderer = new Render(spoolFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            renderer.PrintPdf();
        }

        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> fillData = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    List<FieldData> filledPage = new List<FieldData>();
                    // With numberOfFormsPerPage at 0 the test 1 <= 0 fails at once, so filledPage
                    // stays empty and one empty list per form is added.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
                            FieldData newField = field.Clone();
                            if (newField.Name.Contains("#"))
                                newField.Name = newField.Name + i;

                            filledPage.Add(newField);
                        }
                    }
                    fillData.Add(filledPage);
                }
            }
            else
            {
                int i = 1;
                List<FieldData> filledPage = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData newField = field.Clone();
                        if (newField.Name.Contains("#"))
                            newField.Name = newField.Name + i;

                        filledPage.Add(newField);
                    }
                    // With 0 slots, i >= 0 holds after every form, so each form closes its own
                    // page; i goes 1, reset to 0, then back to 1, so every "#" field gets the
                    // suffix 1.
                    if (i >= numberOfFormsPerPage)
                    {
                        fillData.Add(filledPage);
                        i = 0;
                        filledPage = new List<FieldData>();
                    }
                    i++;
                }

                // Never true with 0 slots, since every page is closed inside the loop.
                if (filledPage.Count > 0)
                {
                    fillData.Add(filledPage);
                }
            }

            return fillData;
        }
    }
    #endregion

    #region 3922B_2020_CopyB_Backer_FrVwing

    /// <summary>
    /// Backer variant with one slot per page and its own template and output name.
    /// </summary>
    [FormType("3922"), FormYear(FormYear.Form2020), Print("3922B_2020-CopyB-Backer-FrVwing.pdf")]
    public class Print_3922B_2020_CopyB_Backer_FrVwing : IPrint
    {
        /// <summary>
        /// Names this variant's embedded template, distinct from the other three resources.
        /// </summary>
        public const string RESOURCE_NAME = "bfbb3d9d-88d8-4ccb-89c6-8306a1c3f2cd";
        /// <summary>
        /// One slot: both grouping modes give one page per form with every "#" field suffixed 1, so
        /// FormKind does not change the result.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        public List<I_3922> ExtractOperableItems(List<Object> objects)
        {
            Type type = typeof(I_3922);

            return objects
                .Where(q => type.IsAssignableFrom(q.GetType()))
                .Select(q => q as I_3922).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_3922> filteredForms = this.ExtractOperableItems(forms);

            if (filteredForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> parsedData = new List<List<FieldData>>();

            foreach (var item in filteredForms)
            {
                var form = item as _3922;
                parsedData.Add(form.ToFieldData());
            }

            // For example, 4 forms yield 4 pages, each holding one form's fields.
            var fillData = this.FillFormsData(parsedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.EmployerCopy);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var pdfGenerator = new FireFormCode.Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.EmployerCopy);

            foreach (var page in fillData)
            {
                pdfGenerator.ApplyDataToPage(page);
            }

            /* Save the final pdf to a temp file to return */
            var tempOutputFile = Path.GetTempFileName();
            pdfGenerator.Save(tempOutputFile);
            MemoryStream finalFile = new MemoryStream(File.ReadAllBytes(tempOutputFile));
            finalFile.Position = 0;
            File.Delete(tempOutputFile);
            return finalFile;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_3922> filteredForms = this.ExtractOperableItems(forms);

            if (filteredForms.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> parsedData = new List<List<FieldData>>();

            foreach (var item in filteredForms)
            {
                var form = item as _3922;
                parsedData.Add(form.ToFieldData());
            }

            var fillData = this.FillFormsData(parsedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.EmployerCopy);

            var assembly = Assembly.GetExecutingAssembly();
            var resource = assembly.GetManifestResourceStream(RESOURCE_NAME);
            var pdfGenerator = new FireFormCode.Generate(resource, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.EmployerCopy);

            foreach (var page in fillData)
            {
                pdfGenerator.ApplyDataToPage(page);
            }

            List<string> spoolFiles = pdfGenerator.SaveToFiles();

            Render renderer = new Render(spoolFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            // Render receives all spool files at once, after every page has been applied and
            // saved.
            renderer.PrintPdf();
        }

        /// <summary>
        /// Same grouping as the other classes, called here only with 1 slot.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> fillData = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    List<FieldData> filledPage = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
                            FieldData newField = field.Clone();
                            if (newField.Name.Contains("#"))
                                newField.Name = newField.Name + i;

                            filledPage.Add(newField);
                        }
                    }
                    fillData.Add(filledPage);
                }
            }
            else
            {
                int i = 1;
                List<FieldData> filledPage = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        FieldData newField = field.Clone();
                        if (newField.Name.Contains("#"))
                            newField.Name = newField.Name + i;

                        filledPage.Add(newField);
                    }
                    // With 1 slot this holds after every form, so each page is closed at once and
                    // i never passes 1.
                    if (i >= numberOfFormsPerPage)
                    {
                        fillData.Add(filledPage);
                        i = 0;
                        filledPage = new List<FieldData>();
                    }
                    i++;
                }

                // Never true with 1 slot, since each page is closed inside the loop.
                if (filledPage.Count > 0)
                {
                    fillData.Add(filledPage);
                }
            }

            // Here the page count equals the number of forms.
            return fillData;
        }
    }
    #endregion
}
