/*
 * Fills an embedded W-2G PDF template with record data and either returns the result as an
 * in-memory PDF or sends it to a printer. Both public paths share the same first half.
 * ExtractOperableItems filters the input, each record becomes a field list, FillFormsData groups
 * those lists into per-page lists, and a Generate object applies one page per group. PrintToPDF
 * then saves through a temporary file, while Print saves to files and hands them to Render.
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
	[FormType("W-2G"), FormYear(2020), Print("5232_LW2GC-W2G-2019-Backer-FrVwng.pdf")]
	public class Print_5232_LW2GC_W2G_2019_Backer_FrVwng : IPrint
	{
		/// <summary>
		/// Manifest resource name of the embedded template; both print paths open it with
		/// GetManifestResourceStream before building the Generate object.
		/// </summary>
		public const string RESOURCE_NAME = "53455852-41bc-4757-918e-78dfac8cc397";
		public const int FORMS_PER_PAGE = 1;

		/// <summary>
		/// Keeps, in input order, only objects whose runtime type implements IW_2G; every element
		/// must be non-null because GetType is called on it.
		/// </summary>
		public List<IW_2G> ExtractOperableItems(List<Object> objects)
		{
			var formType = typeof(IW_2G);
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

			// The Recipient form kind selects the mode that repeats one record across every slot
			// of a page; any other kind packs different records into consecutive slots.
			var dataForInput = FillFormsData(allData, FORMS_PER_PAGE,
				parameters.FormKind == PrintParameters.FormKindEnum.Recipient);
			var executingAssembly = System.Reflection.Assembly.GetExecutingAssembly();
			var resourceStream = executingAssembly.GetManifestResourceStream(RESOURCE_NAME);
			var gen = new Generate(resourceStream, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.Blank);
			foreach (var data in dataForInput)
			{
				gen.ApplyDataToPage(data);
			}
			// The generator writes to a temporary path. Its bytes are loaded into a MemoryStream
			// and the file is removed, so the returned stream does not depend on the disk.
			var tempFile = System.IO.Path.GetTempFileName();
			gen.Save(tempFile);

			var retVal = new System.IO.MemoryStream(System.IO.File.ReadAllBytes(tempFile));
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

			// Render receives the saved files together with the position and size offsets for
			// pre-printed stock, then prints them.
			var render = new Render(outputtedFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			render.PrintPdf();
		}

		/// <summary>
		/// Returns one field list per page. With FORMS_PER_PAGE at 1 and records A and B, both
		/// modes give two pages: A with its "#" names ending in 1, then B the same way.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, Int32 numberOfFormsPerPage, Boolean sameRecipientPerPage)
		{
			var retVal = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (var rec in data)
				{
					var group = new List<FieldData>();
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

					// Once the last slot is used the page is closed; slot is reset to 0 so the
					// increment below starts the next page at 1.
					if (slot >= numberOfFormsPerPage)
					{
						retVal.Add(formData);

						slot = 0;
						formData = new List<FieldData>();
					}

					slot++;
				}

				// Keeps a final page that was started but never closed when the record count is
				// not a multiple of the slot count; with one slot per page, nothing is left over
				// here.
				if (formData.Count > 0)
					retVal.Add(formData);
			}

			return retVal;
		}
	}
}
