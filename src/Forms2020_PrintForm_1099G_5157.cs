/*
 * Fills embedded 1099-G PDF templates with record data. The result is either returned as an
 * in-memory PDF or sent to printing. Each of the four IPrint classes pairs one embedded template,
 * named by RESOURCE_NAME, with a FORMS_PER_PAGE count; the rest of their code is the same. Both
 * entry points filter the input to I_1099_G items, turn each item into a FieldData list, group
 * those lists into pages with FillFormsData, and apply each page to a Generate object built over
 * the template. PrintToPDF saves through a temporary file that is read back into memory, while
 * Print saves to files and hands them to Render. No instance state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FireFormInterfaces;
using System.IO;
using System.Reflection;
using FireFormData.Forms2020;
using FireFormInterfaces.Forms2020;
using FireFormCode;

namespace LanviLor.Forms2020
{
    /// <summary>
    /// Bound to the template named in the Print attribute; this class puts three records on each
    /// page.
    /// </summary>
    [FormType("1099-G"), FormYear(2020), Print("5157_LGB-1099G-2020-OUTPUT.pdf")]
    public class Print_5157_LGB_1099G_2020_OUTPUT : IPrint
    {
        #region Constants
        /// <summary>
        /// Must match the manifest resource name of the embedded template exactly, since
        /// GetManifestResourceStream returns null when no resource has that name.
        /// </summary>
        public const string
            RESOURCE_NAME = "ebcc0d56-1793-41bc-be84-db236a506f03";
        /// <summary>
        /// Slot count per page; FillFormsData appends slot numbers 1 to 3 to field names that
        /// contain '#'.
        /// </summary>
        public  const int FORMS_PER_PAGE = 3;
        #endregion

        #region IPrint implementation


        /// <summary>
        /// Keeps only objects whose runtime type is assignable to I_1099_G, in input order, and
        /// drops the rest without error; every element must be non-null because GetType is called
        /// on it.
        /// </summary>
        public List<I_1099_G> ExtractOperableItems(List<object> objects)
        {
            var T = typeof(I_1099_G);
            return objects.Where(q => T.IsAssignableFrom(q.GetType())).Select(q => (I_1099_G)q).ToList();

        }

        /// <summary>
        /// print into the file in the temp folder and return the stream of it apply on the stream
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Filtering happens first, so a list holding only unrelated objects reaches the same
            // exception as an empty list.
            var copies = ExtractOperableItems(forms);
            if (copies.Count == 0)
            {
                // Thrown before the template resource is opened, so nothing is generated for an
                // empty batch.
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> filledData = new List<List<FieldData>>();
            // One FieldData list per record, in input order; that order decides which slot and
            // page each record lands on.
            foreach (var f in copies)
            {
                var record = f as _1099_G;
                filledData.Add(record.ToFieldData());
            }
            // An Original form kind selects repeat mode, where each record fills every slot of its
            // own page; any other kind packs different records into consecutive slots.
            var fieldData = FillFormsData(filledData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);
            var a = Assembly.GetExecutingAssembly();
            Stream resource_stream= a.GetManifestResourceStream(RESOURCE_NAME);
            // The draft flag, and whether the print type is AcrobatReader, are passed to Generate
            // unchanged; how they alter the output is decided there.
            var generator = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AcrobatReader);
            // Pages are applied one at a time, in the order FillFormsData produced them.
            foreach (var d in fieldData)
            {
                generator.ApplyDataToPage(d);
            }
            // GetTempFileName creates an empty file with a unique name, which Save then writes the
            // filled document into.
            var outfilename = System.IO.Path.GetTempFileName();
            generator.Save(outfilename);
            // The whole file is copied into memory so the temporary file can be deleted before
            // returning; the caller gets a stream that no longer depends on that file.
            var ret = new MemoryStream(System.IO.File.ReadAllBytes(outfilename));
            ret.Position = 0;
            System.IO.File.Delete(outfilename);


            return ret;

        }

        /// <summary>
        /// Builds pages exactly as PrintToPDF does, but saves them through SaveToFiles and sends
        /// the files to Render instead of returning a stream.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var copies = ExtractOperableItems(forms);
            if (copies.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> filledData = new List<List<FieldData>>();
            foreach (var f in copies)
            {
                var record = f as _1099_G;
                filledData.Add(record.ToFieldData());
            }
            var fieldData = FillFormsData(filledData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);
            var a = Assembly.GetExecutingAssembly();
            Stream resource_stream = a.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AcrobatReader);
            foreach (var d in fieldData)
            {
                generator.ApplyDataToPage(d);
            }
            var files = generator.SaveToFiles();
            // The pre-printed position and size offsets from the parameters go only to Render, not
            // to Generate, so they play no part in filling the fields here.
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }




        #endregion


        #region Utility methods
        /// <summary>
        /// Turns per-record field lists into per-page field lists; sameRecipientPerPage chooses
        /// between repeating one record across all slots of a page and packing several records into
        /// one page.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var retVal = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                
                // Repeat mode: with numberOfFormsPerPage = 3, a field named "Box1#" yields
                // "Box1#1", "Box1#2" and "Box1#3" on one page, while a name without '#' is added
                // three times unchanged.
                foreach (var entry in data)
                {
                    var repeatedEntry = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                        foreach (var field in entry)
                        {
                            // The suffix is set on the value returned by Clone, not on field
                            // itself.
                            var clone = field.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i;
                            }
                            repeatedEntry.Add(clone);
                        }

                    // This mode gives exactly one page per record, however few fields that record
                    // has.
                    retVal.Add(repeatedEntry);
                }

            }
            else
            {
                // Packing mode: entryIndex is the slot the next record takes, running from 1 to
                // numberOfFormsPerPage.
                int entryIndex = 1;
                List<FieldData> newEntry = new List<FieldData>();
                foreach (var entry in data)
                {
                    foreach (var field in entry)
                    {
                        var clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = clone.Name + entryIndex;
                        }
                        newEntry.Add(clone);
                    }

                    // Once the last slot is filled the page is closed; with 7 records and 3 slots,
                    // records 1–3 and 4–6 form full pages and record 7 waits in slot 1.
                    if (entryIndex >= numberOfFormsPerPage)
                    {
                        retVal.Add(newEntry);
                        // Set to 0, not 1, because the increment just below runs on every pass and
                        // brings it back to 1.
                        entryIndex = 0;
                        newEntry = new List<FieldData>();
                    }

                    entryIndex++;
                }


                // Adds the partly filled last page, such as the one holding only record 7; when
                // the record count divides evenly, newEntry is empty here and no blank page is
                // added.
                if (newEntry.Count > 0)
                {
                    retVal.Add(newEntry);
                }

            }
            return retVal;
        }
        #endregion



    } // end of  class Print_5157_LGB_1099G_2020_OUTPUT

    /// <summary>
    /// Same pipeline as the three-per-page class, bound to the Backer template through its own
    /// resource name.
    /// </summary>
    [FormType("1099-G"), FormYear(2020), Print("5157_LGB-1099G-2020-Backer.pdf")]
    public class Print_5157_LGB_1099G_2020_Backer : IPrint
    {
        #region Constants
        public const string
            RESOURCE_NAME = "58648905-1617-4d0a-b6c2-1ac5aeafb207";
        /// <summary>
        /// Because entryIndex starts at 1, a value of 0 makes packing mode close a page after every
        /// record, so each record gets its own page with the suffix 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 0;
        #endregion

        #region IPrint implementation


        /// <summary>
        /// Same filter as in the other classes: assignable to I_1099_G, input order kept, and no
        /// null elements allowed.
        /// </summary>
        public List<I_1099_G> ExtractOperableItems(List<object> objects)
        {
            var T = typeof(I_1099_G);
            return objects.Where(q => T.IsAssignableFrom(q.GetType())).Select(q => (I_1099_G)q).ToList();

        }

        /// <summary>
        /// print into the file in the temp folder and return the stream of it apply on the stream
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Identical preparation to the other classes; only RESOURCE_NAME and FORMS_PER_PAGE
            // differ.
            var copies = ExtractOperableItems(forms);
            if (copies.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> filledData = new List<List<FieldData>>();
            foreach (var f in copies)
            {
                var record = f as _1099_G;
                filledData.Add(record.ToFieldData());
            }
            // FORMS_PER_PAGE is 0 here, so paging follows the behaviour noted on that constant.
            var fieldData = FillFormsData(filledData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);
            var a = Assembly.GetExecutingAssembly();
            Stream resource_stream= a.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AcrobatReader);
            foreach (var d in fieldData)
            {
                generator.ApplyDataToPage(d);
            }
            var outfilename = System.IO.Path.GetTempFileName();
            generator.Save(outfilename);
            // Copied into memory so the temporary file can be removed before the stream is
            // returned.
            var ret = new MemoryStream(System.IO.File.ReadAllBytes(outfilename));
            ret.Position = 0;
            System.IO.File.Delete(outfilename);


            return ret;

        }

        /// <summary>
        /// Print path: the same pages as PrintToPDF, rendered through Render with the pre-printed
        /// offsets.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var copies = ExtractOperableItems(forms);
            if (copies.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> filledData = new List<List<FieldData>>();
            foreach (var f in copies)
            {
                var record = f as _1099_G;
                filledData.Add(record.ToFieldData());
            }
            var fieldData = FillFormsData(filledData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);
            var a = Assembly.GetExecutingAssembly();
            Stream resource_stream = a.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AcrobatReader);
            foreach (var d in fieldData)
            {
                generator.ApplyDataToPage(d);
            }
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }




        #endregion


        #region Utility methods
        /// <summary>
        /// Same grouping logic as in the other classes, repeated here for this class's constants.
        /// </summary>
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var retVal = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                
                foreach (var entry in data)
                {
                    var repeatedEntry = new List<FieldData>();
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                        foreach (var field in entry)
                        {
                            var clone = field.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i;
                            }
                            repeatedEntry.Add(clone);
                        }

                    retVal.Add(repeatedEntry);
                }

            }
            else
            {
                int entryIndex = 1;
                List<FieldData> newEntry = new List<FieldData>();
                foreach (var entry in data)
                {
                    foreach (var field in entry)
                    {
                        var clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = clone.Name + entryIndex;
                        }
                        newEntry.Add(clone);
                    }

                    // With numberOfFormsPerPage 0, this test is true on every pass.
                    if (entryIndex >= numberOfFormsPerPage)
                    {
                        retVal.Add(newEntry);
                        entryIndex = 0;
                        newEntry = new List<FieldData>();
                    }

                    entryIndex++;
                }


                // In packing mode with 0 slots, every page is already closed inside the loop, so
                // newEntry is empty by this point.
                if (newEntry.Count > 0)
                {
                    retVal.Add(newEntry);
                }

            }
            return retVal;
        }
        #endregion



    } // end of  class Print_5157_LGB_1099G_2020_Backer

    /// <summary>
    /// Bound to its own template and resource; one record per page.
    /// </summary>
    [FormType("1099-G"), FormYear(2020), Print("5157_LGB-1099G-2020-Backer-FrVwing.pdf")]
    public class Print_5157_LGB_1099G_2020_Backer_FrVwing : IPrint
    {
        #region Constants
        public const string
            RESOURCE_NAME = "22d8a437-1732-4e44-88c1-ba4c195cae6e";
        /// <summary>
        /// With 1, both modes of FillFormsData give the same result: one page per record, with each
        /// '#' field name suffixed with 1.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        #endregion

        #region IPrint implementation


        public List<I_1099_G> ExtractOperableItems(List<object> objects)
        {
            var T = typeof(I_1099_G);
            return objects.Where(q => T.IsAssignableFrom(q.GetType())).Select(q => (I_1099_G)q).ToList();

        }

        /// <summary>
        /// print into the file in the temp folder and return the stream of it apply on the stream
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Same filtering and empty check as the other PrintToPDF methods; only the constants
            // differ.
            var copies = ExtractOperableItems(forms);
            if (copies.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> filledData = new List<List<FieldData>>();
            foreach (var f in copies)
            {
                var record = f as _1099_G;
                filledData.Add(record.ToFieldData());
            }
            // Because FORMS_PER_PAGE is 1, the Original check does not change the pages produced.
            var fieldData = FillFormsData(filledData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);
            var a = Assembly.GetExecutingAssembly();
            Stream resource_stream= a.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AcrobatReader);
            foreach (var d in fieldData)
            {
                generator.ApplyDataToPage(d);
            }
            var outfilename = System.IO.Path.GetTempFileName();
            generator.Save(outfilename);
            // The temporary file's bytes move into memory before the file is deleted.
            var ret = new MemoryStream(System.IO.File.ReadAllBytes(outfilename));
            ret.Position = 0;
            System.IO.File.Delete(outfilename);


            return ret;

        }

        /// <summary>
        /// Print path for this template: the same pages as PrintToPDF, handed to Render.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var copies = ExtractOperableItems(forms);
            if (copies.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> filledData = new List<List<FieldData>>();
            foreach (var f in copies)
            {
                var record = f as _1099_G;
                filledData.Add(record.ToFieldData());
            }
            var fieldData = FillFormsData(filledData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);
            var a = Assembly.GetExecutingAssembly();
            Stream resource_stream = a.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AcrobatReader);
            foreach (var d in fieldData)
            {
                generator.ApplyDataToPage(d);
            }
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            render.PrintPdf();
        }




        #endregion

        #region Utility methods
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var retVal = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                
                foreach (var entry in data)
                {
                    var repeatedEntry = new List<FieldData>();
                    // Runs once when numberOfFormsPerPage is 1, so repeat mode copies each
                    // record's fields a single time.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                        foreach (var field in entry)
                        {
                            var clone = field.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i;
                            }
                            repeatedEntry.Add(clone);
                        }

                    retVal.Add(repeatedEntry);
                }

            }
            else
            {
                int entryIndex = 1;
                List<FieldData> newEntry = new List<FieldData>();
                foreach (var entry in data)
                {
                    foreach (var field in entry)
                    {
                        var clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = clone.Name + entryIndex;
                        }
                        newEntry.Add(clone);
                    }

                    // True on every pass when numberOfFormsPerPage is 1, since entryIndex is
                    // always 1 at this point.
                    if (entryIndex >= numberOfFormsPerPage)
                    {
                        retVal.Add(newEntry);
                        entryIndex = 0;
                        newEntry = new List<FieldData>();
                    }

                    entryIndex++;
                }


                // With one slot per page nothing is left over, so this adds no page in that case.
                if (newEntry.Count > 0)
                {
                    retVal.Add(newEntry);
                }

            }
            return retVal;
        }
        #endregion



    } // end of  class Print_5157_LGB_1099G_2020_Backer_FrVwing

    /// <summary>
    /// Bound to the FrVwng template; one record per page, like the previous class but with a
    /// different embedded resource.
    /// </summary>
    [FormType("1099-G"), FormYear(2020), Print("5157_LGB-1099G-2020-FrVwng.pdf")]
    public class Print_5157_LGB_1099G_2020_FrVwng : IPrint
    {
        #region Constants
        public const string
            RESOURCE_NAME = "4698b91b-8bc2-44e4-87b2-d9f67caeba88";
        /// <summary>
        /// One slot per page, which gives the suffix 1 described at FillFormsData.
        /// </summary>
        public const int FORMS_PER_PAGE = 1;
        #endregion

        #region IPrint implementation


        public List<I_1099_G> ExtractOperableItems(List<object> objects)
        {
            var T = typeof(I_1099_G);
            return objects.Where(q => T.IsAssignableFrom(q.GetType())).Select(q => (I_1099_G)q).ToList();

        }

        /// <summary>
        /// print into the file in the temp folder and return the stream of it apply on the stream
        /// </summary>
        public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
            // Same filtering and empty check as the other classes; nulls in forms are not allowed.
            var copies = ExtractOperableItems(forms);
            if (copies.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> filledData = new List<List<FieldData>>();
            foreach (var f in copies)
            {
                var record = f as _1099_G;
                filledData.Add(record.ToFieldData());
            }
            // As in the previous class, a single slot makes the Original check irrelevant to the
            // resulting pages.
            var fieldData = FillFormsData(filledData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);
            var a = Assembly.GetExecutingAssembly();
            Stream resource_stream= a.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AcrobatReader);
            foreach (var d in fieldData)
            {
                generator.ApplyDataToPage(d);
            }
            var outfilename = System.IO.Path.GetTempFileName();
            generator.Save(outfilename);
            var ret = new MemoryStream(System.IO.File.ReadAllBytes(outfilename));
            ret.Position = 0;
            // Deleted only after its bytes are in memory, so the returned stream stays readable.
            System.IO.File.Delete(outfilename);


            return ret;

        }

        /// <summary>
        /// Builds the same pages as PrintToPDF, then prints through Render rather than returning a
        /// stream.
        /// </summary>
        public void Print(List<object> forms, PrintParameters parameters)
        {
            var copies = ExtractOperableItems(forms);
            if (copies.Count == 0)
            {
                throw new Exception("No printable forms found");
            }
            List<List<FieldData>> filledData = new List<List<FieldData>>();
            foreach (var f in copies)
            {
                var record = f as _1099_G;
                filledData.Add(record.ToFieldData());
            }
            var fieldData = FillFormsData(filledData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Original);
            var a = Assembly.GetExecutingAssembly();
            Stream resource_stream = a.GetManifestResourceStream(RESOURCE_NAME);
            var generator = new Generate(resource_stream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.AcrobatReader);
            foreach (var d in fieldData)
            {
                generator.ApplyDataToPage(d);
            }
            var files = generator.SaveToFiles();
            var render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
            // Render receives the files saved by Generate along with the two pre-printed offsets.
            render.PrintPdf();
        }


        #endregion


        #region Utility methods
        private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
        {
            var retVal = new List<List<FieldData>>();

            if (sameRecipientPerPage)
            {
                
                foreach (var entry in data)
                {
                    var repeatedEntry = new List<FieldData>();
                    // With one slot, this loop runs once and each '#' name gets the suffix 1.
                    for (int i = 1; i <= numberOfFormsPerPage; i++)
                        foreach (var field in entry)
                        {
                            var clone = field.Clone();
                            if (clone.Name.Contains("#"))
                            {
                                clone.Name = clone.Name + i;
                            }
                            repeatedEntry.Add(clone);
                        }

                    retVal.Add(repeatedEntry);
                }

            }
            else
            {
                int entryIndex = 1;
                List<FieldData> newEntry = new List<FieldData>();
                foreach (var entry in data)
                {
                    foreach (var field in entry)
                    {
                        var clone = field.Clone();
                        if (clone.Name.Contains("#"))
                        {
                            clone.Name = clone.Name + entryIndex;
                        }
                        newEntry.Add(clone);
                    }

                    // entryIndex is always 1 here when there is one slot, so each record closes
                    // its own page.
                    if (entryIndex >= numberOfFormsPerPage)
                    {
                        retVal.Add(newEntry);
                        entryIndex = 0;
                        newEntry = new List<FieldData>();
                    }

                    entryIndex++;
                }


                // Only non-empty lists become pages, so no trailing blank page is produced.
                if (newEntry.Count > 0)
                {
                    retVal.Add(newEntry);
                }

            }
            // Returned pages are in record order, which is the order ApplyDataToPage receives
            // them.
            return retVal;
        }
        #endregion



    } // end of  class Print_5157_LGB_1099G_2020_FrVwng
}
