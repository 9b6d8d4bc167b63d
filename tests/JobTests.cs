/*
 * Runs the example's entry point in-process against each 2020 form type and checks the PDFs it
 * writes to files and to the printer against each other.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Example;
using Xunit;

namespace LanviLorForms2020.Tests
{
    public class JobTests
    {
        /// <summary>
        /// The example, as the host, prints records of a form type through every printer of that type: one PDF each,
        /// every record's values on a page of it, to files and to the printer.
        /// </summary>
        [Theory]
        [InlineData("1099-SA", 8)]
        [InlineData("1099-A", 8)]
        [InlineData("W-2G", 4)]
        [InlineData("1099-LTC", 12)]
        [InlineData("3921", 7)]
        [InlineData("1099-PATR", 4)]
        [InlineData("3922", 8)]
        [InlineData("1099-CAP", 8)]
        [InlineData("5498-ESA", 8)]
        [InlineData("5498-SA", 8)]
        [InlineData("5498", 4)]
        [InlineData("1098-E", 4)]
        [InlineData("W-2C", 12)]
        [InlineData("1099-G", 4)]
        public void RecordsOfAFormTypePrintThroughEveryPrinterOfIt(string formType, int printers)
        {
            // Each record becomes a field-to-value dictionary, so the JSON carries every field,
            // valued like r2Box1.
            var records = Pdf.Records(formType, 3).Cast<FireFormData.FormRecord>()
                .Select(r => r.Fields.ToDictionary(f => f, f => r[f]));
            var json = Path.GetTempFileName();
            File.WriteAllText(json, JsonSerializer.Serialize(new { FormType = formType, Records = records }));
            var output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            Assert.Equal(0, Example(json, output));
            // Sets FIREFORM_PRINTER_DIR to a new folder before the --printer run, so the printed
            // files are counted apart from earlier runs.
            var printerFolder = Pdf.PrinterFolder();
            // This run writes nothing to output, so the files found there come only from the first
            // run.
            Assert.Equal(0, Example(json, output, "--printer"));

            var files = Directory.GetFiles(output);
            // The expected count is the plug-in's printer count for the type, and the names must
            // match the [Print] names that Host finds.
            Assert.Equal(printers, files.Length);
            Assert.Equal(Host.Printers(formType).Select(Host.FileName).OrderBy(n => n), files.Select(Path.GetFileName).OrderBy(n => n));
            var printed = Directory.GetFiles(printerFolder).Select(f => string.Join("|", Pdf.Texts(File.ReadAllBytes(f)))).ToList();
            Assert.Equal(printers, printed.Count);
            var fields = Pdf.FieldNames(formType);
            foreach (var file in files)
            {
                var pages = Pdf.Texts(File.ReadAllBytes(file));
                for (var r = 1; r <= 3; r++)
                {
                    // Each of the three records needs one page with all its values, e.g.
                    // r2PayerName through r2Box5 for 1099-SA.
                    Assert.Contains(pages, page => fields.All(f => page.Contains($"r{r}{f}")));
                }
                // The file and the printed copy must give the same text, page for page.
                Assert.Contains(string.Join("|", pages), printed);
            }
        }

        /// <summary>A bad option or an unknown form type ends the example with a non-zero exit, before anything is written.</summary>
        [Fact]
        public void ABadOptionOrFormTypeEndsTheExample()
        {
            var json = Path.GetTempFileName();
            var output = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(json, "{\"FormType\": \"1099-SA\", \"Records\": [{\"Box1\": \"1.00\"}]}");
            // Enum.Parse rejects Bogus, and 1099-Z has no record class, so both runs exit with 1.
            Assert.Equal(1, Example(json, output, "--kind", "Bogus"));
            File.WriteAllText(json, "{\"FormType\": \"1099-Z\", \"Records\": [{\"Box1\": \"1.00\"}]}");
            Assert.Equal(1, Example(json, output));
            Assert.False(Directory.Exists(output));
        }

        /// <summary>
        /// Invokes the example's top-level entry point, which is in Host's assembly; its int return
        /// is the exit code.
        /// </summary>
        private static int Example(params string[] args) =>
            (int)typeof(Host).Assembly.EntryPoint.Invoke(null, new object[] { args });
    }
}
