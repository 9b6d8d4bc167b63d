using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using FireFormData;
using FireFormInterfaces;

namespace Example
{
    /// <summary>The host's part: makes the records of a form type and finds the plug-in's printers for it.</summary>
    public static class Host
    {
        public static readonly Assembly Plugin = Assembly.Load("LanviLorForms2020");

        /// <summary>The record class of a form type: '-' made '_', and a leading '_' where it starts with a digit.</summary>
        public static FormRecord NewRecord(string formType)
        {
            var name = (char.IsDigit(formType[0]) ? "_" : "") + formType.Replace('-', '_');
            var type = typeof(FormRecord).Assembly.GetType("FireFormData.Forms2020." + name)
                ?? throw new ArgumentException($"unknown form type {formType}");
            return (FormRecord)Activator.CreateInstance(type);
        }

        /// <summary>Every 2020 printer of the plug-in for that form type.</summary>
        public static List<Type> Printers(string formType) =>
            Plugin.GetTypes()
                .Where(t => typeof(IPrint).IsAssignableFrom(t)
                    && t.GetCustomAttribute<FormTypeAttribute>()?.FormType == formType
                    && t.GetCustomAttribute<FormYearAttribute>()?.Year == 2020)
                .OrderBy(t => t.Name)
                .ToList();

        public static string FileName(Type printer) => printer.GetCustomAttribute<PrintAttribute>().FileName;
    }
}
