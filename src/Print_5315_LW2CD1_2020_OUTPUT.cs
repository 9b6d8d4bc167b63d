/*
 * Renders W-2C records onto an embedded PDF template, returning the document as a stream or
 * printing it. The two public methods run the same pipeline. IW_2C objects are picked from the
 * input and converted to field lists, which FillFormsData arranges into pages, numbering any field
 * name containing "#". Generate then fills the template page by page. PrintToPDF saves to a
 * temporary file and returns the bytes in memory, while Print uses SaveToFiles and passes the
 * result to Render with the pre-printed offsets.
 */
namespace LanviLor.Forms2020
{
    using FireFormInterfaces;
    using FireFormInterfaces.Forms2020;
    using FireFormCode;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    [FormType("W-2C")]
    [FormYear(2020)]
    [Print("5315_LW2CD1-2020_OUTPUT.pdf")]
    public class Print_5315_LW2CD1_2020_OUTPUT : IPrint
    {
        /// <summary>
        /// Must equal an embedded resource name. Otherwise GetManifestResourceStream returns null
        /// instead of the template stream.
        /// </summary>
        public const string RESOURCE_NAME = "7d765fdb-a93f-40f6-a238-5e651983b784";
        /// <summary>
        /// Slots per page for FillFormsData. At 1, every record is on its own page with suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;

        /// <summary>
        /// Selects by runtime type, so any IW_2C implementer passes and order is unchanged. A null
        /// item would throw when GetType is called on it.
        /// </summary>
        public List<IW_2C> ExtractOperableItems(List<object> objects)
        {
            var itemType = typeof(IW_2C);
            return objects.Where(q => itemType.IsAssignableFrom(q.GetType()))
                .Select(q => (IW_2C)q).ToList();
        }

        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var itemsToPrint = ExtractOperableItems(forms);
            // Throws when the input holds no IW_2C object, rather than building an empty document.
            if (itemsToPrint.Count == 0)
            {
                throw new Exception("No printable forms found");
            }

            var tempFormsToPrint = new List<List<FieldData>>();
            foreach (var formToPrint in itemsToPrint)
            {
                // The conversion relies on the concrete W_2C class, so records are expected to be
                // of that class.
                var record = formToPrint as FireFormData.Forms2020.W_2C;
                var fieldData = record.ToFieldData();
                tempFormsToPrint.Add(fieldData);
            }

            // Generate the FormsToPrint list
            var formsToPrint = FillFormsData(tempFormsToPrint, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);

            // Get embedded pdf resource
            var _assembly = Assembly.GetExecutingAssembly();
            Stream templateStream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            // Draft mode, and whether Blank was requested, are set once for all pages.
            var generate = new Generate(templateStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Blank);

            foreach (var formToPrint in formsToPrint)
            {
                generate.ApplyDataToPage(formToPrint);
            }

            // GetTempFileName supplies a new, uniquely named empty file for Save.
            var tmpName = Path.GetTempFileName();
            generate.Save(tmpName);

            // The content is copied to memory so the file can be removed right away. The stream is
            // rewound for the caller.
            var byteStream = new MemoryStream(File.ReadAllBytes(tmpName));
            byteStream.Position = 0;
            File.Delete(tmpName);

            return byteStream;
        }

        public void Print(List<object> forms, PrintParameters parameters)
        {
            var itemsToPrint = ExtractOperableItems(forms);
            if (itemsToPrint.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            var tempFormsToPrint = new List<List<FieldData>>();
            foreach (var formToPrint in itemsToPrint)
            {
                var record = formToPrint as FireFormData.Forms2020.W_2C;
                var fieldData = record.ToFieldData();
                tempFormsToPrint.Add(fieldData);
            }

            // Generate the FormsToPrint list
            var formsToPrint = FillFormsData(tempFormsToPrint, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.SameRecipientPerPage);

            // Get embedded pdf resource
            var _assembly = Assembly.GetExecutingAssembly();
            Stream templateStream = _assembly.GetManifestResourceStream(RESOURCE_NAME);
            var generate = new Generate(templateStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Blank);

            foreach (var formToPrint in formsToPrint)
            {
                generate.ApplyDataToPage(formToPrint);
            }
            var filenames = generate.SaveToFiles();
            // Only printing uses the pre-printed position and size offsets; PrintToPDF does not.
            var r = new Render(filenames, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            r.PrintPdf();
        }

        /// <summary>
        /// Returns one list of fields per page, appending the slot number to names with "#" so that
        /// records sharing a page target different fields. Renaming is done on the values Clone
        /// returns, not on the input fields.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var filledData = new List<List<FieldData>>();
            if (sameRecipientPerPage)
            {
                foreach (var form in data)
                {
                    var formData = new List<FieldData>();
                    // A single record is repeated into each slot. At capacity 2, "Box#" becomes
                    // "Box#1" and "Box#2".
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var field in form)
                        {
                            var newField = field.Clone();
                            if (newField.Name.Contains("#"))
                            {
                                newField.Name = $"{newField.Name}{i}";
                            }
                            formData.Add(newField);
                        }
                    }
                    filledData.Add(formData);
                }
            }
            else
            {
                var formIndex = 1;
                var formData = new List<FieldData>();
                foreach (var form in data)
                {
                    foreach (var field in form)
                    {
                        var newField = field.Clone();
                        if (newField.Name.Contains("#"))
                        {
                            newField.Name = $"{newField.Name}{formIndex}";
                        }
                        formData.Add(newField);
                    }
                    // With capacity 2 and records A, B, C: A is slot 1, B is slot 2 and ends page
                    // one, and C is slot 1 of page two.
                    if (formIndex >= numberOfFormsPerPage)
                    {
                        filledData.Add(formData);
                        // Zero here because the increment after it makes the new page start at
                        // slot 1.
                        formIndex = 0;
                        formData = new List<FieldData>();
                    }
                    formIndex++;
                }
                // Keeps a last page that is not full, like C's. An empty list is not added.
                if (formData.Count > 0) { filledData.Add(formData); }
            }
            return filledData;
        }
    }
}
