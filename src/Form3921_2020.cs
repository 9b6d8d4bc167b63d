using System;
using System.Collections.Generic;
using System.Linq;
using FireFormCode;
using FireFormInterfaces;
using FireFormData.Forms2020;
using System.Reflection;
using FireFormInterfaces.Forms2020;

namespace LanviLor.Forms2020
{
    #region 3921D
    [FormType("3921")]
    [FormYear(2020)]
    [Print("3921D_2020-Backer.pdf")]    // eg this could be 1099SAS.2020.pdf, this will only be used if passing data to a pre-printed form
    public class Print_3921D_2020_Backer : IPrint  //implement IPrint
    {
        // The following two constants are defined these way to minimize code rewrites in case any of them changes in the future
        // ONLY the contant's value needed to be changed

        public const string RESOURCE_NAME = "641dfb7e-2287-4c99-b544-d9408b4b4ae3";    // IT MUST BE SET TO THE ACTUAL FORM RESOURCE ID
        
        /// <summary>
        /// This is 0, while the CopyD classes use 1. In the packing branch 0 and 1 give the same
        /// result, one record per page, but in the same-recipient branch 0 produces pages with no
        /// fields.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;    // specifies how many forms are printed on each printed page when multiple 3921 are present
               

        public List<I_3921> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(I_3921);

            // A null element in the list would throw on GetType. Other objects that do not
            // implement I_3921 are dropped without an error.
            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_3921)q).ToList();
        }


        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);

            // An empty result stops the call before any template is loaded or any file is written.
            if (items.Count == 0)
                throw new Exception("No printable forms found");

            var castedItems = new List<List<FieldData>>();


            foreach (var iter in items)
            {
                // With "as", an item that implements I_3921 but is not a _3921 gives null here,
                // and the ToFieldData call on the next line then throws.
                _3921 record = iter as _3921;  // NOTE: this controls what internal IRS form type will result - use the same types as in IRS objects, eg IRSW2, IRS1099R, etc ...

                castedItems.Add(record.ToFieldData());

            }

            //  (re)Create the pages
            //      The second parameter specifies how many forms will be generated on the same page
            List<List<FieldData>> data = FillFormsData(castedItems, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient);


            //Get the PrintResource instance
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The template is read from an embedded resource found by RESOURCE_NAME. The name must
            // match the resource's manifest name exactly, otherwise the stream is null.
            var stream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            // The last argument is true only when the output goes to a printer. The same flag is
            // passed whether the result ends up as a returned PDF or as a print job.
            var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (var iter in data)
            {
                // Each entry in data is applied as one page, in record order, so the page order
                // follows the input order.
                generate.ApplyDataToPage(iter);
            }


            // GetTempFileName creates an empty file on disk. Save then writes the PDF into that
            // file.
            var targetFilePath = System.IO.Path.GetTempFileName();
            generate.Save(targetFilePath);
            // The whole file is copied into memory before it is deleted, so the returned stream no
            // longer depends on the temporary file.
            var memoryStream = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(targetFilePath));
            // Position is reset so the caller reads from the first byte.
            memoryStream.Position = 0;
            System.IO.File.Delete(targetFilePath);
            return memoryStream;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);

            if (items.Count == 0)
                throw new Exception("No printable forms found");

            var castedItems = new List<List<FieldData>>();


            foreach (var iter in items)
            {
                _3921 record = iter as _3921;  // NOTE: this controls what internal IRS form type will result - use the same types as in IRS objects, eg IRSW2, IRS1099R, etc ...

                castedItems.Add(record.ToFieldData());

            }

            //  (re)Create the pages
            //      The second parameter specifies how many forms will be generated on the same page
            List<List<FieldData>> data = FillFormsData(castedItems, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient);


            //Get the PrintResource instance
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var stream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (var iter in data)
            {
                generate.ApplyDataToPage(iter);
            }


            //Attention!! SaveToFiles returns a collection of generated files- currently only one file will be generated
            var files = generate.SaveToFiles();

            // The pre-printed offsets are passed on only when printing. PrintToPDF does not use
            // them.
            Render renderer = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderer.PrintPdf();
        }



        /// <summary>
        /// Turns one field list per record into one field list per output page.
        /// sameRecipientPerPage chooses between repeating each record across the slots of its page
        /// and packing different records into the slots in turn.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>>();

            if (sameRecipientPerPage)  //How things  SHOULD be done
            {
                foreach (var iter in data)
                {
                    List<FieldData> recordPageData = new List<FieldData>();

                    // In this branch one record fills every slot on its page. The loop runs
                    // numberOfFormsPerPage times, so with FORMS_PER_PAGE 0 it runs no times and
                    // the page list holds no fields.
                    for (Int32 i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in iter)
                        {
                            // Fields are cloned before renaming, so the lists built by ToFieldData
                            // keep their names. The same record can then be suffixed again for
                            // another slot.
                            var copiedField = field.Clone();

                            if (copiedField.Name.Contains("#"))
                            {
                                // Slot i of the repeated record gets suffix i, so with 2 slots a
                                // field "Box#" becomes "Box#1" and "Box#2" and both hold the same
                                // value.
                                copiedField.Name = copiedField.Name + i;
                            }

                            recordPageData.Add(copiedField);
                        }
                    }

                    result.Add(recordPageData);
                }
            }
            else //How things  CURRENTLY are being done
            {
                Int32 pageCounter = 1;
                List<FieldData> loadedPage = new List<FieldData>();

                foreach (var iter in data)
                {
                    foreach (var field in iter)
                    {
                        var copiedField = field.Clone();
                        if (copiedField.Name.Contains("#"))
                        {
                            // The slot number is appended to every name containing "#", so the
                            // same template field can take a different record in each slot on one
                            // page. Names without "#" are copied unchanged and each record's value
                            // for them is added to the same page.
                            copiedField.Name = copiedField.Name + pageCounter;
                        }
                        loadedPage.Add(copiedField);
                    }

                    // With numberOfFormsPerPage 0 or 1 this test is true for every record, so each
                    // record gets its own page and its "#" fields always end in 1. With 2 and
                    // records A, B, C: A takes suffix 1 and B suffix 2 on page one, then C takes
                    // suffix 1 on page two.
                    if (pageCounter >= numberOfFormsPerPage)
                    {
                        result.Add(loadedPage);
                        // The counter is set to 0 rather than 1 because the increment below runs
                        // straight after, so the next record starts again at slot 1.
                        pageCounter = 0;
                        loadedPage = new List<FieldData>();
                    }
                    pageCounter++;
                }

                // This keeps a last page that is only partly filled, for example the single record
                // C when two go on a page. With no records nothing is added, but callers already
                // throw before getting here.
                if (loadedPage.Count > 0)
                    result.Add(loadedPage);
            }
            return result;
        }
    }
    #endregion


    #region 3921D CopyD Backer
    [FormType("3921")]
    [FormYear(2020)]
    [Print("3921D_2020-CopyD-Backer-FrVwng.pdf")]                  // eg this could be 1099SAS.2020.pdf, this will only be used if passing data to a pre-printed form
    public class Print_3921D_2020_CopyD_Backer_FrVwng : IPrint  //implement IPrint
    {
        // The following two constants are defined these way to minimize code rewrites in case any of them changes in the future
        // ONLY the contant's value needed to be changed
        public const string RESOURCE_NAME = "cfc7d653-1f44-49a3-86ac-80d9b4a8db4f";    // IT MUST BE SET TO THE ACTUAL FORM RESOURCE ID

        /// <summary>
        /// One form per page, so each record gets its own page in either branch.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;    // specifies how many forms are printed on each printed page when multiple 3921 are present


        public List<I_3921> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(I_3921);

            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_3921)q).ToList();
        }


        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);

            if (items.Count == 0)
                throw new Exception("No printable forms found");

            var castedItems = new List<List<FieldData>>();


            foreach (var iter in items)
            {
                // Only _3921 instances work here; any other I_3921 gives null, and the call below
                // then throws.
                _3921 record = iter as _3921;  // NOTE: this controls what internal IRS form type will result - use the same types as in IRS objects, eg IRSW2, IRS1099R, etc ...

                castedItems.Add(record.ToFieldData());

            }

            //  (re)Create the pages
            //      The second parameter specifies how many forms will be generated on the same page
            List<List<FieldData>> data = FillFormsData(castedItems, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient);


            //Get the PrintResource instance
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The stream is null if no embedded resource has exactly this name.
            var stream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (var iter in data)
            {
                generate.ApplyDataToPage(iter);
            }


            // The temporary file exists only between Save and Delete, and its bytes are fully
            // copied into memory first.
            var targetFilePath = System.IO.Path.GetTempFileName();
            generate.Save(targetFilePath);
            var memoryStream = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(targetFilePath));
            memoryStream.Position = 0;
            System.IO.File.Delete(targetFilePath);
            return memoryStream;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);

            if (items.Count == 0)
                throw new Exception("No printable forms found");

            var castedItems = new List<List<FieldData>>();


            foreach (var iter in items)
            {
                _3921 record = iter as _3921;  // NOTE: this controls what internal IRS form type will result - use the same types as in IRS objects, eg IRSW2, IRS1099R, etc ...

                castedItems.Add(record.ToFieldData());

            }

            //  (re)Create the pages
            //      The second parameter specifies how many forms will be generated on the same page
            List<List<FieldData>> data = FillFormsData(castedItems, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient);


            //Get the PrintResource instance
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var stream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (var iter in data)
            {
                generate.ApplyDataToPage(iter);
            }


            //Attention!! SaveToFiles returns a collection of generated files- currently only one file will be generated
            var files = generate.SaveToFiles();

            Render renderer = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderer.PrintPdf();
        }



        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>>();

            if (sameRecipientPerPage)  //How things  SHOULD be done
            {
                foreach (var iter in data)
                {
                    List<FieldData> recordPageData = new List<FieldData>();

                    // With FORMS_PER_PAGE 1 this copies the record once, so both branches give the
                    // same pages here.
                    for (Int32 i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in iter)
                        {
                            var copiedField = field.Clone();

                            if (copiedField.Name.Contains("#"))
                            {
                                copiedField.Name = copiedField.Name + i;
                            }

                            recordPageData.Add(copiedField);
                        }
                    }

                    result.Add(recordPageData);
                }
            }
            else //How things  CURRENTLY are being done
            {
                Int32 pageCounter = 1;
                List<FieldData> loadedPage = new List<FieldData>();

                foreach (var iter in data)
                {
                    foreach (var field in iter)
                    {
                        var copiedField = field.Clone();
                        if (copiedField.Name.Contains("#"))
                        {
                            copiedField.Name = copiedField.Name + pageCounter;
                        }
                        loadedPage.Add(copiedField);
                    }

                    // With one form per page this is true on every record, so every "#" field gets
                    // suffix 1.
                    if (pageCounter >= numberOfFormsPerPage)
                    {
                        result.Add(loadedPage);
                        // Reset to 0 so that the increment below brings the counter back to slot
                        // 1.
                        pageCounter = 0;
                        loadedPage = new List<FieldData>();
                    }
                    pageCounter++;
                }

                if (loadedPage.Count > 0)
                    result.Add(loadedPage);
            }
            return result;
        }
    }
    #endregion


    #region 3921D CopyD
    [FormType("3921")]
    [FormYear(2020)]
    [Print("3921D_2020-CopyD-FrVwng.pdf")]    // eg this could be 1099SAS.2020.pdf, this will only be used if passing data to a pre-printed form
    public class Print_3921D_2020_CopyD_FrVwng : IPrint  //implement IPrint
    {
        // The following two constants are defined these way to minimize code rewrites in case any of them changes in the future
        // ONLY the contant's value needed to be changed
        public const string RESOURCE_NAME = "f7cea2a9-51e7-489e-99a2-4e5d1ce9ca86";    // IT MUST BE SET TO THE ACTUAL FORM RESOURCE ID

        /// <summary>
        /// One form per page, so each record gets its own page and the "#" fields always end in 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;    // specifies how many forms are printed on each printed page when multiple 3921 are present


        public List<I_3921> ExtractOperableItems(List<object> objects)
        {
            Type type = typeof(I_3921);

            return objects.Where(q => type.IsAssignableFrom(q.GetType())).Select(q => (I_3921)q).ToList();
        }


        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);

            if (items.Count == 0)
                throw new Exception("No printable forms found");

            var castedItems = new List<List<FieldData>>();


            foreach (var iter in items)
            {
                // Other I_3921 implementations give null here, and ToFieldData then throws.
                _3921 record = iter as _3921;  // NOTE: this controls what internal IRS form type will result - use the same types as in IRS objects, eg IRSW2, IRS1099R, etc ...

                castedItems.Add(record.ToFieldData());

            }

            //  (re)Create the pages
            //      The second parameter specifies how many forms will be generated on the same page
            List<List<FieldData>> data = FillFormsData(castedItems, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient);


            //Get the PrintResource instance
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The resource name must match exactly, otherwise the stream is null.
            var stream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (var iter in data)
            {
                generate.ApplyDataToPage(iter);
            }


            var targetFilePath = System.IO.Path.GetTempFileName();
            generate.Save(targetFilePath);
            // The bytes are copied before deletion, so the returned stream stands on its own.
            var memoryStream = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(targetFilePath));
            memoryStream.Position = 0;
            System.IO.File.Delete(targetFilePath);
            return memoryStream;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var items = ExtractOperableItems(forms);

            if (items.Count == 0)
                throw new Exception("No printable forms found");

            var castedItems = new List<List<FieldData>>();


            foreach (var iter in items)
            {
                _3921 record = iter as _3921;  // NOTE: this controls what internal IRS form type will result - use the same types as in IRS objects, eg IRSW2, IRS1099R, etc ...

                castedItems.Add(record.ToFieldData());

            }

            //  (re)Create the pages
            //      The second parameter specifies how many forms will be generated on the same page
            List<List<FieldData>> data = FillFormsData(castedItems, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipient);


            //Get the PrintResource instance
            System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var stream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Printer);

            foreach (var iter in data)
            {
                generate.ApplyDataToPage(iter);
            }


            //Attention!! SaveToFiles returns a collection of generated files- currently only one file will be generated
            var files = generate.SaveToFiles();

            Render renderer = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            renderer.PrintPdf();
        }



        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> result = new List<List<FieldData>>();

            if (sameRecipientPerPage)  //How things  SHOULD be done
            {
                foreach (var iter in data)
                {
                    List<FieldData> recordPageData = new List<FieldData>();

                    for (Int32 i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in iter)
                        {
                            var copiedField = field.Clone();

                            if (copiedField.Name.Contains("#"))
                            {
                                copiedField.Name = copiedField.Name + i;
                            }

                            recordPageData.Add(copiedField);
                        }
                    }

                    result.Add(recordPageData);
                }
            }
            else //How things  CURRENTLY are being done
            {
                Int32 pageCounter = 1;
                List<FieldData> loadedPage = new List<FieldData>();

                foreach (var iter in data)
                {
                    foreach (var field in iter)
                    {
                        var copiedField = field.Clone();
                        if (copiedField.Name.Contains("#"))
                        {
                            copiedField.Name = copiedField.Name + pageCounter;
                        }
                        loadedPage.Add(copiedField);
                    }

                    // Always true with one form per page, so every record is added as its own
                    // page.
                    if (pageCounter >= numberOfFormsPerPage)
                    {
                        result.Add(loadedPage);
                        // The counter goes back to 0 and the increment below makes it 1 for the
                        // next record.
                        pageCounter = 0;
                        loadedPage = new List<FieldData>();
                    }
                    pageCounter++;
                }

                if (loadedPage.Count > 0)
                    result.Add(loadedPage);
            }
            return result;
        }
    }
    #endregion
}
