/*
 * Renders 1099-A records into an embedded PDF template and returns the result as a stream or
 * prints it. The public methods check that at least one I_1099_A item is present and convert each
 * form to FieldData. FillFormsData then lays the forms out as pages, and a Generate created from
 * the template receives one ApplyDataToPage call per page. With FORMS_PER_PAGE at 1, every form
 * ends up on a page of its own.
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
	[Print("5148_LAC-1099A-2020-FrVwng.pdf")]

	public class Print_5148_LAC_1099A_2020_FrVwng : IPrint {
		/// <summary>
		/// The name of the resource where the template for the form can be found.
		/// </summary>
		public const string RESOURCE_NAME = "c15f0ce9-a6a2-4807-abed-4cc9cce58ef4";

		/// <summary>The number of forms to be printed per page.</summary>
		public const int FORMS_PER_PAGE = 1;

		/// <summary>
		/// Extract the useful objects from a list, discarding those that are not related to the form.
		/// </summary>
		/// <param name="objects">The objects to parse.</param>
		/// <returns>Returns a list with the objects related to the form.</returns>
		public List<I_1099_A> ExtractOperableItems(List<object> objects) => objects.Where(q => typeof(I_1099_A).IsAssignableFrom(q.GetType())).Select(q => (I_1099_A)q).ToList();

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters) {
			List<I_1099_A> operableForms = ExtractOperableItems(forms);
			// No template work is done unless forms holds at least one I_1099_A.
			if (operableForms.Count == 0) {
				throw new Exception("No printable forms found");
			}

			List<List<FieldData>> transformedData = new();
			foreach (I_1099_A frm in operableForms) {
				// A null result from the as cast, for an I_1099_A that is not a _1099_A, makes the
				// ToFieldData call fail.
				_1099_A tempForm = frm as _1099_A;
				transformedData.Add(tempForm.ToFieldData());
			}

			// The OCR form kind repeats each form across its page; other kinds pack forms onto
			// pages in sequence.
			List<List<FieldData>> data = FillFormsData(transformedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OCRForm);

			Assembly asm = Assembly.GetExecutingAssembly();
			Stream template = asm.GetManifestResourceStream(RESOURCE_NAME);

			Generate gen = new(template, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.CMYK);

			foreach (List<FieldData> page in data) {
				gen.ApplyDataToPage(page);
			}

			// Save writes into the empty temporary file that GetTempFileName creates; the bytes
			// are loaded into memory so the file can be deleted.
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

			// SaveToFiles supplies the paths that Render prints using the pre-printed position and
			// size offsets.
			List<string> files = gen.SaveToFiles();

			Render rend = new(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			rend.PrintPdf();
		}

		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage) {

			List<List<FieldData>> newData = new();
			// Repeating branch: each form becomes one page whose fields appear
			// numberOfFormsPerPage times, and '#' names get copy numbers 1..N, so "Box#" becomes
			// "Box#1" here.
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
				// Packing branch: counter is the slot on the current page. At numberOfFormsPerPage
				// the page closes and counter drops to 0, then rises to 1 for the next form. With
				// 1 per page, 2 forms give two pages, each numbered 1.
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
				if (currentData.Count > 0) {
					newData.Add(currentData);
				}
			}

			return newData;
		}
	}
}
