/*
 * Imports a SafeWallet 3.x XML export. The text is first cleaned of certain character references,
 * then deserialized into SafeWallet3Root, and the folder tree is walked depth first from the root
 * vault. Every folder below the root adds a label for its caption, and the cards and logins inside
 * it receive the labels of all folders on their path. Each folder draws one color for its own
 * cards and logins, while a websites group draws another and labels its logins only with the group
 * caption. Typed field arrays map to fixed field types, and compact date values are rewritten as
 * short dates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
	#region Models

	/// <summary>
	/// One field: the Caption attribute becomes the field name and the element's text becomes its
	/// value.
	/// </summary>
	public sealed class SafeWallet3Field
	{
		[XmlAttribute("Caption")]
		public string Caption { get; set; }

		[XmlText]
		public string Value { get; set; }
	}

	/// <summary>
	/// A folder's websites group, with its own caption used as a label and a list of logins.
	/// </summary>
	public sealed class SafeWallet3Websites
	{
		[XmlAttribute("Caption")]
		public string Caption { get; set; }

		[XmlAttribute("Icon")] 
		public int Icon { get; set; }

		[XmlElement("T22")]
		public SafeWallet3Login[] Logins { get; set; }
	}

	/// <summary>
	/// A login is a card with three extra attributes, so it can also carry every typed field array;
	/// AddLogin adds the username, password and URL after those.
	/// </summary>
	public sealed class SafeWallet3Login : SafeWallet3Card
	{
		[XmlAttribute("URL")]
		public string URL { get; set; }

		[XmlAttribute("Username")]
		public string Username { get; set; }

		[XmlAttribute("Password")]
		public string Password { get; set; }
	}

	#endregion

	#region SafeWallet3Format

	public class SafeWallet3Format : ImportFormat
	{
		private const string NAME = "SafeWallet 3.x";
		private const string DEFAULT_EXT = ".xml";

		private const string EXPORT_INSTRUCTION =
			"- Start SafeWallet 3.x on your computer\r\n" +
			"- Enter your password and log in\r\n" +
			"- Select 'File' > 'Export' in the menu\r\n" +
			"- Save the resulting XML file";

		/// <summary>
		/// Lookup table handed to the inherited GetCardSymbol together with each card's Icon value.
		/// </summary>
		private static readonly string[] SYMBOLS =
		{
			"", "user", "", "money", "computer", "bank", "safe", "", "", "credit_card",
			"credit_card", "credit_card", "mastercard", "mastercard", "", "mastercard", "visa", "", "", "house",
			"safe", "money", "money", "", "suitcase", "suitcase", "", "safe", "piggy_bank", "money",
			"money", "euro", "pound", "money", "", "safe", "", "", "", "",
			"", "", "dental_insurance", "dental_insurance", "", "eye", "health_insurance", "", "health_insurance", "health_insurance",
			"health_insurance", "health_insurance", "", "", "", "", "health_insurance", "", "", "health_insurance",
			"user", "user", "user", "user", "user", "", "wifi", "safe", "", "phone",
			"", "", "", "network", "", "", "", "", "", "",
			"", "", "email", "email", "email", "email", "email", "", "", "web_site",
			"user", "web_site", "", "user", "user", "key", "key", "lock", "", "email",
			"network", "network", "", "", "", "network", "", "", "eye", "key",
			"", "", "", "shield", "wifi", "", "", "", "", "",
			"user", "user", "user", "user", "user", "user", "user", "", "web_site", "web_site",
			"key", "", "", "", "cd", "", "", "", "", "",
			"", "", "", "", "cd", "", "", "", "", "",
			"", "", "", "", "", "", "cd", "", "", "",
			"blog", "", "", "", "", "cd", "cd", "", "web_site", "",
			"", "", "network", "computer", "computer", "f", "", "", "web_site", "",
			"", "", "", "house", "", "", "computer", "web_site", "", "network",
			"", "computer", "smartphone", "computer", "", "", "", "s", "", "",
			"", "user", "user", "user", "user", "", "web_site", "", "", "membership",
			"airplane", "", "", "", "", "", "car", "car", "", "user",
			"", "user", "", "car", "car", "user", "", "", "", "user",
			"user", "", "", "", "", "house", "phone", "house", "shield", "",
			"user", "user", "user", "", "door", "user", "box", "", "web_site", "",
			"", "", "", "", "car", "car", "user", "", "suitcase", "insurance"
		};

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
			XmlSerializer xmlSerializer = new XmlSerializer(typeof(SafeWallet3Root));
			SafeWallet3Root rootFolder = (SafeWallet3Root) xmlSerializer.Deserialize(GetTextReader(stream));
			List<int> labelIds = new List<int>();
			// The root vault is walked with isRoot set, so its own caption never becomes a label,
			// and the label list starts empty.
			AddFolder(database, rootFolder.Vault, true, labelIds);
		}

		private static TextReader GetTextReader(Stream stream)
		{
			// Some files contain invalid '&#x..;' sequences and will fail to deserialize
			string s = null;
			using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8))
			{
				s = streamReader.ReadToEnd();
			}
			// Matches only references with exactly one character between "&#x" and ";" drawn from
			// the bracket class, and deletes each match outright rather than replacing it with a
			// character.
			Regex rgx = new Regex("(&\\#x[0-8,B,C,E,F,b,c,e,f];)");
			return new StringReader(rgx.Replace(s, string.Empty));
		}

		private void AddFolder(XDatabase database, SafeWallet3Folder swFolder, bool isRoot, List<int> labelIds)
		{
			D.Func();
			if (swFolder != null)
			{
				// The list received here is the parent's copy, so the label added for this folder
				// reaches this folder and its descendants but never its siblings.
				if (!isRoot)
				{
					int labelId = AddLabel(database, swFolder.Caption);
					labelIds.Add(labelId);
				}
				if (swFolder.Folders != null)
				{
					// Subfolders are processed before this folder's own cards, so they also draw
					// their colors before this folder does.
					foreach (SafeWallet3Folder swSubFolder in swFolder.Folders)
					{
						// Each subfolder gets it's own labels
						AddFolder(database, swSubFolder, false, new List<int>(labelIds));
					}
				}
				// One color is shared by every card and login held directly in this folder.
				string color = GetNextColor();
				if (swFolder.Cards != null)
				{
					foreach (SafeWallet3Card swCard in swFolder.Cards)
					{
						AddCard(database, swCard, color, labelIds);
					}
				}
				if (swFolder.Logins != null)
				{
					foreach (SafeWallet3Login swLogin in swFolder.Logins)
					{
						AddLogin(database, swLogin, color, labelIds);
					}
				}
				if (swFolder.Websites != null && swFolder.Websites.Logins != null)
				{
					// Website logins get a fresh list holding only the group's label, not the
					// labels of the folders above it.
					List<int> websiteLabelIds = new List<int>();
					int websiteLabelId = AddLabel(database, swFolder.Websites.Caption);
					websiteLabelIds.Add(websiteLabelId);
					color = GetNextColor();
					foreach (SafeWallet3Login swLogin in swFolder.Websites.Logins)
					{
						AddLogin(database, swLogin, color, websiteLabelIds);
					}
				}
			}
		}

		/// <summary>
		/// Creates a new label on every call with no lookup by name, so two folders that are both
		/// captioned "Mail" produce two separate labels.
		/// </summary>
		private int AddLabel(XDatabase database, string name)
		{
			D.Func();
			XLabel xLabel = new XLabel.Builder()
				.SetName(name)
				.Build();
			return AddToDatabase(database, xLabel);
		}

		private void AddLogin(XDatabase database, SafeWallet3Login swLogin, string color, List<int> labelIds)
		{
			D.Func();
			if (swLogin != null)
			{
				XCard.Builder cardBuilder = BuildCard(swLogin, color, labelIds);
				// These three fields are added even when the login's attribute is missing and its
				// value null.
				cardBuilder.AddField(StringModel.GetString("login_field"), swLogin.Username, "login");
				cardBuilder.AddField(StringModel.GetString("password_field"), swLogin.Password, "password");
				cardBuilder.AddField(StringModel.GetString("url_field"), swLogin.URL, "website");
				AddToDatabase(database, cardBuilder.Build());
			}
		}

		private void AddCard(XDatabase database, SafeWallet3Card swCard, string color, List<int> labelIds)
		{
			D.Func();
			if (swCard != null)
			{
				XCard.Builder cardBuilder = BuildCard(swCard, color, labelIds);
				AddToDatabase(database, cardBuilder.Build());
			}
		}

		private XCard.Builder BuildCard(SafeWallet3Card swCard, string color, List<int> labelIds)
		{
			XCard.Builder xBuilder = new XCard.Builder()
				.SetTitle(swCard.Caption)
				.SetSymbol(GetCardSymbol(swCard.Icon, SYMBOLS))
				.SetColor(color)
				.ResetUseWebsiteIcon()
				.SetHasStar(swCard.IsFavorite);

			AddFields(xBuilder, swCard.StringFields, "text");
			AddFields(xBuilder, swCard.NumericFields, "number");
			AddFields(xBuilder, swCard.DateFields, "date");
			AddFields(xBuilder, swCard.TimeFields, "text");
			AddFields(xBuilder, swCard.DateAndTimeFields, "date");
			AddFields(xBuilder, swCard.UpperCaseFields, "text");
			AddFields(xBuilder, swCard.PasswordFields, "password");
			AddFields(xBuilder, swCard.WebAddressFields, "website");
			AddFields(xBuilder, swCard.EmailFields, "email");
			AddFields(xBuilder, swCard.PhoneNumberFields, "phone");
			AddFields(xBuilder, swCard.NoteFields, "text");

			// Label ids are attached in path order, outermost folder first: a card in root →
			// "Finance" → "Bank" gets Finance and then Bank.
			foreach (int labelId in labelIds)
			{
				xBuilder.AddLabel(labelId);
			}

			return xBuilder;
		}

		private void AddFields(XCard.Builder b, SafeWallet3Field[] swFields, string type)
		{
			if (swFields != null)
			{
				foreach (SafeWallet3Field swField in swFields)
				{
					if (swField != null)
					{
						// Applies to every array mapped to "text", including string, time,
						// upper-case and note fields, so a field captioned "Note" in any of them
						// becomes the card notes instead of a field.
						if (swField.Caption == "Note" && type == "text")
						{
							b.SetNotes(swField.Value);
						}
						else if (type == "date")
						{
							string str = swField.Value;
							// The first eight characters are read as a four-digit year, a
							// two-digit month and a two-digit day; values shorter than eight
							// characters are stored unchanged.
							if (str != null && str.Length >= 8)
							{
								try
								{
									int year = int.Parse(str.Substring(0, 4));
									int month = int.Parse(str.Substring(4, 2));
									int day = int.Parse(str.Substring(6, 2));
									// A non-numeric part or an impossible date, such as characters
									// 4 and 5 reading "13", throws, and the original text is
									// stored as it is.
									DateTime date = new DateTime(year, month, day);
									// The date is written in the current culture's short format,
									// and any characters after the eighth, such as a time in
									// date-and-time fields, are dropped.
									str = date.ToShortDateString();
								}
								catch (Exception )
								{
									// ignore
								}
							}
							b.AddField(swField.Caption, str, type);
						}
						else
						{
							b.AddField(swField.Caption, swField.Value, type);
						}
					}
				}
			}
		}
	}

	#endregion
}
