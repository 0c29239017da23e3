/*
 * Reads a Passpack CSV export row by row and turns each row with at least seven columns into a
 * web-site card with user ID, password, link and email fields, the notes column as notes, and one
 * label per tag. Labels are created in the database the first time a tag name appears, and their
 * ids are cached in _labelIds so later rows reuse them. Reset empties that cache before a new
 * import. A row that throws while being read or added is logged and the loop moves on to the next
 * row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
	#region PasspackFormat

	public class PasspackFormat : ImportFormat
	{
		/// <summary>
		/// Tag name to the id returned when its label was added during this import. The default
		/// string comparer is case-sensitive, so "Work" and "work" become two labels.
		/// </summary>
		private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

		private const string NAME = "Passpack";
		private const string DEFAULT_EXT = ".csv";

		private const string EXPORT_INSTRUCTION =
			"- Open your Passpack account in a browser\r\n" +
			"- Click on 'Tools' in the top-right menu\r\n" +
			"- Then click 'Export'\r\n" +
			"- Keep all default export settings and press 'Continue'\r\n" +
			"- Then press 'Save To Disk' button";

		/// <summary>
		/// Column positions in a Passpack row. AddLine only reads rows with more than six fields,
		/// so the highest index, 6, is always in range.
		/// </summary>
		private const int NAME_INDEX = 0;
		private const int USER_ID_INDEX = 1;
		private const int PASSWORD_INDEX = 2;
		private const int LINK_INDEX = 3;
		private const int TAGS_INDEX = 4;
		private const int NOTES_INDEX = 5;
		private const int EMAIL_INDEX = 6;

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
		}

		public override void Convert(XDatabase database, Stream stream)
		{
			D.Func();
			using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
			{
				parser.TextFieldType = FieldType.Delimited;
				// Quoted fields may contain commas, because TextFieldParser treats quotes as field
				// enclosures by default.
				parser.Delimiters = new[] {","};

				while (!parser.EndOfData)
				{
					// The try sits inside the loop so one bad row is logged without ending the
					// import.
					try
					{
						string[] ppFields = parser.ReadFields();
						AddLine(database, ppFields);
					}
					catch (Exception e)
					{
						D.Error(e);
					}
				}
			}
		}

		private void AddLine(XDatabase database, string[] ppFields)
		{
			D.Func();
			// Rows with six or fewer fields are dropped without logging.
			if (ppFields.Length > 6)
			{
				XCard.Builder cardBuilder = new XCard.Builder()
						.SetTitle(ppFields[NAME_INDEX])
						.SetSymbol("web_site")
						.SetNotes(ppFields[NOTES_INDEX])
					;
				cardBuilder.AddField("User ID", ppFields[USER_ID_INDEX], "login");
				cardBuilder.AddField("Password", ppFields[PASSWORD_INDEX], "password");
				cardBuilder.AddField("Link", ppFields[LINK_INDEX], "website");
				cardBuilder.AddField("Email", ppFields[EMAIL_INDEX], "email");
				if (!string.IsNullOrEmpty(ppFields[TAGS_INDEX]))
				{
					// The tags cell is split on both commas and spaces, with empty pieces removed,
					// so "work, home pc" gives the three labels "work", "home" and "pc".
					string[] tags = ppFields[TAGS_INDEX].Split(new[] {',', ' '}, StringSplitOptions.RemoveEmptyEntries);
					for (int i = 0; i < tags.Length; i++)
					{
						int labelId = AddLabel(database, tags[i]);
						if (labelId != 0)
						{
							cardBuilder.AddLabel(labelId);
						}
					}
				}
				AddToDatabase(database, cardBuilder.Build());
			}
		}

		/// <summary>
		/// Returns the cached id for a known tag, or adds a new label through AddToDatabase and
		/// caches the id it returns. A null or empty name gives 0, which callers treat as no label.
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
			}
			else
			{
				labelId = _labelIds[name];
			}
			return labelId;
		}
	}

	#endregion
}
