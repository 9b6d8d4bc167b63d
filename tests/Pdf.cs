using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using FireFormInterfaces;
using UglyToad.PdfPig;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanviLorForms2020.Tests
{
    /// <summary>Records in, and what the printers' PDFs carry read back out.</summary>
    public static class Pdf
    {
        /// <summary>Records of a form type whose every value names its record and its field: "r2Box1".</summary>
        public static List<object> Records(string formType, int count) =>
            Enumerable.Range(1, count).Select(r =>
            {
                var record = Host.NewRecord(formType);
                foreach (var field in record.Fields)
                {
                    record[field] = $"r{r}{field}";
                }
                return (object)record;
            }).ToList();

        public static IReadOnlyList<string> FieldNames(string formType) => Host.NewRecord(formType).Fields;

        /// <summary>Each page's text.</summary>
        public static List<string> Texts(byte[] pdf)
        {
            using var document = PdfDocument.Open(pdf);
            return document.GetPages().Select(p => string.Join(" ", p.GetWords().Select(w => w.Text))).ToList();
        }

        /// <summary>
        /// Each page as the records on it and the slot each fills, "1@1 2@2", slot s being the s-th band from the
        /// top; a record that fills a slot with only some of its fields shows as "1@1!count".
        /// </summary>
        public static List<string> Layout(byte[] pdf, int slots, int fields)
        {
            var band = 720.0 / Math.Max(1, slots);
            using var document = PdfDocument.Open(pdf);
            return document.GetPages().Select(page => string.Join(" ", page.GetWords()
                .Select(w => (match: Regex.Match(w.Text, @"^r(\d+)[A-Za-z]"), slot: (int)((740 - w.BoundingBox.Bottom) / band) + 1))
                .Where(w => w.match.Success)
                .GroupBy(w => (record: w.match.Groups[1].Value, w.slot))
                .OrderBy(g => g.Key.slot)
                .Select(g => $"{g.Key.record}@{g.Key.slot}" + (g.Count() == fields ? "" : $"!{g.Count()}")))).ToList();
        }

        /// <summary>The layout that FillFormsData gives: records packed so many to a page, or each on every slot of its own page.</summary>
        public static List<string> Expected(int records, int formsPerPage, bool sameRecipient)
        {
            if (sameRecipient)
            {
                return Enumerable.Range(1, records)
                    .Select(r => string.Join(" ", Enumerable.Range(1, formsPerPage).Select(s => $"{r}@{s}"))).ToList();
            }
            var perPage = Math.Max(1, formsPerPage);
            return Enumerable.Range(0, (records + perPage - 1) / perPage)
                .Select(p => string.Join(" ", Enumerable.Range(p * perPage + 1, Math.Min(perPage, records - p * perPage))
                    .Select(r => $"{r}@{(r - 1) % perPage + 1}"))).ToList();
        }

        /// <summary>Runs a printer the way the host does: PrintToPDF, or Print and the file it hands to the printer.</summary>
        public static byte[] Run(Type printer, bool toPrinter, List<object> forms, PrintParameters parameters)
        {
            var print = (IPrint)Activator.CreateInstance(printer);
            if (!toPrinter)
            {
                using var stream = print.PrintToPDF(forms, parameters);
                using var copy = new MemoryStream();
                stream.CopyTo(copy);
                return copy.ToArray();
            }
            var folder = PrinterFolder();
            print.Print(forms, parameters);
            var printed = File.ReadAllBytes(Assert.Single(Directory.GetFiles(folder)));
            Directory.Delete(folder, true);
            return printed;
        }

        /// <summary>A new, empty printer folder for the next Print.</summary>
        public static string PrinterFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "lanvilor-printer-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("FIREFORM_PRINTER_DIR", folder);
            return folder;
        }
    }
}
