// Stand-in for the host program's printer, a device: "printing" copies each PDF into the printer folder.
using System;
using System.Collections.Generic;
using System.IO;

namespace FireFormCode
{
    public class Render
    {
        private readonly List<string> files;
        private readonly float offset;
        private readonly float sizeOffset;

        public Render(List<string> files, float offset, float sizeOffset)
        {
            this.files = files;
            this.offset = offset;
            this.sizeOffset = sizeOffset;
        }

        /// <summary>The printer folder: FIREFORM_PRINTER_DIR, else a folder under the temp path.</summary>
        public static string PrinterFolder =>
            Environment.GetEnvironmentVariable("FIREFORM_PRINTER_DIR") ?? Path.Combine(Path.GetTempPath(), "fireform-printer");

        public void PrintPdf()
        {
            var folder = PrinterFolder;
            Directory.CreateDirectory(folder);
            foreach (var file in files)
            {
                var copy = Path.Combine(folder, Path.GetFileNameWithoutExtension(file) + ".pdf");
                File.Copy(file, copy, true);
                Console.WriteLine($"printed {copy} (offset {offset}, size offset {sizeOffset})");
            }
        }
    }
}
