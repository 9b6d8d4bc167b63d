// Stand-in for the host program's PDF engine: fills a template page per call and saves the pages as one PDF.
using System.Collections.Generic;
using System.IO;
using FireFormInterfaces;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace FireFormCode
{
    public class Generate
    {
        private readonly byte[] template;
        private readonly bool isDraft;
        private readonly bool prePrinted;
        private readonly List<byte[]> pages = new List<byte[]>();

        public Generate(Stream template, bool isDraft, bool prePrinted)
        {
            using var copy = new MemoryStream();
            template.CopyTo(copy);
            this.template = copy.ToArray();
            this.isDraft = isDraft;
            this.prePrinted = prePrinted;
        }

        /// <summary>Adds a copy of the template's page with the named fields set and flattened.</summary>
        public void ApplyDataToPage(List<FieldData> data)
        {
            var reader = new PdfReader(template);
            if (prePrinted)
            {
                // The form is on the paper already: only the values print.
                reader.GetPageN(1).Put(PdfName.Contents, reader.AddPdfObject(new PdfStream(new byte[0])));
            }
            using var output = new MemoryStream();
            var stamper = new PdfStamper(reader, output);
            foreach (var field in data)
            {
                // A name the template lacks is skipped: SetField returns false for it.
                stamper.AcroFields.SetField(field.Name, field.Value ?? "");
            }
            stamper.FormFlattening = true;
            if (isDraft)
            {
                var size = reader.GetPageSize(1);
                var over = stamper.GetOverContent(1);
                over.BeginText();
                over.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA_BOLD, BaseFont.WINANSI, false), 96);
                over.SetRgbColorFill(200, 200, 200);
                over.ShowTextAligned(Element.ALIGN_CENTER, "DRAFT", size.Width / 2, size.Height / 2, 0);
                over.EndText();
            }
            stamper.Close();
            reader.Close();
            pages.Add(output.ToArray());
        }

        /// <summary>Writes every page added so far, in order, as one PDF.</summary>
        public void Save(string path)
        {
            using var file = new FileStream(path, FileMode.Create);
            var document = new Document();
            var writer = PdfWriter.GetInstance(document, file);
            foreach (var page in pages)
            {
                var reader = new PdfReader(page);
                document.SetPageSize(reader.GetPageSize(1));
                if (document.IsOpen()) document.NewPage(); else document.Open();
                writer.DirectContent.AddTemplate(writer.GetImportedPage(reader, 1), 0, 0);
            }
            document.Close();
        }

        /// <summary>Saves the pages to a new temp file and returns its path.</summary>
        public List<string> SaveToFiles()
        {
            var path = Path.GetTempFileName();
            Save(path);
            return new List<string> { path };
        }
    }
}
