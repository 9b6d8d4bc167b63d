/*
 * Turns 1099-LTC form objects into filled PDF pages, either returned as an in-memory PDF stream or
 * sent to a printer, using one of four embedded PDF templates. Each of the four classes follows
 * the same path: ExtractOperableItems filters the incoming objects down to I_1099_LTC, and
 * ToFieldData flattens each form to a FieldData list. FillFormsData then groups those lists into
 * per-page lists with slot-numbered field names. A Generate instance built from the embedded
 * template receives one ApplyDataToPage call per page. The classes differ only in the template
 * they load and in how many form slots FillFormsData fills per page: 3, 1, 0 and 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using FireFormCode;
using System.Reflection;

namespace LanviLor.Forms2020
{
    /// <summary>
    /// The attributes tag the class with the template file name it prints, the year 2020 and the
    /// 1099-LTC form type. The class holds no instance state, so every call starts fresh.
    /// </summary>
    [PrintAttribute("5193_LLTCD-1099LTC-2019-OUTPUT.pdf")]
    [FormYearAttribute(2020)]
    [FormTypeAttribute("1099-LTC")]
    public class Print_5193_LLTCD_1099LTC_2019_OUTPUT : IPrint
    {
        /// <summary>
        /// Name of the manifest resource holding the PDF template. It must match the embedded
        /// resource name exactly, because GetManifestResourceStream returns null when no resource
        /// has this name.
        /// </summary>
        public const string RESOURCE_NAME = "cf32c740-03f3-4629-96dc-14c9c496a446";
        /// <summary>
        /// Slot count per page passed to FillFormsData. With 3, up to three forms share a page and
        /// their '#' fields get the suffixes 1, 2 and 3.
        /// </summary>
        public const int FORMS_PER_PAGE = 3;
        
        /// <summary>
        /// Filters by runtime type with IsAssignableFrom, so any object implementing I_1099_LTC
        /// passes and everything else is dropped without error. A null element throws
        /// NullReferenceException at GetType. Kept items stay in input order.
        /// </summary>
        public List<I_1099_LTC> ExtractOperableItems(List<object> objects)
        {
            Type printable = typeof(I_1099_LTC);

            return objects
                .Where(q => printable.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_LTC)q)
                .ToList();
        }

        /// <summary>
        /// Builds the whole PDF and returns it as a MemoryStream the caller owns. It throws a plain
        /// Exception when no input object implements I_1099_LTC, before any template is opened.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_LTC> operable = ExtractOperableItems(forms);

            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> generatedData = new List<List<FieldData>>();

            // Forms are flattened in the order of operable, and that order carries through to page
            // and slot order.
            foreach (I_1099_LTC form in operable)
            {

                // The as cast yields null for an I_1099_LTC implementation that is not a
                // _1099_LTC, and the ToFieldData call below then throws NullReferenceException.
                _1099_LTC newForm = form as _1099_LTC;

                
                
                generatedData.Add(newForm.ToFieldData());

            }

            // Download output takes the copy mode of FillFormsData, where each form fills every
            // slot of its own page. Any other FormKind packs different forms into the slots of a
            // page.
            List<List<FieldData>> filledData = FillFormsData(generatedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Download);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            // The draft flag and whether the print type is Printer are passed to Generate
            // unchanged. Pages are applied one by one in list order.
            Generate generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (List<FieldData> formFields in filledData)
            {
                generator.ApplyDataToPage(formFields);
            }

            // GetTempFileName creates an empty, uniquely named file, which Save then writes the
            // PDF into.
            string tempFilePath = Path.GetTempFileName();
            generator.Save(tempFilePath);

            // The bytes are copied into memory and the stream is rewound, so the caller reads from
            // the first byte. The temp file can then be deleted without affecting the returned
            // stream.
            MemoryStream memoryStream = new MemoryStream(File.ReadAllBytes(tempFilePath));
            memoryStream.Position = 0;

            File.Delete(tempFilePath);

            return memoryStream;
        }

        /// <summary>
        /// Same preparation as PrintToPDF, but instead of returning a stream it saves the pages
        /// through SaveToFiles. It then hands those files to Render together with the pre-printed
        /// position and size offsets from parameters.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_LTC> operable = ExtractOperableItems(forms);

            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> generatedData = new List<List<FieldData>>();

            foreach (I_1099_LTC form in operable)
            {

                _1099_LTC newForm = form as _1099_LTC;
                                
                generatedData.Add(newForm.ToFieldData());

            }

            List<List<FieldData>> filledData = FillFormsData(generatedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Download);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (List<FieldData> formFields in filledData)
            {
                generator.ApplyDataToPage(formFields);
            }


            // Render is built from these paths, so this save must come after the last
            // ApplyDataToPage call.
            List<string> filePaths = generator.SaveToFiles();

            Render renderer = new Render(filePaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            renderer.PrintPdf();
            
        }

        /// <summary>
        /// Groups per-form field lists into per-page field lists. A field whose name contains '#'
        /// gets its slot number appended, for example 'X#' becomes 'X#2' in slot 2, which addresses
        /// the matching template field in that slot. Other fields keep their names. The suffix is
        /// applied to the value Clone returns, never to the field in data.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>> { };

            // Copy mode gives each form its own page, with its fields repeated once per slot. With
            // 3 slots and two forms, the result is two pages, each holding three copies suffixed
            // 1, 2 and 3. With 0 slots the inner loop never runs and each page list is empty.
            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> form in data)
                {
                    List<FieldData> newFormData = new List<FieldData>();

                    // i runs from 1 to numberOfFormsPerPage and is the suffix for this copy of the
                    // form.
                    for (int i = 1; i <= numberOfFormsPerPage; ++i)
                    {
                        foreach (FieldData field in form)
                        {
                            FieldData newField = field.Clone();
                            if (newField.Name.Contains("#"))
                            {
                                newField.Name += i;
                            }

                            newFormData.Add(newField);
                        }
                    }
                    result.Add(newFormData);
                }
            }
            else
            {
                // In packing mode, i is the slot the next form goes into. After a form fills the
                // last slot, the page is emitted and i is reset to 0, so the ++i below makes it 1
                // again.
                int i = 1;
                List<FieldData> newFormData = new List<FieldData>();

                foreach (List<FieldData> form in data)
                {
                    foreach (FieldData field in form)
                    {
                        FieldData newField = field.Clone();
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name += i;
                        }

                        newFormData.Add(newField);
                    }

                    // Example with 3 slots and seven forms: forms 1-3 and forms 4-6 each close a
                    // page here. Form 7 is left in slot 1 and is emitted by the check after the
                    // loop, giving three pages in all.
                    if (i >= numberOfFormsPerPage)
                    {
                        result.Add(newFormData);
                        i = 0;
                        newFormData = new List<FieldData>();
                    }

                    ++i;
                    continue;
                }

                // Emits a partly filled last page. When the form count is an exact multiple of the
                // slot count, newFormData is empty here and no empty page is added. An empty data
                // list yields no pages at all.
                if (newFormData.Count > 0)
                {
                    result.Add(newFormData);
                }
            }

            return result;
        }
    }


    /// <summary>
    /// Same pipeline as the three-slot class above, with its own template and one form per page.
    /// </summary>
    [PrintAttribute("5193_LLTCD-1099LTC-2020-Backer-FrVwing.pdf")]
    [FormYearAttribute(2020)]
    [FormTypeAttribute("1099-LTC")]
    public class Print_5193_LLTCD_1099LTC_2020_Backer_FrVwing : IPrint
    {
        public const string RESOURCE_NAME = "c0d41195-04db-4686-bc55-c2c9c5061754";
        /// <summary>
        /// With 1 slot, packing mode closes a page after every form, and copy mode emits each form
        /// once with suffix 1. Both modes therefore give one page per form with identical field
        /// names.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        
        public List<I_1099_LTC> ExtractOperableItems(List<object> objects)
        {
            Type printable = typeof(I_1099_LTC);

            return objects
                .Where(q => printable.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_LTC)q)
                .ToList();
        }

        /// <summary>
        /// Returns the filled PDF as a rewound in-memory copy. The temp file written by Save is
        /// deleted before returning.
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_LTC> operable = ExtractOperableItems(forms);

            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> generatedData = new List<List<FieldData>>();

            foreach (I_1099_LTC form in operable)
            {

                _1099_LTC newForm = form as _1099_LTC;



                generatedData.Add(newForm.ToFieldData());

            }

            List<List<FieldData>> filledData = FillFormsData(generatedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Download);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (List<FieldData> formFields in filledData)
            {
                generator.ApplyDataToPage(formFields);
            }

            string tempFilePath = Path.GetTempFileName();
            generator.Save(tempFilePath);

            MemoryStream memoryStream = new MemoryStream(File.ReadAllBytes(tempFilePath));
            memoryStream.Position = 0;

            File.Delete(tempFilePath);

            return memoryStream;
        }

        /// <summary>
        /// Printer path for this template: the pages are saved through SaveToFiles and printed by
        /// Render using the pre-printed offsets.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_LTC> operable = ExtractOperableItems(forms);

            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> generatedData = new List<List<FieldData>>();

            foreach (I_1099_LTC form in operable)
            {

                _1099_LTC newForm = form as _1099_LTC;

                generatedData.Add(newForm.ToFieldData());

            }

            List<List<FieldData>> filledData = FillFormsData(generatedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Download);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (List<FieldData> formFields in filledData)
            {
                generator.ApplyDataToPage(formFields);
            }


            List<string> filePaths = generator.SaveToFiles();

            Render renderer = new Render(filePaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            renderer.PrintPdf();

        }

        /// <summary>
        /// Same grouping logic as above. Called here with 1, so every page list holds exactly one
        /// form's fields.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>> { };

            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> form in data)
                {
                    List<FieldData> newFormData = new List<FieldData>();

                    for (int i = 1; i <= numberOfFormsPerPage; ++i)
                    {
                        foreach (FieldData field in form)
                        {
                            FieldData newField = field.Clone();
                            if (newField.Name.Contains("#"))
                            {
                                newField.Name += i;
                            }

                            newFormData.Add(newField);
                        }
                    }
                    result.Add(newFormData);
                }
            }
            else
            {
                int i = 1;
                List<FieldData> newFormData = new List<FieldData>();

                foreach (List<FieldData> form in data)
                {
                    foreach (FieldData field in form)
                    {
                        FieldData newField = field.Clone();
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name += i;
                        }

                        newFormData.Add(newField);
                    }

                    if (i >= numberOfFormsPerPage)
                    {
                        result.Add(newFormData);
                        i = 0;
                        newFormData = new List<FieldData>();
                    }

                    ++i;
                    continue;
                }

                if (newFormData.Count > 0)
                {
                    result.Add(newFormData);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Same pipeline once more, but FORMS_PER_PAGE is 0, which changes what FillFormsData returns
    /// as traced at that constant.
    /// </summary>
    [PrintAttribute("5193_LLTCD-1099LTC-2020-Backer.pdf")]
    [FormYearAttribute(2020)]
    [FormTypeAttribute("1099-LTC")]
    public class Print_5193_LLTCD_1099LTC_2020_Backer : IPrint
    {
        public const string RESOURCE_NAME = "a473e832-6ded-4bee-aef3-ff990bead0f2";
        /// <summary>
        /// Traced through FillFormsData, a value of 0 works as follows. Copy mode (Download)
        /// produces one empty field list per form, so those pages receive no field data. Packing
        /// mode still puts each form on its own page with suffix 1, because i &gt;= 0 holds after
        /// every form.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;
        
        public List<I_1099_LTC> ExtractOperableItems(List<object> objects)
        {
            Type printable = typeof(I_1099_LTC);

            return objects
                .Where(q => printable.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_LTC)q)
                .ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_LTC> operable = ExtractOperableItems(forms);

            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> generatedData = new List<List<FieldData>>();

            foreach (I_1099_LTC form in operable)
            {

                _1099_LTC newForm = form as _1099_LTC;



                generatedData.Add(newForm.ToFieldData());

            }

            // For Download requests this returns one empty page list per form, following the 0
            // value above.
            List<List<FieldData>> filledData = FillFormsData(generatedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Download);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (List<FieldData> formFields in filledData)
            {
                generator.ApplyDataToPage(formFields);
            }

            string tempFilePath = Path.GetTempFileName();
            generator.Save(tempFilePath);

            MemoryStream memoryStream = new MemoryStream(File.ReadAllBytes(tempFilePath));
            memoryStream.Position = 0;

            File.Delete(tempFilePath);

            return memoryStream;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_LTC> operable = ExtractOperableItems(forms);

            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> generatedData = new List<List<FieldData>>();

            foreach (I_1099_LTC form in operable)
            {

                _1099_LTC newForm = form as _1099_LTC;

                generatedData.Add(newForm.ToFieldData());

            }

            List<List<FieldData>> filledData = FillFormsData(generatedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Download);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (List<FieldData> formFields in filledData)
            {
                // Each form becomes its own page here in packing mode, since FillFormsData closes
                // a page after every form when the slot count is 0.
                generator.ApplyDataToPage(formFields);
            }


            List<string> filePaths = generator.SaveToFiles();

            Render renderer = new Render(filePaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            renderer.PrintPdf();

        }

        /// <summary>
        /// Shared grouping logic, reached here with numberOfFormsPerPage equal to 0.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>> { };

            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> form in data)
                {
                    List<FieldData> newFormData = new List<FieldData>();

                    for (int i = 1; i <= numberOfFormsPerPage; ++i)
                    {
                        foreach (FieldData field in form)
                        {
                            FieldData newField = field.Clone();
                            if (newField.Name.Contains("#"))
                            {
                                newField.Name += i;
                            }

                            newFormData.Add(newField);
                        }
                    }
                    result.Add(newFormData);
                }
            }
            else
            {
                int i = 1;
                List<FieldData> newFormData = new List<FieldData>();

                foreach (List<FieldData> form in data)
                {
                    foreach (FieldData field in form)
                    {
                        FieldData newField = field.Clone();
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name += i;
                        }

                        newFormData.Add(newField);
                    }

                    // Always true when numberOfFormsPerPage is 0, so each form closes its page at
                    // once. The trailing check below then never finds leftover fields.
                    if (i >= numberOfFormsPerPage)
                    {
                        result.Add(newFormData);
                        i = 0;
                        newFormData = new List<FieldData>();
                    }

                    ++i;
                    continue;
                }

                if (newFormData.Count > 0)
                {
                    result.Add(newFormData);
                }
            }

            return result;
        }
    }


    /// <summary>
    /// Last template variant, one form per page, otherwise the same pipeline as the classes above.
    /// </summary>
    [PrintAttribute("5193_LLTCD-1099LTC-2020-FrVwng.pdf")]
    [FormYearAttribute(2020)]
    [FormTypeAttribute("1099-LTC")]
    public class Print_5193_LLTCD_1099LTC_2020_FrVwng : IPrint
    {
        /// <summary>
        /// Resource name for this variant's embedded template. If no resource has this name,
        /// resourceStream is null when it is passed to Generate.
        /// </summary>
        public const string RESOURCE_NAME = "0afe9e28-1348-4abb-9226-fea28680e1e9";
        public const int FORMS_PER_PAGE = 1;

        public List<I_1099_LTC> ExtractOperableItems(List<object> objects)
        {
            Type printable = typeof(I_1099_LTC);

            return objects
                .Where(q => printable.IsAssignableFrom(q.GetType()))
                .Select(q => (I_1099_LTC)q)
                .ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_LTC> operable = ExtractOperableItems(forms);

            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> generatedData = new List<List<FieldData>>();

            foreach (I_1099_LTC form in operable)
            {

                _1099_LTC newForm = form as _1099_LTC;



                generatedData.Add(newForm.ToFieldData());

            }

            // With one slot, Download and the other form kinds both yield one page per form.
            List<List<FieldData>> filledData = FillFormsData(generatedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Download);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (List<FieldData> formFields in filledData)
            {
                generator.ApplyDataToPage(formFields);
            }

            string tempFilePath = Path.GetTempFileName();
            generator.Save(tempFilePath);

            MemoryStream memoryStream = new MemoryStream(File.ReadAllBytes(tempFilePath));
            memoryStream.Position = 0;

            File.Delete(tempFilePath);

            return memoryStream;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            List<I_1099_LTC> operable = ExtractOperableItems(forms);

            if (operable.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            List<List<FieldData>> generatedData = new List<List<FieldData>>();

            foreach (I_1099_LTC form in operable)
            {

                _1099_LTC newForm = form as _1099_LTC;

                generatedData.Add(newForm.ToFieldData());

            }

            List<List<FieldData>> filledData = FillFormsData(generatedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Download);

            var assembly = Assembly.GetExecutingAssembly();
            Stream resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);

            Generate generator = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (List<FieldData> formFields in filledData)
            {
                generator.ApplyDataToPage(formFields);
            }


            // Files from SaveToFiles go to Render in page order. PrintPdf is the last step, and
            // the method returns nothing to its caller.
            List<string> filePaths = generator.SaveToFiles();

            Render renderer = new Render(filePaths, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);

            renderer.PrintPdf();

        }

        /// <summary>
        /// Same grouping as above. With 1 slot, every '#' field name ends in 1.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>> { };

            if (sameRecipientPerPage)
            {
                foreach (List<FieldData> form in data)
                {
                    List<FieldData> newFormData = new List<FieldData>();

                    for (int i = 1; i <= numberOfFormsPerPage; ++i)
                    {
                        foreach (FieldData field in form)
                        {
                            FieldData newField = field.Clone();
                            if (newField.Name.Contains("#"))
                            {
                                newField.Name += i;
                            }

                            newFormData.Add(newField);
                        }
                    }
                    result.Add(newFormData);
                }
            }
            else
            {
                int i = 1;
                List<FieldData> newFormData = new List<FieldData>();

                foreach (List<FieldData> form in data)
                {
                    foreach (FieldData field in form)
                    {
                        FieldData newField = field.Clone();
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name += i;
                        }

                        newFormData.Add(newField);
                    }

                    // Reached after every form when the slot count is 1, so the trailing check
                    // afterwards finds nothing.
                    if (i >= numberOfFormsPerPage)
                    {
                        result.Add(newFormData);
                        i = 0;
                        newFormData = new List<FieldData>();
                    }

                    ++i;
                    continue;
                }

                if (newFormData.Count > 0)
                {
                    result.Add(newFormData);
                }
            }

            return result;
        }
    }
}
