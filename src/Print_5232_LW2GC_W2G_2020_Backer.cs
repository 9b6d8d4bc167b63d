/*
 * Applies W-2G record data to an embedded template and delivers it as a PDF stream or as printed
 * pages. The input is filtered to IW_2G, converted to field lists and grouped into pages by
 * FillFormsData using FORMS_PER_PAGE. Each page is applied to a Generate object built from the
 * template. PrintToPDF writes through a temporary file, and Print saves to files that Render sends
 * to the printer.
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
	[FormType("W-2G"), FormYear(2020), Print("5232_LW2GC-W2G-2020-Backer.pdf")]
	public class Print_5232_LW2GC_W2G_2020_Backer : IPrint
	{
		/// <summary>
		/// Manifest resource holding the template; it is read anew in each call to PrintToPDF and
		/// Print.
		/// </summary>
		public const string RESOURCE_NAME = "91559c0b-8c3b-4e3b-ae95-de90632a96d9";
		/// <summary>
		/// Slot count handed to FillFormsData. At 0, the recipient branch's copy loop runs no
		/// times, and the other branch closes a page after every record.
		/// </summary>
		public const int FORMS_PER_PAGE = 0;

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
			// Rejects the call before any template is opened when filtering leaves nothing to
			// print.
			if (operableForms.Count == 0)
				throw new Exception("No printable forms found");

			var allData = new List<List<FieldData>>();
			foreach (var form in operableForms)
			{
				// ToFieldData is called on the result of an as conversion to the concrete W_2G
				// class. Items must be that class for the call to have an object to work on.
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

			var render = new Render(outputtedFiles, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			render.PrintPdf();
		}

		/// <summary>
		/// Example with records A and B and zero slots. Recipient mode yields two empty page lists.
		/// The other mode yields [A with "#" names ending in 1] and [B likewise], because slot 1
		/// already meets the limit.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, Int32 numberOfFormsPerPage, Boolean sameRecipientPerPage)
		{
			var retVal = new List<List<FieldData>>();
			if (sameRecipientPerPage)
			{
				foreach (var rec in data)
				{
					var group = new List<FieldData>();
					// The upper bound is numberOfFormsPerPage, so the page list holds that many
					// copies of the record's fields.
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

					// Compares with >= rather than ==, so a slot count below 1 still closes a page
					// after every record instead of never closing one.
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
