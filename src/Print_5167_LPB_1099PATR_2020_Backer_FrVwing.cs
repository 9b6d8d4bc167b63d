using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using FireFormCode;
using FireFormData;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;

namespace LanviLor.Forms2020
{
  /// <summary>
  /// Fills the window-envelope backer. There is one recipient per page, so the address lines up
  /// with the window.
  /// </summary>
  [FormType("1099-PATR")]
  [FormYear(2020)]
  [Print("5167_LPB-1099PATR-2020-Backer-FrVwing.pdf")]
  public class Print_5167_LPB_1099PATR_2020_Backer_FrVwing : IPrint
  {
    /// <summary>
    /// The PDF layout must be embedded in this assembly under exactly this manifest name.
    /// GetManifestResourceStream returns null when no such name exists.
    /// </summary>
    public const string RESOURCE_NAME = "0ad77211-8a90-4ec3-8e48-854ea1b8f61e";
    /// <summary>
    /// With 1 here, Copy mode and normal mode give the same result: one page per recipient, with
    /// '#' fields always suffixed 1.
    /// </summary>
    public const int FORMS_PER_PAGE = 1;

    /// <summary>
    /// Keeps only objects that implement I_1099_PATR, in their original order. Other objects are
    /// dropped without error.
    /// </summary>
    public List<I_1099_PATR> ExtractOperableItems(List<object> objects)
    {
      var formType = typeof(I_1099_PATR);
      return objects.Where(q => formType.IsAssignableFrom(q.GetType())).Select(q => (I_1099_PATR)q).ToList();
    }


    public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
    {
      var items = ExtractOperableItems(forms);

      // An input with no matching items throws here, before any resource or temp file is touched.
      if (items.Count == 0)
      {
        throw new Exception("No printable forms found");
      }

      List<List<FieldData>> data = new List<List<FieldData>>();
      foreach (var item in items)
      {
        // Every item must be the concrete _1099_PATR class. Any other implementer of the interface
        // comes back null from this cast.
        FireFormData.Forms2020._1099_PATR record = item as FireFormData.Forms2020._1099_PATR;
        data.Add(record.ToFieldData());
      }
      // Fix the number of forms to the number of forms
      // in the resource.
      var dataToPrint = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy);

      // Get the stream with the resource information in it
      Assembly _assembly = Assembly.GetExecutingAssembly();
      Stream fileStream = _assembly.GetManifestResourceStream(RESOURCE_NAME);

      // Make a PDF document out of the resource stream
      Generate gen = new Generate(fileStream, parameters.IsDraft,
        parameters.PrintType == PrintParameters.PrintTypeEnum.Backer);

      foreach (var page in dataToPrint)
      {
        gen.ApplyDataToPage(page);
      }

      // Save the document to a temporary file
      string fileName = Path.GetTempFileName();
      // GetTempFileName has already created an empty file. Save writes over it, and the bytes are
      // read back in full before the file is deleted.
      gen.Save(fileName);

      // Move the stream into a memorystream
      MemoryStream toReturn = new MemoryStream(File.ReadAllBytes(fileName));
      toReturn.Position = 0;

      // Then remove the temporary file.
      File.Delete(fileName);
      return toReturn;
    }



    public void Print(List<object> forms, PrintParameters parameters)
    {
      var items = ExtractOperableItems(forms);

      if (items.Count == 0)
      {
        throw new Exception("No printable forms found");
      }  
      List<List<FieldData>> data = new List<List<FieldData>>();
      foreach (var item in items)
      {
        FireFormData.Forms2020._1099_PATR record = item as FireFormData.Forms2020._1099_PATR;
        data.Add(record.ToFieldData());
      }

      var dataToPrint = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Copy);

      // Get the stream with the resource information in it
      Assembly _assembly = Assembly.GetExecutingAssembly();
      Stream fileStream = _assembly.GetManifestResourceStream(RESOURCE_NAME);

      // Make a PDF document out of the resource stream
      Generate gen = new Generate(fileStream, parameters.IsDraft,
        parameters.PrintType == PrintParameters.PrintTypeEnum.Backer);
      foreach (var page in dataToPrint)
      {
        gen.ApplyDataToPage(page);
      }

      // Save the document to files for printing
      List<string> files = gen.SaveToFiles();

      // The pre-printed offsets are passed through unchanged so the printout lines up with the
      // envelope window.
      Render render = new Render(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
      render.PrintPdf(); 
    }

    /// <summary>
    /// Returns one field list per page. Field names ending in '#' get a slot number appended.
    /// </summary>
    private List<List<FieldData>> FillFormsData(List<List<FieldData>> data,
      int numberOfFormsPerPage, bool sameRecipientPerPage)
    {
      List<List<FieldData>> filled = new List<List<FieldData>>();

      if (sameRecipientPerPage)
      {
        // In this case we want numberOfFormsPerPage copies of the same thing,
        // by number of pages.
        foreach (var form in data)
        {
          List<FieldData> thisForm = new List<FieldData>();
          // With a limit of 1, "Name#" becomes only "Name#1".
          for (int i = 1; i <= numberOfFormsPerPage; ++i)
          {
            foreach (var field in form)
            {
              var tempField = field.Clone();
              // If this contains '#' then we need to put the qualifier on it
              if (tempField.Name.Contains('#'))
                tempField.Name = tempField.Name + i;
              thisForm.Add(tempField);
            }
          }
          filled.Add(thisForm);
        }
      }
      else
      {
        // Now we just want n pages, with numberOfFormsPerPage recipients in order
        int formQualifier = 1;
        List<FieldData> form = new List<FieldData>();

        for (int j = 0; j < data.Count; ++j)
        {
          foreach (var field in data[j])
          {
            var tempField = field.Clone();
            // If this contains '#' then we need to put the qualifier on it
            if (tempField.Name.Contains('#'))
              tempField.Name = tempField.Name + formQualifier;
            form.Add(tempField);
          }

          // With a limit of 1 this test is true after every recipient, so 4 recipients give 4
          // pages.
          if (formQualifier >= numberOfFormsPerPage)
          {
            // Time to start a new page
            filled.Add(form);
            // This is set to 0 because the increment below brings it back to 1 for the next page.
            formQualifier = 0;
            form = new List<FieldData>();
          }

          // On to the next form
          formQualifier++;
        }

        // With a limit of 1 every page is flushed inside the loop, so this list is always empty
        // here.
        if (form.Count > 0)
        {
          // Save off any left over fields, so they are not lost.
          filled.Add(form);
        }
      }

      return filled;
    }
  }
}
