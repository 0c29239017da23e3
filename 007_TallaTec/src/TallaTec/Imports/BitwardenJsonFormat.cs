/*
 * Reads a JSON vault export and turns each exported item into a card in the target XDatabase.
 * Convert reads the whole stream and deserializes it into the nested Bitwarden* types. It
 * registers folders first, so each folder becomes a label and its id is kept in _folders. It then
 * builds one card per item, mapping login, card, identity and custom fields, and colours and
 * labels the card when its folderId matches a known folder. Reset must run between imports so
 * folder ids from an earlier file are not reused.
 */
using Newtonsoft.Json;
using TallaTec.Database.Xml;
using TallaTec.Imports;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TallaTec.Imports
{
	public class BitwardenJsonFormat : ImportFormatEx
	{
		private const string NAME = "Bitwarden (.json) - recommended";
		private const string DEFAULT_EXT = ".json";

		private const string EXPORT_INSTRUCTION =
			"- Start Bitwarden app on a computer\r\n" +
			"- Enter your password and log in\r\n" +
			"- Select 'File' > 'Export Vault' in the menu\r\n" +
			"- Select '.json' File Format\r\n" +
			"- Save the resulting CSV file\r\n\r\n" +
			"Note: You can also export your data from https://vault.bitwarden.com";

		public override string Name => NAME;

		public override string DefaultExt => DEFAULT_EXT;

		public override string ExportInstruction => EXPORT_INSTRUCTION;

		/// <summary>
		/// Besides the base state, clears the folder-id map so a later import cannot attach cards
		/// to labels from an earlier file.
		/// </summary>
		public override void Reset()
		{
			D.Func();

			base.Reset();
			_folders.Clear();
		}

		/// <summary>
		/// Folders must be added before items, because AddItem resolves folderId only through the
		/// _folders entries that AddFolder creates.
		/// </summary>
		public override void Convert(XDatabase database, Stream stream)
		{
			D.Func();

			// The whole stream is read as UTF-8 into one string before parsing, so memory use
			// grows with the size of the export.
			var sr = new StreamReader(stream, Encoding.UTF8);
			string json = sr.ReadToEnd();
			sr.Close();

			var root = JsonConvert.DeserializeObject<BitwardenRoot>(json);

			// When the JSON deserializes to null, nothing is added; a missing folders or items
			// list is skipped on its own.
			if (root != null)
			{
				if (root.folders != null) {
					foreach (var folder in root.folders) {
						AddFolder(database, folder);
					}
				}

				if (root.items != null) {
					foreach (var item in root.items) {
						AddItem(database, item);
					}
				}
			}
		}

		/// <summary>
		/// Folders without a name or id are ignored, so items pointing at them get no label. A
		/// repeated folder id makes Dictionary.Add throw, which ends Convert.
		/// </summary>
		private void AddFolder(XDatabase database, BitwardenFolder bwFolder)
		{
			D.Func();

			if (bwFolder != null && !string.IsNullOrEmpty(bwFolder.name) && !string.IsNullOrEmpty(bwFolder.id)) {
				var labelId = AddLabel(database, bwFolder.name);
				_folders.Add(bwFolder.id, labelId);
			}
		}

		/// <summary>
		/// Builds one card per item. Login username, password and TOTP are always added when a
		/// login exists, and each non-empty URI becomes its own website field.
		/// </summary>
		private void AddItem(XDatabase database, BitwardenItem bwItem)
		{
			D.Func();

			var builder = new XCard.Builder();
			builder.SetTitle(bwItem.name);
			builder.SetHasStar(bwItem.favorite);
			builder.SetSymbol(GetCardSymbol(bwItem)).SetUseWebsiteIcon();
			builder.SetNotes(bwItem.notes);

			if (bwItem.login != null)
			{
				builder.AddField(Strings.StringModel.GetString("login_field"), bwItem.login.username, "login");
				builder.AddField(Strings.StringModel.GetString("password_field"), bwItem.login.password, "password");
				builder.AddField(Strings.StringModel.GetString("one_time_password_field"), bwItem.login.totp, "one_time_password");

				if (bwItem.login.uris != null)
				{
					foreach (var uri in bwItem.login.uris)
					{
						if (!string.IsNullOrEmpty(uri.uri))
						{
							builder.AddField(Strings.StringModel.GetString("url_field"), uri.uri, "website");
						}
					}
				}
			}

			AddFields(builder, bwItem.card);
			AddFields(builder, bwItem.identity);

			if (bwItem.fields != null) {
				foreach (var field in bwItem.fields) {
					var fType = GetFieldType(field);
					builder.AddField(field.name, field.value, fType);
				}
			}

			// A folder id that was never registered leaves the card unlabelled and keeps the
			// website icon set above.
			if (!string.IsNullOrEmpty(bwItem.folderId) && _folders.ContainsKey(bwItem.folderId))
			{
				var labelId = _folders[bwItem.folderId];
				// Finds the label name for labelId by a reverse search of _labelIds, so the card
				// colour is derived from the folder's name.
				var color = GetCardColor(_labelIds.FirstOrDefault(pair => pair.Value == labelId).Key);
				builder.SetColor(color).ResetUseWebsiteIcon();
				builder.AddLabel(labelId);
			}

			AddToDatabase(database, builder.Build());
		}

		/// <summary>
		/// Turns each key of a card or identity dictionary into a readable field name and guesses
		/// the field type from that name.
		/// </summary>
		private void AddFields(XCard.Builder b, Dictionary<string, string> fields)
		{
			if (fields != null) {
				foreach (var key in fields.Keys) {
					var value = fields[key];
					var fieldName = GetFieldName(key);
					var fType = GuessFieldType(fieldName);

					b.AddField(fieldName, value, fType);
				}
			}
		}
	
		/// <summary>
		/// Capitalises the first character and inserts a space before an uppercase letter that
		/// follows a non-uppercase one. For example, "licenseNumber" becomes "License Number",
		/// while "SSN" stays "SSN". An empty name gives an empty string.
		/// </summary>
		private string GetFieldName(string bwName)
		{
			var fieldName = new StringBuilder();
			bool wasLowerLetter = false;
			for (int i = 0; i < bwName.Length; i++)
			{
				var ch = bwName[i];
				if (i == 0) ch = char.ToUpper(ch);
				if (char.IsUpper(ch) && wasLowerLetter) fieldName.Append(' ');
				fieldName.Append(ch);
				wasLowerLetter = !char.IsUpper(ch);
			}
			
			return fieldName.ToString();
		}

		/// <summary>
		/// Only type 1 maps to a password field; 0, 2 and any other value become plain text.
		/// </summary>
		private string GetFieldType(BitwardenItemField bwField)
		{
			switch (bwField.type)
			{
				case 1:
					return "password";
				case 0:
				case 2:
				default:
					return "text";
			}
		}

		/// <summary>
		/// Checks in a fixed order, so an item that has both identity and login data gets the
		/// "user" symbol.
		/// </summary>
		private string GetCardSymbol(BitwardenItem bwItem)
		{
			if (bwItem.identity != null) return "user";
			if (bwItem.card != null) return "credit_card";
			if (bwItem.login != null) return "web_site";
			return "default";
		}

		/// <summary>
		/// Maps an exported folder id to the label id created for it. It is filled by AddFolder and
		/// read by AddItem.
		/// </summary>
		private readonly Dictionary<string, int> _folders = new Dictionary<string, int>();

		/// <summary>
		/// These field names mirror the keys in the exported JSON so that JsonConvert can bind
		/// them.
		/// </summary>
		public class BitwardenRoot
		{
			public List<BitwardenFolder> folders { get; set; }
			public List<BitwardenItem> items { get; set; }
		}

		public class BitwardenFolder
		{
			public string id;
			public string name;
		}

		public class BitwardenItem
		{
			public string id;
			public string folderId;
			public int type;
			public string name;
			public string notes;
			public bool favorite;
			public List<BitwardenItemField> fields;
			public BitwardenLogin login;
			public Dictionary<string, string> identity;
			public Dictionary<string, string> card;
		}

		public class BitwardenItemField
		{
			public string name;
			public string value;
			public int type;
		}

		public class BitwardenLogin
		{
			public List<BitwardenUri> uris;
			public string username;
			public string password;
			public string totp;
		}

		public class BitwardenUri
		{
			public string uri;
		}
	}
}
