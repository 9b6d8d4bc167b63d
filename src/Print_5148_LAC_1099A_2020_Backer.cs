/*
 * Prints 1099-A records onto an embedded PDF template, either as a returned stream or straight to
 * a printer. Non-1099-A items are filtered out, and each remaining form is flattened into
 * FieldData and grouped into pages by FillFormsData. The pages are then applied one by one to a
 * Generate that wraps the template resource. PrintToPDF reads the saved PDF back from a temporary
 * file, and Print hands the saved files to Render with the pre-printed offsets.
 */
using FireFormData.Forms2020;
using FireFormInterfaces;
using FireFormInterfaces.Forms2020;
using FireFormCode;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace LanviLor.Forms2020 {
	[FormType("1099-A")]
	[FormYear(2020)]
	[Print("5148_LAC-1099A-2020-Backer.pdf")]

	public class Print_5148_LAC_1099A_2020_Backer : IPrint {
		/// <summary>
		/// The name of the resource where the template for the form can be found.
		/// </summary>
		public const string RESOURCE_NAME = "702c680f-7326-4bf4-9a0c-4d22b9bb0d29";

		/// <summary>The number of forms to be printed per page.</summary>
		public const int FORMS_PER_PAGE = 0;

		/// <summary>
		/// Extract the useful objects from a list, discarding those that are not related to the form.
		/// </summary>
		/// <param name="objects">The objects to parse.</param>
		/// <returns>Returns a list with the objects related to the form.</returns>
		public List<I_1099_A> ExtractOperableItems(List<object> objects) => objects.Where(q => typeof(I_1099_A).IsAssignableFrom(q.GetType())).Select(q => (I_1099_A)q).ToList();

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters) {
			List<I_1099_A> operableForms = ExtractOperableItems(forms);
			// Throws before the template resource is opened when nothing in forms implements
			// I_1099_A.
			if (operableForms.Count == 0) {
				throw new Exception("No printable forms found");
			}

			List<List<FieldData>> transformedData = new();
			foreach (I_1099_A frm in operableForms) {
				// The as cast gives null for an I_1099_A that is not a _1099_A, so the ToFieldData
				// call then fails.
				_1099_A tempForm = frm as _1099_A;
				transformedData.Add(tempForm.ToFieldData());
			}

			// FORMS_PER_PAGE is 0 here; in the packing branch counter starts at 1, so 1 >= 0
			// closes a page after every form and each '#' field gets suffix 1.
			List<List<FieldData>> data = FillFormsData(transformedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OCRForm);

			Assembly asm = Assembly.GetExecutingAssembly();
			// GetManifestResourceStream returns null if no resource with this name is embedded in
			// the executing assembly.
			Stream template = asm.GetManifestResourceStream(RESOURCE_NAME);

			Generate gen = new(template, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.CMYK);

			foreach (List<FieldData> page in data) {
				gen.ApplyDataToPage(page);
			}

			// The temporary file exists only to hold Save's output until its bytes are copied into
			// the MemoryStream.
			string tempfile = Path.GetTempFileName();
			gen.Save(tempfile);
			MemoryStream result = new(File.ReadAllBytes(tempfile));
			result.Position = 0;
			File.Delete(tempfile);

			return result;
		}


		public void Print(List<object> forms, PrintParameters parameters) {
			List<I_1099_A> operableForms = ExtractOperableItems(forms);
			if (operableForms.Count == 0) {
				throw new Exception("No printable forms found");
			}

			List<List<FieldData>> transformedData = new();
			foreach (I_1099_A frm in operableForms) {
				_1099_A tempForm = frm as _1099_A;
				transformedData.Add(tempForm.ToFieldData());
			}

			List<List<FieldData>> data = FillFormsData(transformedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OCRForm);

			Assembly asm = Assembly.GetExecutingAssembly();
			Stream template = asm.GetManifestResourceStream(RESOURCE_NAME);

			Generate gen = new(template, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.CMYK);

			foreach (List<FieldData> page in data) {
				gen.ApplyDataToPage(page);
			}

			List<string> files = gen.SaveToFiles();

			Render rend = new(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			rend.PrintPdf();
		}

		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage) {

			List<List<FieldData>> newData = new();
			// Repeating branch: one page per form, with the form's fields repeated
			// numberOfFormsPerPage times and '#' names numbered by copy.
			if (sameRecipientPerPage) {
				foreach (List<FieldData> tempData in data) {
					List<FieldData> currentData = new();
					for (int counter = 1; counter <= numberOfFormsPerPage; counter++) {
						foreach (FieldData field in tempData) {
							FieldData fieldCopy = field.Clone();

							if (fieldCopy.Name.Contains("#")) {
								fieldCopy.Name += counter;
							}
							currentData.Add(fieldCopy);
						}
					}
					newData.Add(currentData);
				}
			} else {
				// Packing branch: counter numbers the forms on the current page, and a page is
				// closed once counter reaches numberOfFormsPerPage; resetting to 0 before the
				// increment restarts numbering at 1.
				int counter = 1;
				List<FieldData> currentData = new();
				foreach (List<FieldData> tempData in data) {
					foreach (FieldData field in tempData) {
						FieldData fieldCopy = field.Clone();
						if (fieldCopy.Name.Contains("#")) {
							fieldCopy.Name += counter;
						}
						currentData.Add(fieldCopy);
					}
					if (counter >= numberOfFormsPerPage) {
						newData.Add(currentData);
						counter = 0;
						currentData = new();
					}
					counter++;
				}
				// Adds the last page when it holds fewer forms than a full page.
				if (currentData.Count > 0) {
					newData.Add(currentData);
				}
			}

			return newData;
		}
	}
}
