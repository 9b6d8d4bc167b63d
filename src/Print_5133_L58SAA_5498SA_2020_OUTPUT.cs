using FireFormCode;
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;


namespace LanviLor.Forms2020
{
    /// <summary>
    /// Only these attributes tie this class to its form type, year and template file, so they must
    /// stay in step with RESOURCE_NAME.
    /// </summary>
    [FormType("5498-SA"), FormYear(2020), Print("5133_L58SAA-5498SA-2020-OUTPUT.pdf")]
	public class Print_5133_L58SAA_5498SA_2020_OUTPUT : IPrint
	{


        /// <summary>
        /// Manifest resource name of the embedded PDF template. If it does not match the embedded
        /// name, GetManifestResourceStream returns null.
        /// </summary>
        public const string RESOURCE_NAME = "3e27d900-4427-45c5-9370-bf012749266a";
		/// <summary>
		/// Three form slots per page. For example, 7 forms give pages holding 3, 3 and 1 forms.
		/// </summary>
		public const int FORMS_PER_PAGE = 3;

        /// <summary>
        /// Keeps only the objects that implement I_5498_SA, in their original order. Other objects
        /// are dropped without an error.
        /// </summary>
        public List<I_5498_SA> ExtractOperableItems(List<object> objects)
        {
			//Extract all operable forms
			var t = typeof(I_5498_SA);
			return objects.Where(q => t.IsAssignableFrom(q.GetType()))
				.Select(q => (I_5498_SA)q)
				.ToList();
		}

		/// <summary>
		/// Builds the whole filled document in memory. An input with no matching forms throws
		/// instead of returning an empty PDF.
		/// </summary>
		public Stream PrintToPDF(List<object> forms, PrintParameters parameters)
        {
			//Extract all operable forms
			var operableItems = ExtractOperableItems(forms);

			//Leave if no operable forms were provided
			if (operableItems.Count == 0)
				throw new Exception("No printable forms found");

			
			//Create a fields data list 
			var data = new List<List<FieldData>>();
			foreach (var i in operableItems)
			{
				// ToFieldData is only on the concrete data class, so the interface item is cast
				// back to it here.
				var c = i as FireFormData.Forms2020._5498_SA;
				data.Add(c.ToFieldData());
			}

			//Fill the MISSING data, this is needed for multiple forms, and maybe more complex
			data = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Dupe);

			//Create the assembly
			var a = Assembly.GetExecutingAssembly();
			var pdf = a.GetManifestResourceStream(RESOURCE_NAME);

			//Create print
			var generate = new Generate(pdf, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Copy);
			
			//Print the data
			foreach (var pageData in data)
				generate.ApplyDataToPage(pageData);

			// The document is saved through a temp file. The bytes are copied into memory so the
			// file can be deleted before returning.
			var outputFileName = Path.GetTempFileName();
			generate.Save(outputFileName);
			var response = new MemoryStream(File.ReadAllBytes(outputFileName));
			// The caller reads from the start, so the position is reset after loading.
			response.Position = 0;
			File.Delete(outputFileName);

			return response;
		}

        public void Print(List<object> forms, PrintParameters parameters)
        {
			//Extract all operable forms
			var operableItems = ExtractOperableItems(forms);

			//Leave if no operable forms were provided
			if (operableItems.Count == 0)
				throw new Exception("No printable forms found");

			
			//Create a fields data list 
			var data = new List<List<FieldData>>();
			foreach (var i in operableItems)
			{
				var c = i as FireFormData.Forms2020._5498_SA;
				data.Add(c.ToFieldData());
			}

			//Fill the MISSING data, this is needed for multiple forms, and maybe more complex
			data = FillFormsData(data, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.Dupe);

			//Create the assembly
			var a = Assembly.GetExecutingAssembly();
			var pdf = a.GetManifestResourceStream(RESOURCE_NAME);

			//Create print
			var generate = new Generate(pdf, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Copy);
			
			//Apply data to print
			foreach (var pageData in data)
				generate.ApplyDataToPage(pageData);

			//Create files that will be printed using the PDFRenderService
			var inputTempFiles = generate.SaveToFiles();

			//Create a print using the PDFRenderService
			var render = new Render(inputTempFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			// Printing goes out through the render service using the pre-printed offsets. Nothing
			// is returned.
			render.PrintPdf();
        }

		/// <summary>
		/// Turns per-form field lists into per-page lists. Any field whose name contains "#" gets
		/// its slot number appended, so "Amt#" in slot 3 becomes "Amt#3".
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage)
		{
			var response = new List<List<FieldData>>();

			// In Dupe mode each recipient fills all three slots of its own page.
			if (sameRecipientPerPage)
			{
				foreach (var i in data)
				{
					var page = new List<FieldData>();
					for (var k = 1; k <= numberOfFormsPerPage; k++)
					{
						foreach (var j in i)
						{
							// Fields are cloned so that renaming them never changes the source
							// list shared across slots.
							var fieldClone = j.Clone();
							if (fieldClone.Name.Contains("#"))
								fieldClone.Name = fieldClone.Name + k;
							page.Add(fieldClone);
						}
					}
					response.Add(page);
				}
			}
			else
			{
				var currentPosition = 1;
				var page = new List<FieldData>();
				foreach (var i in data)
				{
					foreach (var j in i)
					{
						var fieldClone = j.Clone();
						if (fieldClone.Name.Contains("#"))
							fieldClone.Name = fieldClone.Name + currentPosition;
						page.Add(fieldClone);
					}

					// When slot 3 fills, the page is closed. The reset to 0 followed by the
					// increment restarts counting at 1.
					if (currentPosition >= numberOfFormsPerPage)
					{
						response.Add(page);
						currentPosition = 0;
						page = new List<FieldData>();	// Clear the current page
					}

					currentPosition++;
				}

				// Add the last page if there's data that wasn't added
				if (page.Count > 0)
				{
					// A final page that is only partly filled is kept. With 7 forms, the last page
					// has slot 1 only.
					response.Add(page);
				}
			}

			return response;
		}
	}
}
