// Makes the plainest working template of each printer class in src/, into templates/:
// dotnet run tools/MakeTemplates.cs
// One Letter page with the class's [Print] file name as its only text, and a text field "<field>#<slot>"
// for every field of its form type and every slot, slot s in the s-th band of the page from the top.
#:package iTextSharp.LGPLv2.Core@3.8.1
#:project ../example/example.csproj
#:property Nullable=disable
#:property PublishAot=false
using System.Reflection;
using System.Text.RegularExpressions;
using Example;
using FireFormInterfaces;
using iTextSharp.text;
using iTextSharp.text.pdf;

foreach (var part in args.DefaultIfEmpty("."))
{
    Directory.CreateDirectory(Path.Combine(part, "templates"));
    var classes = Directory.GetFiles(Path.Combine(part, "src"), "*.cs")
        .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"class\s+(\w+)\s*:\s*IPrint\b").Select(m => m.Groups[1].Value));
    foreach (var name in classes)
    {
        var type = Host.Plugin.GetType("LanviLor.Forms2020." + name, true);
        var resource = (string)type.GetField("RESOURCE_NAME").GetValue(null);
        var slots = Math.Max(1, (int)type.GetField("FORMS_PER_PAGE").GetValue(null));
        var fields = Host.NewRecord(type.GetCustomAttribute<FormTypeAttribute>().FormType).Fields;

        using var file = File.Create(Path.Combine(part, "templates", resource + ".pdf"));
        var document = new Document(PageSize.Letter);
        var writer = PdfWriter.GetInstance(document, file);
        writer.SetFullCompression();
        document.Open();
        var content = writer.DirectContent;
        content.BeginText();
        content.SetFontAndSize(BaseFont.CreateFont(BaseFont.HELVETICA, BaseFont.WINANSI, false), 12);
        content.ShowTextAligned(Element.ALIGN_LEFT, Host.FileName(type), 36, 760, 0);
        content.EndText();
        var band = 720f / slots;
        for (var slot = 1; slot <= slots; slot++)
        {
            for (var i = 0; i < fields.Count; i++)
            {
                var left = 36 + i % 4 * 136;
                var top = 740 - (slot - 1) * band - i / 4 * 18;
                var field = new TextField(writer, new Rectangle(left, top - 16, left + 130, top), $"{fields[i]}#{slot}") { FontSize = 8 };
                writer.AddAnnotation(field.GetTextField());
            }
        }
        document.Close();
        Console.WriteLine($"{part}/templates/{resource}.pdf: {name}");
    }
}
