/*
 * Reads a tab-separated S10 Password Vault export and adds one card per website in each row with
 * at least five columns, because a row can list several websites joined by '•'. The title column
 * may hold "Folder\Title": the folder becomes a label, and every card in that folder gets the
 * colour picked for it when its label was first created. _labelIds and _colors cache both for the
 * whole import, and Reset clears them. A row that throws is logged and skipped.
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
	#region S10PasswordVaultFormat

	public class S10PasswordVaultFormat : ImportFormat
	{
		/// <summary>
		/// Folder name to label id for this import.
		/// </summary>
		private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
		/// <summary>
		/// Folder name to the card colour taken from GetNextColor when that folder's label was
		/// created.
		/// </summary>
		private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

		private const string NAME = "S10 Password Vault";
		private const string DEFAULT_EXT = ".tsv";

		private const string EXPORT_INSTRUCTION =
			"- Start S10 Password Vault app on your computer\r\n" +
			"- Enter your password and log in\r\n" +
			"- Select 'Tools' > 'Export Accounts...' in the menu\r\n" +
			"- Export the resulting .TSV file";

		private const int TITLE_INDEX = 0;
		private const int LOGIN_INDEX = 1;
		private const int PASSWORD_INDEX = 2;
		private const int WEBSITE_INDEX = 3;
		/// <summary>
		/// The notes column is optional: a five-column row passes AddLine's check, so NOTES_INDEX
		/// is checked against the row length before use.
		/// </summary>
		private const int NOTES_INDEX = 5;

		// S10 separator character for multi-valued entries
		private const char EOL = '•';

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
				// Tab is the only delimiter, so commas and spaces stay inside fields.
				parser.Delimiters = new[] {"\t"};

				while (!parser.EndOfData)
				{
					try
					{
						string[] s10Fields = parser.ReadFields();
						AddLine(database, s10Fields);
					}
					catch (Exception e)
					{
						D.Error(e);
					}
				}
			}
		}

		private void AddLine(XDatabase database, string[] s10Fields)
		{
			D.Func();
			// Five columns guarantee that the title, login, password and website indices are
			// valid.
			if (s10Fields.Length >= 5)
			{
				// Websites are separated by EOL
				string[] websites = s10Fields[WEBSITE_INDEX].Split(new[] {EOL}, StringSplitOptions.RemoveEmptyEntries);
				// A row with no website still gets one card, with an empty URL field.
				if (websites.Length == 0)
				{
					websites = new[] { string.Empty };
				}
				foreach (string website in websites)
				{
					// Add a card for each website
					string labelName = null;
					string cardTitle;
					// S10 Password Vault uses a single column for card title and folder name
					string[] s10TitleAndName = s10Fields[TITLE_INDEX].Split(new[] { '\\' }, 2);
					if (s10TitleAndName.Length == 2)
					{
						labelName = s10TitleAndName[0];
						cardTitle = s10TitleAndName[1];
					}
					else
					{
						cardTitle = s10TitleAndName[0];
					}
					XCard.Builder cardBuilder = new XCard.Builder()
						.SetTitle(cardTitle)
						.SetSymbol("web_site");
					cardBuilder.AddField(StringModel.GetString("login_field"), s10Fields[LOGIN_INDEX], "login");
					cardBuilder.AddField(StringModel.GetString("password_field"), s10Fields[PASSWORD_INDEX], "password");
					// In S10 each website is followed by a space and some information
					string[] urlParts = website.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					string urlValue = urlParts.Length > 0 ? urlParts[0] : string.Empty;
					cardBuilder.AddField(StringModel.GetString("url_field"), urlValue, "website");
					// Unescape '•' because on PC each note is on a separate line
					string notes = s10Fields.Length > NOTES_INDEX ? s10Fields[NOTES_INDEX].Replace(EOL, '\n') : null;
					cardBuilder.SetNotes(notes);
					if (!string.IsNullOrEmpty(labelName))
					{
						// Because the name is not empty, AddLabel adds or finds the label and its
						// colour, so GetCardColor finds the stored colour.
						int labelId = AddLabel(database, labelName);
						// Use same color for all labels in a category
						cardBuilder.AddLabel(labelId).SetColor(GetCardColor(labelName));
					}
					cardBuilder.ResetUseWebsiteIcon();
					AddToDatabase(database, cardBuilder.Build());
				}
			}
		}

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
				// The colour is fixed once per folder. Because of the ContainsKey check above, Add
				// never sees a duplicate name.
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
