/*
 * Produces a W-2G PDF from an embedded template, either as a returned stream or as printed output.
 * Objects are first filtered to IW_2G, converted to field lists and grouped into pages by
 * FillFormsData. A Generate object built from the template then receives one ApplyDataToPage call
 * per page. The two public methods differ only in the final step: writing through a temporary file
 * into memory, or saving files for Render to print.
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
	[FormType("W-2G"), FormYear(2020), Print("5232_LW2GC-W2G-2019-FrVwng.pdf")]
	public class Print_5232_LW2GC_W2G_2019_FrVwng : IPrint
	{
		public const string RESOURCE_NAME = "7657510c-4014-431b-8e47-5f59374083e0";
		/// <summary>
		/// Number of form slots on a page. At 1, each record gets its own page in either mode, and
		/// every "#" field name gets the suffix 1.
		/// </summary>
		public const int FORMS_PER_PAGE = 1;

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
				// ToFieldData is called on the result of an as conversion to the concrete W_2G
				// class. The input is therefore expected to contain that class, not merely another
				// IW_2G implementer.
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
			// Unlike PrintToPDF, this path leaves the output as files and passes them straight to
			// Render along with the pre-printed offsets.
			var outputtedFiles = gen.SaveToFiles();

			var render = new Render(outputtedFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			render.PrintPdf();
		}

		/// <summary>
		/// Builds the per-page field lists. In recipient mode, every record is copied into each
		/// slot of its own page. Otherwise, records fill slots in order and a page closes when the
		/// slot count is reached.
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
							// The suffix is appended to the clone's Name, and frmData itself is
							// never assigned, so one record's list can be reused for each slot.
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
				// Slots are numbered from 1, matching the suffixes that the recipient branch gives
				// its copies.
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

					// Reaching the slot count closes the page; setting slot to 0 lets the
					// increment below restart at 1.
					if (slot >= numberOfFormsPerPage)
					{
						retVal.Add(formData);

						slot = 0;
						formData = new List<FieldData>();
					}

					slot++;
				}

				if (formData.Count > 0)
					retVal.Add(formData);
			}

			return retVal;
		}
	}
}
