/*
 * Fills the embedded W-2C template from a list of objects and produces either an in-memory PDF or
 * a printed result. Both public methods keep the IW_2C items, convert each record with
 * ToFieldData, paginate the field lists with FillFormsData, and push every page through a Generate
 * opened on the embedded resource. From there, PrintToPDF round-trips the output through a temp
 * file into a MemoryStream, while Print writes files with SaveToFiles and passes them to Render.
 * Each call builds its own stream and generator, and no state outlives a call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FireFormCode;
using FireFormInterfaces;
using System.Reflection;

namespace LanviLor.Forms2020
{
    /// <summary>
    /// These attributes attach a PDF file name, the W-2C form type and the 2020 year to this
    /// printer. The filled template itself comes from RESOURCE_NAME.
    /// </summary>
    [FireFormInterfaces.PrintAttribute("5316_Copy2-2020-Backer-FrVwng.pdf")]    
    [FireFormInterfaces.FormType("W-2C")]
    [FireFormInterfaces.FormYear(2020)]              
	public class Print_5316_Copy2_2020_Backer_FrVwng : IPrint
    {
		/// <summary>
		/// This is the embedded resource name read from the executing assembly. It must match
		/// exactly, because GetManifestResourceStream gives null when nothing matches.
		/// </summary>
		public const string RESOURCE_NAME = "dcf81cac-c628-4969-a468-241abfb3171e";
        /// <summary>
        /// Records per page. With the value 1, each record is paged on its own and '#' fields are
        /// suffixed with 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
		
        /// <summary>
        /// Keeps items whose runtime type implements IW_2C, in their original order. Other objects
        /// are dropped without error, but a null item throws when GetType is called.
        /// </summary>
        public List<FireFormInterfaces.Forms2020.IW_2C> ExtractOperableItems(List<object> objects)
        {
            Type t = typeof(FireFormInterfaces.Forms2020.IW_2C);
            return objects.Where(q => t.IsAssignableFrom(q.GetType())).Select(q => (FireFormInterfaces.Forms2020.IW_2C)q).ToList();
        }

        public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            var w2cs = ExtractOperableItems(forms);
            // Throws rather than producing an empty PDF when no W-2C items were found.
            if (w2cs.Count == 0) throw new Exception("No printable forms found");

            List<List<FieldData>> FilledForms = new List<List<FieldData>>();
            foreach (var item in w2cs)
            {
                // Only the concrete W_2C survives this as-cast. Any other IW_2C implementation
                // turns into null, and ToFieldData then throws.
                var record = item as FireFormData.Forms2020.W_2C;
                FilledForms.Add(record.ToFieldData());
            }

            // The repeat-per-page branch is used only for the FL Department of Revenue copy 1
            // kind. Because FORMS_PER_PAGE is 1, that choice does not change the output.
            var pages = FillFormsData(FilledForms, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy_1_Recipient_FL_Department_Of_Revenue);
            var assembly = Assembly.GetExecutingAssembly();            
            // A fresh template stream is opened per call, so concurrent or repeated calls share no
            // stream.
            var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            FireFormCode.Generate generator = new FireFormCode.Generate(resourceStream, parameters.IsDraft,parameters.PrintType == PrintParameters.PrintTypeEnum.Laser);
            foreach (var item in pages)
            {
                // Pages are applied in FillFormsData order, which keeps the records in their input
                // order.
                generator.ApplyDataToPage(item);
            }

            //lets get the file out:
            var tempFileName = Path.GetTempFileName();
            // GetTempFileName creates the empty file, and Save writes the PDF into it.
            generator.Save(tempFileName);
            // The content is copied fully into memory, so the temp file can be deleted and the
            // stream still works.
            var ret = new MemoryStream(System.IO.File.ReadAllBytes(tempFileName));
            ret.Position = 0;
            File.Delete(tempFileName);
            // The stream is returned at position zero, and the caller disposes it.
            return ret;

        }


        /// <summary>
        /// Runs the PrintToPDF steps up to page application, then renders the files from
        /// SaveToFiles through Render instead of returning anything.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var w2cs = ExtractOperableItems(forms);
            if (w2cs.Count == 0) throw new Exception("No printable forms found");

            List<List<FieldData>> FilledForms = new List<List<FieldData>>();
            foreach (var item in w2cs)
            {
                var record = item as FireFormData.Forms2020.W_2C;
                FilledForms.Add(record.ToFieldData());
            }

            var pages = FillFormsData(FilledForms,FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy_1_Recipient_FL_Department_Of_Revenue);
            var assembly = Assembly.GetExecutingAssembly();

            var resourceStream = assembly.GetManifestResourceStream(RESOURCE_NAME);
            FireFormCode.Generate generator = new FireFormCode.Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Laser);
            foreach (var item in pages)
            {
                generator.ApplyDataToPage(item);
            }

            var tempFiles = generator.SaveToFiles();

            // The pre-printed offset and size offset are only forwarded to Render.
            FireFormCode.Render render = new FireFormCode.Render(tempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }

        /// <summary>
        /// Converts per-record field lists into per-page field lists. Clones keep the caller's
        /// lists from being renamed. Any name containing '#' gets its slot number appended, so
        /// repeated fields on one page stay distinct.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            List<List<FieldData>> ret = new List<List<FieldData>>();
            //we want the form to print x number per page.  So we add the fields and change the name by appending an number suffix if necessary
            if (sameRecipientPerPage) // if same recipient per page, we want same data on the entire page
            {
                foreach (var item in data)
                {
                    List<FieldData> page = new List<FieldData>();
                    // In the repeat branch, a record is written once per slot. For 2 slots, 'Box#'
                    // yields 'Box#1' and 'Box#2' carrying the same value, while a field without
                    // '#' is added twice under its own name.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                    {
                        foreach (var fd in item)
                        {
                            var newFd = fd.Clone();
                            if (newFd.Name.Contains("#"))
                            {
                                newFd.Name = newFd.Name + i.ToString();
                            }
                            page.Add(newFd);
                        }
                    }
                    ret.Add(page);
                }
            }
            else
            {
                //we let the user choose which copy to print, so should be only one to print...


                int counter = 1;
                // In the sequential branch, counter tracks the slot. For 2 slots and records A, B
                // and C, the pages are [A as slot 1, B as slot 2] and [C as slot 1], and the last
                // page is added by the leftover check.
                List<FieldData> page = new List<FieldData>();
                foreach (var item in data)
                {
                    foreach (var fd in item)
                    {
                        var newFd = fd.Clone();
                        if (newFd.Name.Contains("#"))
                        {
                            newFd.Name = newFd.Name + counter.ToString();
                        }
                        page.Add(newFd);
                    }
                    
                    if (counter >= numberOfFormsPerPage) //check pagination
                    {
                        ret.Add(page);
                        // Resetting to 0 is paired with the increment below, so that the next page
                        // begins at slot 1.
                        counter = 0;
                        page = new List<FieldData>();
                    }
                    counter++;
                }
                //might have fields left over if form doesn't fit nicely, lets add that list too.
                if (page.Count > 0) ret.Add(page);
            }
            // No records means no pages, and an empty trailing page is never added.
            return ret;
        }

    }
}
