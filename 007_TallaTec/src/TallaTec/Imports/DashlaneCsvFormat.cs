/*
 * Imports CSV files from a multi-file export. Convert runs once for each selected file, and the
 * file name sets the label, symbol and note type. Files whose names contain "personalinfo" are
 * skipped entirely. In the other files, the first row is taken as headers and every later row
 * becomes one card through AddLine. A row that throws is caught so that the remaining rows still
 * import.
 */
using TallaTec.Database.Xml;
using TallaTec.Imports;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace TallaTec.Imports
{
	class DashlaneCsvFormat : ImportFormatEx
	{
		private const string NAME = "Dashlane (.csv) - recommended";
		private const string DEFAULT_EXT = ".csv";

		private const string EXPORT_INSTRUCTION =
			"- Log into your account on dashlane.com\r\n" +
			"- Select 'My account' > 'Settings' > 'Export Data'\r\n" +
			"- Press 'Export to CSV' button\r\n" +
			"- Save the resulting zip file\r\n" +
			"- Exract all CSV files from this zip archive\r\n\r\n" +
			"Note: Select all the CSV files on the next step (press-and-hold Ctrl + left mouse click)";

		/// <summary>
		/// Overrides the guessed field type for these exact raw header names.
		/// </summary>
		private static readonly Dictionary<string, string> TYPE_HINTS = new Dictionary<string, string>
		{
			{ "issue_date", "date" },
			{ "expiration_date", "expiry" },
			{ "code", "pin" },
		};

		/// <summary>
		/// Autofill hints keyed by raw header name, passed to AddField together with the field.
		/// </summary>
		private static readonly Dictionary<string, string> AUTOFILL_HINTS = new Dictionary<string, string>
		{
			{ "account_holder", "cc-name" },
			{ "cc_number", "cc-number" },
			{ "expiration_month", "cc-name" },
			{ "expiration_year", "cc-name" },
			{ "code", "cc-csc" },
		};

		/// <summary>
		/// Symbol lookup keyed by parts of the lowercased file name.
		/// </summary>
		private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
		{
			{ "ids", "user" },
			{ "credentials", "web_site" },
			{ "securenotes", "note" },
			{ "payments", "credit_card" },
		};

		public override string Name => NAME;

		public override string DefaultExt => DEFAULT_EXT;

		/// <summary>
		/// Lets the user pick several CSV files at once, matching the instruction to select all
		/// extracted files.
		/// </summary>
		public override bool Multiselect => true;

		public override string ExportInstruction => EXPORT_INSTRUCTION;

		public override void Convert(XDatabase database, Stream stream, string fileName)
		{
			D.Func();

			if (fileName.ToLower().Contains("personalinfo"))
			{
				return;
			}

			using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
			{
				parser.TextFieldType = FieldType.Delimited;
				parser.Delimiters = new string[] { "," };

				// The first row is the header row; every later row is matched to it by column
				// position.
				string[] headers = parser.ReadFields();

				while (!parser.EndOfData)
				{
					try
					{
						string[] fields = parser.ReadFields();
						AddLine(database, headers, fields, fileName);
					}
					catch (Exception x)
					{
						D.Error(x);
					}
				}
			}
		}

		/// <summary>
		/// The label comes from the file name, so every row of one file shares the same label and
		/// colour. For example, "credentials.csv" becomes the label "Credentials.csv".
		/// </summary>
		private void AddLine(XDatabase database, string[] dHeaders, string[] dFields, string fileName)
		{
			D.Func();

			var label = SanitizeText(fileName);
			var labelId = AddLabel(database, label);

			// Only the columns present in both headers and the row are read, so short or over-long
			// rows cannot index past either array.
			var alen = Math.Min(dHeaders.Length, dFields.Length);
			var builder = new XCard.Builder().AddLabel(labelId).SetSymbol(GetCardSymbol(fileName.ToLower(), SYMBOLS, false)).SetColor(GetCardColor(label)).ResetUseWebsiteIcon();

			if (fileName.ToLower().Contains("securenotes"))
			{
				builder.SetType("note");
			}

			// Expiry month and year arrive in separate columns. AddMonthYearField is tried after
			// each one but only adds the field once both parsed values are above zero.
			int expMonth = 0, expYear = 0;

			for (int i = 0; i < alen; i++)
			{
				if (string.IsNullOrEmpty(dFields[i])) continue;
				// The "title" and "type" columns both set the title, so whichever comes later in
				// the row wins.
				if (dHeaders[i] == "note") builder.SetNotes(dFields[i]);
				else if (dHeaders[i] == "title") builder.SetTitle(dFields[i]);
				else if (dHeaders[i] == "type") builder.SetTitle(SanitizeText(dFields[i]));
				else if (dHeaders[i] == "category")
				{
					// A category value adds a second label alongside the file-name label.
					labelId = AddLabel(database, dFields[i]);
					builder.AddLabel(labelId);
				}
				else if (dHeaders[i] == "expiration_month")
				{
					// Expiration month and year come as separate fields
					if (!string.IsNullOrEmpty(dFields[i]))
					{
						// A value that fails to parse leaves 0, so no expiry field is added.
						int.TryParse(dFields[i], out expMonth);
						AddMonthYearField(builder, expMonth, expYear);
					}
				}
				else if (dHeaders[i] == "expiration_year")
				{
					// Expiration month and year come as separate fields
					if (!string.IsNullOrEmpty(dFields[i]))
					{
						int.TryParse(dFields[i], out expYear);
						AddMonthYearField(builder, expMonth, expYear);
					}
				}
				else
				{
					// Any other column becomes a field. For example, the header "cc_number"
					// becomes the field name "Cc number".
					var fieldName = SanitizeText(dHeaders[i]);
					var fType = GuessFieldType(fieldName);
					if (TYPE_HINTS.ContainsKey(dHeaders[i])) fType = TYPE_HINTS[dHeaders[i]];

					string autofillHint = null;
					if (AUTOFILL_HINTS.ContainsKey(dHeaders[i])) autofillHint = AUTOFILL_HINTS[dHeaders[i]];

					builder.AddField(fieldName, dFields[i], fType, autofillHint);
				}
			}

			AddToDatabase(database, builder.Build());
		}

		/// <summary>
		/// Formats the expiry as a two-digit month and the full year, so month 3 and year 2027 give
		/// "03/2027".
		/// </summary>
		private void AddMonthYearField(XCard.Builder b, int expMonth, int expYear)
		{
			if (expMonth > 0 && expYear > 0)
			{
				b.AddField(Strings.StringModel.GetString("expires_field"), $"{expMonth:D2}/{expYear}", "expiry", "cc-exp");
			}
		}

		/// <summary>
		/// Replaces underscores with spaces and uppercases only the first character, leaving the
		/// rest unchanged; an empty result is returned as is.
		/// </summary>
		private string SanitizeText(string text)
		{
			var sanitized = text.Replace("_", " ");
			if (string.IsNullOrEmpty(sanitized)) return sanitized;
			return sanitized.Substring(0, 1).ToUpper() + sanitized.Substring(1);
		}
	}
}
