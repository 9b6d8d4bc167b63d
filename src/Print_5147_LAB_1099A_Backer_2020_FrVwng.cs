/*
 * Fills an embedded 1099-A PDF template with form data, and either returns the filled PDF as an
 * in-memory stream or sends it to a printer. Both public methods follow the same path. They keep
 * only I_1099_A items and turn each one into a FieldData list. FillFormsData then groups those
 * lists into pages, and each page is applied to a Generate built from the template. PrintToPDF
 * saves through a temporary file and deletes it, while Print passes Generate's saved files to
 * Render.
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

	[FormType( "1099-A" )]
	[FormYear(2020)]
	[Print("5147_LAB-1099A-Backer-2020-FrVwng.pdf")]
	public class Print_5147_LAB_1099A_Backer_2020_FrVwng : IPrint {
		/// <summary>
		/// The name of the resource where the template for the form can be found.
		/// </summary>
		public const string RESOURCE_NAME = "4e8af931-c6df-4e5d-a941-ab6599a510b1";

		/// <summary>The number of forms to be printed per page.</summary>
		public const int FORMS_PER_PAGE = 1;

		/// <summary>
		/// Extract the useful objects from a list, discarding those that are not related to the form.
		/// </summary>
		/// <param name="objects">The objects to parse.</param>
		/// <returns>Returns a list with the objects related to the form.</returns>
		public List<I_1099_A> ExtractOperableItems(List<object> objects) =>  objects.Where(q => typeof(I_1099_A ).IsAssignableFrom(q.GetType())).Select(q => (I_1099_A )q).ToList( );

		public Stream PrintToPDF(List<object> forms, PrintParameters parameters) {
			List<I_1099_A> operableForms = ExtractOperableItems(forms);
			if (operableForms.Count == 0) {
				throw new Exception("No printable forms found");
			}

			List<List<FieldData>> transformedData = new List<List<FieldData>>();
			foreach (I_1099_A frm in operableForms) {
				// Each item must be a _1099_A instance; for any other I_1099_A the as cast yields
				// null and the ToFieldData call fails.
				_1099_A tempForm = frm as _1099_A;
				transformedData.Add(tempForm.ToFieldData());
			}

			// An OCR form kind selects the repeating branch of FillFormsData, and any other kind
			// selects the packing branch.
			List<List<FieldData>> data = FillFormsData(transformedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OCRForm);

			Assembly asm = Assembly.GetExecutingAssembly();
			Stream template = asm.GetManifestResourceStream(RESOURCE_NAME);

			Generate gen = new(template, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.CMYK);

			foreach (List<FieldData> page in data) {
				gen.ApplyDataToPage(page);
			}

			// GetTempFileName creates an empty file for Save to write; its bytes are copied into
			// memory so the file can be deleted before returning.
			string tempfile   = Path.GetTempFileName( );
			gen.Save(tempfile);
			MemoryStream result = new( File.ReadAllBytes(tempfile) );
			result.Position = 0;
			File.Delete(tempfile);

			return result;
		}


		public void Print(List<object> forms, PrintParameters parameters) {
			List<I_1099_A> operableForms = ExtractOperableItems(forms);
			if (operableForms.Count == 0) {
				throw new Exception("No printable forms found");
			}

			List<List<FieldData>> transformedData = new List<List<FieldData>>();
			foreach (I_1099_A frm in operableForms) {
				_1099_A tempForm = frm as _1099_A;
				transformedData.Add(tempForm.ToFieldData());
			}

			List<List<FieldData>> data = FillFormsData(transformedData, FORMS_PER_PAGE, parameters.FormKind == PrintParameters.FormKindEnum.OCRForm );

			Assembly   asm = Assembly.GetExecutingAssembly( );
			Stream template = asm.GetManifestResourceStream(RESOURCE_NAME);

			Generate gen = new(template, parameters.IsDraft, parameters.PrintType == PrintParameters.PrintTypeEnum.CMYK);

			foreach (List<FieldData> page in data) {
				gen.ApplyDataToPage(page);
			}

			List<string> files = gen.SaveToFiles();

			Render rend = new(files, parameters.PrePrintedOffset, parameters.PrePrintedSizeOffset);
			rend.PrintPdf( );
		}

		/// <summary>
		/// Works on clones of each field and appends a slot or copy number to every name containing
		/// '#'.
		/// </summary>
		private List<List<FieldData>> FillFormsData(List<List<FieldData>> data, int numberOfFormsPerPage, bool sameRecipientPerPage) {

			List<List<FieldData>> newData = new();
			// Repeating branch: each form gets its own page, with its fields written
			// numberOfFormsPerPage times as copies 1..N, so with 1 a field named "Box#" becomes
			// "Box#1".
			if (sameRecipientPerPage) {
				foreach (List<FieldData> tempData in data) {
					List<FieldData> currentData = new();
					for (int counter = 1; counter <= numberOfFormsPerPage; counter++) {
						foreach (FieldData field in tempData) {
							FieldData fieldCopy = field.Clone( );

							if (fieldCopy.Name.Contains("#")) {
								fieldCopy.Name += counter;
							}
							currentData.Add(fieldCopy);
						}
					}
					newData.Add(currentData);
				}
			} else {
				// Packing branch: counter is the form's slot on the current page. When it reaches
				// numberOfFormsPerPage the page is closed and counter is set to 0, so the
				// increment below starts the next page at 1. For example, 3 forms at 2 per page
				// give pages with slots [1,2] and [1], and the partial last page is added after
				// the loop.
				int               counter = 1;
				List<FieldData> currentData = new();
				foreach (List<FieldData> tempData in data) {
					foreach (FieldData field in tempData) {
						FieldData fieldCopy = field.Clone( );
						if (fieldCopy.Name.Contains("#")) {
							fieldCopy.Name += counter;
						}
						currentData.Add(fieldCopy);
					}
					if (counter >= numberOfFormsPerPage) {
						newData.Add(currentData);
						counter     = 0;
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
