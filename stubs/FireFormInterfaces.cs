// Stand-in for the host program: the interfaces, parameters and attributes that the printers use.
using System;
using System.Collections.Generic;
using System.IO;

namespace FireFormInterfaces
{
    public interface IPrint
    {
        Stream PrintToPDF(List<object> forms, PrintParameters parameters);
        void Print(List<object> forms, PrintParameters parameters);
    }

    public class PrintParameters
    {
        // None, the first of each, is what the host passes when no kind or type is chosen: no printer compares against it.
        public enum FormKindEnum
        {
            None, ClientCopy, Copy, CopyA, Copy_1_Recipient_FL_Department_Of_Revenue, Corrected, Download, Dupe, EmployerCopy, Federal,
            Normal, OCRForm, Original, OriginalOrder, Recipient, SameRecipient, SameRecipientPerPage, State
        }

        public enum PrintTypeEnum
        {
            None, AcrobatReader, AllPages, Backer, Blank, CMYK, Copy, Electronic, EmployerCopy, FillOnly, Glare, Landscape, Laser,
            NoPrint, Normal, OCR, Original, Pdf, PrePrinted, PrePrintedPaper, Printer, Standard, WithoutPrinting
        }

        public FormKindEnum FormKind { get; set; }
        public PrintTypeEnum PrintType { get; set; }
        public bool IsDraft { get; set; }
        public float PrePrintedOffset { get; set; }
        public float PrePrintedSizeOffset { get; set; }
    }

    public class FieldData
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public FieldData Clone() => new FieldData { Name = Name, Value = Value };
    }

    public static class FormYear
    {
        public const short Form2020 = 2020;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FormTypeAttribute : Attribute
    {
        public FormTypeAttribute(string formType) { FormType = formType; }
        public string FormType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FormYearAttribute : Attribute
    {
        public FormYearAttribute(short year) { Year = year; }
        public short Year { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PrintAttribute : Attribute
    {
        public PrintAttribute(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }
}
