/*
 * Reads a STRIP CSV export whose first row holds the column headers, then builds one web-site card
 * per data row by pairing each cell with the header in the same position. "Entry" sets the title,
 * and "Category" adds a label with a colour kept per category. "Note" sets the notes, and
 * "CategoryID" and "EntryID" are ignored. Any other header becomes one or more fields, with the
 * cell split on '|' and the header used as the string key for the field name. _labelIds and
 * _colors cache labels and colours for one import, and Reset clears them. Rows that throw are
 * logged and skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
	#region STRIPFormat

	public class STRIPFormat : ImportFormat
	{
		/// <summary>
		/// Category name to label id for this import.
		/// </summary>
		private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
		/// <summary>
		/// Category name to the colour taken from GetNextColor when its label was created.
		/// </summary>
		private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

		private const string NAME = "STRIP Password Manager";
		private const string DEFAULT_EXT = ".csv";

		private const string EXPORT_INSTRUCTION =
			"- Start STRIP Password Manager on your computer\r\n" +
			"- Enter your password and log in\r\n" +
			"- Select 'File' > 'Export' in the menu\r\n" +
			"- Save the resulting .CSV file";

		private static readonly string[] FIELD_NAMES = {"login_field", "password_field", "url_field"};

		public override string Name
		{
			get { return NAME; }
		}

		public override string DefaultExt
		{
			get { return DEFAULT_EXT; }
		}

		public override string ExportInstruction
		{
			get { return EXPORT_INSTRUCTION; }
		}

		public override void Reset()
		{
			D.Func();
			_labelIds.Clear();
			_colors.Clear();
		}

		public override void Convert(XDatabase database, Stream stream)
		{
			D.Func();
			using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
			{
				parser.TextFieldType = FieldType.Delimited;
				parser.Delimiters = new[] {","};
				// The header row is read once before the loop. For an empty file this returns
				// null, but EndOfData is then true, so AddLine is never called.
				string[] headerFields = parser.ReadFields();
				while (!parser.EndOfData)
				{
					try
					{
						string[] stripFields = parser.ReadFields();
						AddLine(database, headerFields, stripFields);
					}
					catch (Exception e)
					{
						D.Error(e);
					}
				}
			}
		}

		private void AddLine(XDatabase database, string[] stripHeaders, string[] stripFields)
		{
			D.Func();
			// Only positions present in both arrays are read: extra cells beyond the header are
			// dropped, and missing cells add nothing.
			int length = Math.Min(stripHeaders.Length, stripFields.Length);
			if (length > 0)
			{
				XCard.Builder builder = new XCard.Builder()
					.SetSymbol("web_site");
				for (int i = 0; i < length; i++)
				{
					string fieldHeader = stripHeaders[i];
					// Header names are compared case-sensitively.
					if (fieldHeader == "CategoryID" || fieldHeader == "EntryID")
					{
						// Skip
					}
					else if (fieldHeader == "Entry")
					{
						builder.SetTitle(stripFields[i]);
					}
					else if (fieldHeader == "Category")
					{
						if (!string.IsNullOrEmpty(stripFields[i]))
						{
							int labelId = AddLabel(database, stripFields[i]);
							// Use same color for all labels in a category
							builder.AddLabel(labelId).SetColor(GetCardColor(stripFields[i]));
						}
					}
					else if (fieldHeader == "Note")
					{
						if (!string.IsNullOrEmpty(stripFields[i]))
						{
							// Unescape '|' because on PC each note is on a separate pipe-separated line
							string notes = stripFields[i]
								.Replace("\\|", "pipe-symbol")
								.Replace("|", "\n")
								.Replace("pipe-symbol", "|");
							builder.SetNotes(notes);
						}
					}
					else if (!string.IsNullOrEmpty(stripFields[i]))
					{
						// Unescape '|' because on PC each field value is on a separate pipe-separated line
						string[] multiValues = stripFields[i]
							.Replace("\\|", "pipe-symbol")
							.Replace("|", "field-separator")
							.Replace("pipe-symbol", "|")
							.Split(new[] {"field-separator"}, StringSplitOptions.RemoveEmptyEntries);
						foreach (string value in multiValues)
						{
							// The raw header is both the string key for the field name and the
							// input to GuessFieldType.
							builder.AddField(StringModel.GetString(fieldHeader), value, GuessFieldType(fieldHeader));
						}
					}
				}
				builder.ResetUseWebsiteIcon();
				AddToDatabase(database, builder.Build());
			}
		}

		/// <summary>
		/// Returns the cached id for a known category, or adds the label, caches its id and assigns
		/// it a colour. A null or empty name gives 0.
		/// </summary>
		private int AddLabel(XDatabase database, string name)
		{
			D.Func();
			if (string.IsNullOrEmpty(name))
			{
				return 0;
			}
			int labelId;
			if (!_labelIds.ContainsKey(name))
			{
				XLabel label = new XLabel.Builder()
					.SetName(name)
					.Build();
				labelId = AddToDatabase(database, label);
				_labelIds.Add(name, labelId);
				_colors.Add(name, GetNextColor());
			}
			else
			{
				labelId = _labelIds[name];
			}
			return labelId;
		}

		/// <summary>
		/// All cards in a same label have the same color
		/// </summary>
		/// <param name="labelName">Label name</param>
		/// <returns>Card color</returns>
		private string GetCardColor(string labelName)
		{
			if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
			{
				return _colors[labelName];
			}
			// Fallback for names that have no stored colour.
			return "dark_green";
		}
	}

	#endregion
}
