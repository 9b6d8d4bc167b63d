/*
 * Reads a JSON file of FormType and Records, builds a host record per entry, and passes the list
 * to every plug-in printer for that type. Each printer either saves one PDF under its [Print] file
 * name or sends its output to the printer, and any exception exits with 1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Example;
using FireFormInterfaces;

try
{
    if (args.Length < 2)
    {
        throw new ArgumentException("usage: example <records.json> <out-folder> [--kind NAME] [--type NAME] [--draft] [--printer]");
    }
    var parameters = new PrintParameters();
    var printer = false;
    for (var i = 2; i < args.Length; i++)
    {
        switch (args[i])
        {
            // The when guard sends a trailing --kind with no value to default, which throws;
            // Enum.Parse throws on an unknown name such as Bogus.
            case "--kind" when i + 1 < args.Length: parameters.FormKind = Enum.Parse<PrintParameters.FormKindEnum>(args[++i]); break;
            case "--type" when i + 1 < args.Length: parameters.PrintType = Enum.Parse<PrintParameters.PrintTypeEnum>(args[++i]); break;
            case "--draft": parameters.IsDraft = true; break;
            case "--printer": printer = true; break;
            default: throw new ArgumentException($"bad option {args[i]}");
        }
    }

    using var json = JsonDocument.Parse(File.ReadAllText(args[0]));
    var formType = json.RootElement.GetProperty("FormType").GetString();
    var records = new List<object>();
    foreach (var entry in json.RootElement.GetProperty("Records").EnumerateArray())
    {
        var record = Host.NewRecord(formType);
        foreach (var field in entry.EnumerateObject())
        {
            // Each value is stored as its JSON text; a name outside the record's Fields throws
            // from the indexer.
            record[field.Name] = field.Value.ToString();
        }
        records.Add(record);
    }

    var printers = Host.Printers(formType);
    if (printers.Count == 0)
    {
        throw new ArgumentException($"no printer for {formType}");
    }
    // The folder is created only after parsing and printer lookup, so an earlier failure leaves no
    // folder behind.
    Directory.CreateDirectory(args[1]);
    foreach (var type in printers)
    {
        var print = (IPrint)Activator.CreateInstance(type);
        if (printer)
        {
            print.Print(records, parameters);
            Console.WriteLine($"{Host.FileName(type)}: sent to the printer");
            continue;
        }
        var path = Path.Combine(args[1], Host.FileName(type));
        using (var pdf = print.PrintToPDF(records, parameters))
        using (var file = File.Create(path))
        {
            pdf.CopyTo(file);
        }
        Console.WriteLine($"{Host.FileName(type)}: {path}");
    }
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine($"example: {e.Message}");
    return 1;
}
