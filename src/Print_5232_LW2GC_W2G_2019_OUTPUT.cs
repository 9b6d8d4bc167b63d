/*
 * Renders W-2G records onto an embedded two-slot template, returning the PDF as a stream or
 * printing it. The filtered IW_2G items are turned into field lists and grouped by FillFormsData,
 * two per page or one record duplicated. Each group is applied to a page of a shared Generate
 * instance. The document is then either saved through a temporary file or saved to files for
 * Render.
 */
namespace LanviLor.Forms2020
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using System.Reflection;
	using FireFormInterfaces;
	using FireFormInterfaces.Forms2020;
	using FireFormCode;

	/// <summary>
	/// Printn form 
	/// </summary>
	[FormType("W-2G"), FormYear(2020), Print("5232_LW2GC-W2G-2019-OUTPUT.pdf")]
	public class Print_5232_LW2GC_W2G_2019_OUTPUT : IPrint
	{
		public const string RESOURCE_NAME = "09f777b7-dd40-4df1-87a4-1a9c1db8ece3";
		/// <summary>
		/// Two slots per page. Template fields named with "#" receive a suffix of 1 or 2 to pick
		/// the slot they fill.
		/// </summary>
		public const int FORMS_PER_PAGE = 2;

		public List<IW_2G> ExtractOperableItems(List<Object> objects)
		{
			var formType = typeof(IW_2G);
			// Objects not implementing IW_2G are dropped silently; the count check in each print
			// path then rejects an input with none left.
			return objects.Where(q => formType.IsAssignableFrom(q.GetType())).Select(q => (IW_2G)q).ToList();
		}

		/// <summary>
		/// Print to PDF stream
		/// </summary>
		/// <param name="forms">Forms to print</param>
		/// <param name="parameters">Printing parameters</param>
		/// <returns>Stream with PDF content</returns>
		public System.IO.Stream PrintToPDF(List<object> forms, PrintParameters parameters)
		{
			var operableForms = ExtractOperableItems(forms);
			if (operableForms.Count == 0)
				throw new Exception("No printable forms found");

			var allData = new List<List<FieldData>>();
			foreach (var form in operableForms)
			{
				var record = form as FireFormData.Forms2020.W_2G;

				allData.Add(record.ToFieldData());
			}

			// A Recipient kind gives each record a page of its own with both slots showing it; any
			// other kind pairs consecutive records on a page.
			var dataForInput = FillFormsData(allData, FORMS_PER_PAGE,
				parameters.FormKind == PrintParameters.FormKindEnum.Recipient);
			var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			var resourceStream = executingAssembly.GetManifestResourceStream(RESOURCE_NAME);
			var gen = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Blank);
			foreach (var data in dataForInput)
			{
				gen.ApplyDataToPage(data);
			}
			var tempFile = System.IO.Path.GetTempFileName();
			gen.Save(tempFile);

			var retVal = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempFile));
			// Rewinds the stream so the caller reads from the first byte of the PDF.
			retVal.Position = 0;
			System.IO.File.Delete(tempFile);

			return retVal;
		}

		/// <summary>
		/// Print  form data
		/// </summary>
		/// <param name="forms">Forms to print</param>
		/// <param name="parameters">Print parameters</param>
		public void Print(List<object> forms, PrintParameters parameters)
		{
			var operableForms = ExtractOperableItems(forms);
			if (operableForms.Count == 0)
				throw new Exception("No printable forms found");

			var allData = new List<List<FieldData>>();
			foreach (var form in operableForms)
			{
				var record = form as FireFormData.Forms2020.W_2G;

				allData.Add(record.ToFieldData());
			}

			var dataForInput = FillFormsData(allData, FORMS_PER_PAGE,
				parameters.FormKind == PrintParameters.FormKindEnum.Recipient);
			var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			var resourceStream = executingAssembly.GetManifestResourceStream(RESOURCE_NAME);
			var gen = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Blank);
			foreach (var data in dataForInput)
			{
				gen.ApplyDataToPage(data);
			}
			var outputtedFiles = gen.SaveToFiles();

			// The pre-printed offsets reach only this path, where Render prints the saved files.
			var render = new Render(outputtedFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			render.PrintPdf();
		}

		/// <summary>
		/// Example with three records A, B and C. Recipient mode gives [A#1, A#2], [B#1, B#2] and
		/// [C#1, C#2]. The other mode gives [A#1, B#2] and then [C#1], where the last page is added
		/// after the loop.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, Int32 numberOfFormsPerPage, Boolean sameRecipientPerPage)
		{
			var retVal = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (var rec in data)
				{
					var group = new List<FieldData>();
					// Repeats the record's fields once per slot, so a record of k fields yields a
					// page list of 2k entries.
					for (Int32 i = 1; i <= numberOfFormsPerPage; i++)
					{
						foreach (var frmData in rec)
						{
							var fd = frmData.Clone();
							if (fd.Name.Contains("#"))
								fd.Name += i;

							group.Add(fd);
						}
					}

					retVal.Add(group);
				}
			}
			else
			{
				var slot = 1;
				var formData = new List<FieldData>();
				foreach (var rec in data)
				{
					foreach (var frmData in rec)
					{
						var fd = frmData.Clone();
						if (fd.Name.Contains("#"))
							fd.Name += slot;

						formData.Add(fd);
					}

					// Once both slots are filled the page is stored, and slot goes to 0 so the
					// increment brings it back to 1.
					if (slot >= numberOfFormsPerPage)
					{
						retVal.Add(formData);

						slot = 0;
						formData = new List<FieldData>();
					}

					slot++;
				}

				// An odd record count leaves one half-filled page open, and it is stored here with
				// only slot 1 populated.
				if (formData.Count > 0)
					retVal.Add(formData);
			}

			return retVal;
		}
	}
}
