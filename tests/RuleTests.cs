using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using FireFormInterfaces;
using Xunit;

namespace LanviLorForms2020.Tests
{
    /// <summary>The rules every printer class rests on, through PrintToPDF and through Print.</summary>
    public class RuleTests
    {
        public static IEnumerable<object[]> Printers() =>
            Host.Plugin.GetTypes().Where(t => typeof(IPrint).IsAssignableFrom(t)).OrderBy(t => t.Name)
                .SelectMany(t => new[] { new object[] { t.Name, false }, new object[] { t.Name, true } });

        private static Type Printer(string name) => Host.Plugin.GetType("LanviLor.Forms2020." + name, true);

        private static string FormType(Type printer) => printer.GetCustomAttribute<FormTypeAttribute>().FormType;

        /// <summary>
        /// Records are packed FORMS_PER_PAGE to a page, slot by slot, the last page partly filled (FORMS_PER_PAGE 0
        /// packs one); the class's own FormKind, and only that one, puts each record on every slot of a page of its own.
        /// Objects of other types are dropped.
        /// </summary>
        [Theory]
        [MemberData(nameof(Printers))]
        public void FormKindChoosesBetweenPackingAndTheSameRecipientOnEverySlot(string name, bool toPrinter)
        {
            var printer = Printer(name);
            var formsPerPage = (int)printer.GetField("FORMS_PER_PAGE").GetValue(null);
            var forms = Pdf.Records(FormType(printer), 4);
            forms.Insert(1, "r9PayerName");
            forms.Add(new object());
            var packed = Pdf.Expected(4, formsPerPage, false);
            var same = Pdf.Expected(4, formsPerPage, true);
            var fields = Pdf.FieldNames(FormType(printer)).Count;

            var sameKinds = Enum.GetValues<PrintParameters.FormKindEnum>().Where(kind =>
            {
                var pdf = Pdf.Run(printer, toPrinter, forms, new PrintParameters { FormKind = kind });
                var layout = Pdf.Layout(pdf, formsPerPage, fields);
                if (!layout.SequenceEqual(packed))
                {
                    Assert.Equal(same, layout);
                }
                return layout.SequenceEqual(same);
            }).ToList();

            if (!packed.SequenceEqual(same))
            {
                Assert.Single(sameKinds);
            }
        }

        /// <summary>
        /// One PrintType, the class's own, leaves the template's page off for pre-printed paper and prints the values
        /// alone; IsDraft marks the pages DRAFT.
        /// </summary>
        [Theory]
        [MemberData(nameof(Printers))]
        public void PrintTypeChoosesPrePrintedPaperAndIsDraftMarksTheDraft(string name, bool toPrinter)
        {
            var printer = Printer(name);
            var title = printer.GetCustomAttribute<PrintAttribute>().FileName;
            var forms = Pdf.Records(FormType(printer), 1);

            var prePrinted = Enum.GetValues<PrintParameters.PrintTypeEnum>().Count(type =>
            {
                var page = Assert.Single(Pdf.Texts(Pdf.Run(printer, toPrinter, forms, new PrintParameters { PrintType = type })));
                Assert.DoesNotContain("DRAFT", page);
                return !page.Contains(title);
            });
            Assert.Equal(1, prePrinted);

            var draft = Assert.Single(Pdf.Texts(Pdf.Run(printer, toPrinter, forms, new PrintParameters { IsDraft = true })));
            Assert.Contains("DRAFT", draft);
            Assert.Contains(title, draft);
        }

        /// <summary>No printable form among the objects ends in the exception, before anything is printed.</summary>
        [Theory]
        [MemberData(nameof(Printers))]
        public void NoPrintableFormEndsInTheException(string name, bool toPrinter)
        {
            var printer = Printer(name);
            var error = Assert.ThrowsAny<Exception>(() => Pdf.Run(printer, toPrinter, new List<object> { "r1PayerName", new object() }, new PrintParameters()));
            Assert.Equal("No printable forms found", error.Message);
        }
    }
}
