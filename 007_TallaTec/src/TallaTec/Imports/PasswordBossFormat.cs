/*
 * Loads a whole Password Boss JSON export into the model classes below with Json.NET and adds one
 * card per item. Each card takes its title and URL from the item, a symbol looked up from its type
 * in SYMBOLS, a colour, and labels from its tags. The identifiers dictionary supplies the rest:
 * "notes" becomes the card notes, keys in SERVICE_KEYS are dropped, other string values become
 * fields named by GetFieldName, and the "custom_fields" array adds more fields. An item whose
 * identifiers give no field at all is stored with the "note" type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
	#region Password Boss Json models
	/// <summary>
	/// Top-level export object; only the item list is read here.
	/// </summary>
	public class PasswordBossRoot
	{
		public List<PasswordBossCard> items;
	}

	/// <summary>
	/// One exported item. Json.NET fills these public fields by matching them to the JSON key
	/// names, so renaming a field stops it from being filled.
	/// </summary>
	public class PasswordBossCard
	{
		public string name;
		public string secure_item_type_name;
		public string color;
		public string type;
		public string login_url;
		public string subtitle;
		/// <summary>
		/// Declared as object, so Json.NET stores JSON strings as string values and arrays as
		/// JArray; AddCard depends on both.
		/// </summary>
		public Dictionary<string, Object> identifiers;
		public string folder;
		public List<string> tags;
	}

	/// <summary>
	/// One entry of an item's "custom_fields" array.
	/// </summary>
	public class PasswordBossField
	{
		public string name;
		public string value;
		public string type;
	}
	#endregion

	#region PasswordBossFormat
	public class PasswordBossFormat : ImportFormatEx
	{
		/// <summary>
		/// Item type to card symbol. Lookup is case-sensitive, and types not listed keep the
		/// builder's default symbol.
		/// </summary>
		private readonly Dictionary<String, string> SYMBOLS = new Dictionary<string, string>
		{
			{ "CreditCard", "credit_card" },
			{ "Bank", "bank" },
			{ "PhoneNumber", "phone" },
			{ "Address", "house" },
			{ "Names", "user" },
			{ "Email", "email" },
			{ "DriverLicense", "user" },
			{ "GenericNote", "note" }
		};


		/// <summary>
		/// Identifier keys that are never turned into card fields.
		/// </summary>
		private static readonly string[] SERVICE_KEYS =
		{
			"ignoreItemInSecurityScore",
			"password_visible_recipient",
			"password_age",
			"windows_application",
			"remote_connection"
		};

		private const string NAME = "Password Boss";
		private const string DEFAULT_EXT = ".json";

		private const string EXPORT_INSTRUCTION =
			"- Start Password Boss app on your computer\r\n" +
			"- Enter your password and log in\r\n" +
			"- Select 'File' > 'Export data' > 'Password Boss JSON - not encrypted'\r\n" +
			"- Save the resulting JSON file";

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

		public override void Convert(XDatabase database, Stream stream)
		{
			D.Func();
			// The whole file is read into memory before parsing. Closing the reader also closes
			// the stream it wraps.
			StreamReader sr = new StreamReader(stream, Encoding.UTF8);
			string source = sr.ReadToEnd();
			sr.Close();

			PasswordBossRoot pbRoot = JsonConvert.DeserializeObject<PasswordBossRoot>(source);
			// An empty file deserializes to null, and a root without "items" leaves the list null;
			// both import nothing.
			if (pbRoot != null && pbRoot.items != null)
			{
				foreach (PasswordBossCard pbcard in pbRoot.items)
				{
					AddCard(database, pbcard);
				}
			}
		}

		private void AddCard(XDatabase database, PasswordBossCard pbCard)
		{
			D.Func();
			XCard.Builder builder = new XCard.Builder()
				.SetTitle(pbCard.name);
			if (!string.IsNullOrEmpty(pbCard.login_url))
			{
				builder.AddField(StringModel.GetString("url_field"), pbCard.login_url, "website");
			}
			string symbol;
			if (pbCard.type != null && SYMBOLS.TryGetValue(pbCard.type, out symbol))
			{
				builder.SetSymbol(symbol).ResetUseWebsiteIcon();
			}
			if (pbCard.tags != null)
			{
				foreach (string tag in pbCard.tags)
				{
					int labelId = AddLabel(database, tag);
					if (labelId != 0)
					{
						builder.AddLabel(labelId);
					}
				}
			}
			if (!string.IsNullOrEmpty(pbCard.color))
			{
				// A colour such as "#FF8800" becomes "0xff8800".
				string color = pbCard.color.ToLower().Replace("#", "0x");
				builder.SetColor(color).ResetUseWebsiteIcon();
			}
			if (pbCard.identifiers != null)
			{
				bool foundFields = false;
				foreach (string key in pbCard.identifiers.Keys)
				{
					// Only string values pass this test. Numbers, booleans and the custom_fields
					// array are skipped here.
					if (pbCard.identifiers[key] is string value)
					{
						if (key == "notes")
						{
							builder.SetNotes(value);
						}
						else if (Array.IndexOf(SERVICE_KEYS, key) == -1)
						{
							string fieldName = GetFieldName(key);
							builder.AddField(fieldName, value, GuessFieldType(fieldName));
							foundFields = true;
						}
					}
				}
				// When present, custom_fields holds a JArray. Each element is turned back into
				// JSON text and deserialized into a PasswordBossField. Elements without a name are
				// skipped.
				pbCard.identifiers.TryGetValue("custom_fields", out object custom);
				if (custom != null)
				{
					JArray customArray = custom as JArray;
					foreach (JToken customItem in customArray)
					{
						PasswordBossField field = JsonConvert.DeserializeObject<PasswordBossField>(customItem.ToString());
						if (field != null && !string.IsNullOrEmpty(field.name))
						{
							// A declared "password" type is kept; any other field gets the type
							// GuessFieldType derives from its name.
							string type = field.type == "password" ? "password" : GuessFieldType(field.name);
							builder.AddField(field.name, field.value, type);
							foundFields = true;
						}
					}
				}
				// This check runs only when identifiers exist, so items without identifiers keep
				// the builder's default type.
				if (!foundFields)
				{
					builder.SetType("note");
				}
			}
			AddToDatabase(database, builder.Build());
		}

		/// <summary>
		/// Turns a key into a display name: the first letter is upper-cased, '_' becomes a space,
		/// and a space is put before an upper-case letter that follows a non-upper-case one.
		/// "card_number" gives "Card number", "accountNumber" gives "Account Number", and "PIN"
		/// stays "PIN".
		/// </summary>
		private string GetFieldName(string key)
		{
			StringBuilder sb = new StringBuilder();
			char last = 'x';
			// First letter is always upper
			for (int i = 0; i < key.Length; i++)
			{
				char c = key[i];
				if (i == 0)
				{
					sb.Append(Char.ToUpper(c));
				}
				else if (c == '_')
				{
					// Replace '_' to ' '
					sb.Append(' ');
				}
				else if (Char.IsUpper(c) && !Char.IsUpper(last))
				{
					// Add ' ' before new uppercase letter
					sb.Append(' ').Append(c);
				}
				else
				{
					// Append normal letters
					sb.Append(c);
				}
				last = c;
			}
			return sb.ToString();
		}
	}
	#endregion
}
