/*
 * Imports a JSON export shaped as an object that maps category names to arrays of string-to-string
 * records. Convert deserializes it into DashlaneRoot and passes each record with its category name
 * to AddItem. The category selects the symbol, the key holding the title, and a fallback title.
 * Each other key becomes a field with a spaced-out name, except notes and a few skipped
 * bookkeeping keys.
 */
using Newtonsoft.Json;
using TallaTec.Database.Xml;
using TallaTec.Imports;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TallaTec.Imports
{
	public class DashlaneJsonFormat : ImportFormatEx
	{
		private const string NAME = "Dashlane (.json)";
		private const string DEFAULT_EXT = ".json";

		private const string EXPORT_INSTRUCTION =
			"- Start Dashlane app on your computer\r\n" +
			"- Select 'File' > 'Export' > 'Unsecured archive (readable) in JSON format' in the menu\r\n" +
			"- Enter your master password\r\n" +
			"- Save the resulting JSON file";

		public override string Name => NAME;

		public override string DefaultExt => DEFAULT_EXT;

		public override string ExportInstruction => EXPORT_INSTRUCTION;

		public override void Convert(XDatabase database, Stream stream)
		{
			D.Func();

			var sr = new StreamReader(stream, Encoding.UTF8);
			string json = sr.ReadToEnd();
			sr.Close();

			var items = JsonConvert.DeserializeObject<DashlaneRoot>(json);

			if (items != null) {
				foreach (var dCategoryName in items.Keys) {
					var dItems = items[dCategoryName];
	
					foreach (var dItem in dItems) {
						AddItem(database, dCategoryName, dItem);
					}
				}
			}
		}

		/// <summary>
		/// Names the record key that holds the card title in each category; the keys are compared
		/// case-sensitively.
		/// </summary>
		private readonly Dictionary<string, string> TITLE_KEYS = new Dictionary<string, string>
		{
			{ "ADDRESS", "addressName" },
			{ "AUTHENTIFIANT", "title" },
			{ "BANKSTATEMENT", "BankAccountName" },
			{ "COMPANY", "name" },
			{ "IDCARD", "Fullname" },
			{ "IDENTITY", "fullName" },
			{ "PASSPORT", "Fullname" },
			{ "PAYMENTMEANS_CREDITCARD", "bank" },
			{ "PAYMENTMEAN_PAYPAL", "Name" },
			{ "PERSONALWEBSITE", "Name" },
		};

		private readonly Dictionary<string, string> CATEGORY_SYMBOLS = new Dictionary<string, string>
		{
			{ "ADDRESS", "house" },
			{ "AUTHENTIFIANT", "web_site" },
			{ "BANKSTATEMENT", "bank" },
			{ "COMPANY", "user" },
			{ "IDCARD", "id" },
			{ "IDENTITY", "user" },
			{ "PASSPORT", "passport" },
			{ "PAYMENTMEANS_CREDITCARD", "credit_card" },
			{ "PAYMENTMEAN_PAYPAL", "paypal" },
			{ "PERSONALWEBSITE", "web_site" },
			{ "EMAIL", "email" },
			{ "FISCALSTATEMENT", "money" },
			{ "PHONE", "phone" },
			{ "SOCIALSECURITYSTATEMENT", "social_security" },
		};

		/// <summary>
		/// Fallback titles, used when a record has no usable title value. AUTHENTIFIANT has no
		/// entry, so such a record without one keeps no title.
		/// </summary>
		private readonly Dictionary<string, string> CATEGORY_TITLES = new Dictionary<string, string>
		{
			{ "ADDRESS", "Address" },
			{ "BANKSTATEMENT", "Bank Account" },
			{ "COMPANY", "Company" },
			{ "IDCARD", "ID Card" },
			{ "IDENTITY", "Identity" },
			{ "PASSPORT", "Passport" },
			{ "PAYMENTMEANS_CREDITCARD", "Credit Card" },
			{ "PAYMENTMEAN_PAYPAL", "PayPal" },
			{ "PERSONALWEBSITE", "Web Site" },
			{ "EMAIL", "Email" },
			{ "FISCALSTATEMENT", "Tax Number" },
			{ "PHONE", "Phone" },
			{ "SOCIALSECURITYSTATEMENT", "Social Security Number" },
		};

		/// <summary>
		/// The key returned by GetTitleKey is consumed as the title and not added as a field.
		/// </summary>
		private void AddItem(XDatabase database, string dCategoryName, DashlaneItem dItem)
		{
			D.Func(dCategoryName);

			var builder = new XCard.Builder ();

			builder.SetSymbol(GetCardSymbol(dCategoryName, CATEGORY_SYMBOLS, false)).SetUseWebsiteIcon();
			string titleKey = GetTitleKey(dCategoryName, dItem), title = null;

			foreach (var dItemKey in dItem.Keys) {
				// These bookkeeping keys are dropped and never become fields.
				if (dItemKey == "LinkedIdentity") continue;
				if (dItemKey == "AnonId") continue;
				if (dItemKey == "SpaceId") continue;
				if (dItemKey == "LastBackupTime") continue;
				
				if (dItemKey == "PersonalNote" || dItemKey == "note") {
					builder.SetNotes(dItem[dItemKey]);
				}
				else if (dItemKey == titleKey) {
					title = dItem[dItemKey];
				}
				else {
					var fieldName = GetFieldName(dItemKey);
					var fieldValue = dItem[dItemKey];
					builder.AddField(fieldName, fieldValue, GuessFieldType(fieldName));
				}
			}

			// An empty or missing title falls back to the category title; when that lookup also
			// fails, the title stays null and SetTitle is skipped.
			if (string.IsNullOrEmpty(title)) {
				CATEGORY_TITLES.TryGetValue(dCategoryName, out title);
			}
			
			if (title != null) {
				builder.SetTitle(title);
			}

			AddToDatabase(database, builder.Build());
		}

		/// <summary>
		/// Prefers the category's configured title key when the record has it. Otherwise it takes
		/// the first key that starts or ends with "name", ignoring case, such as "fullName". It
		/// returns null when no key matches, and then every key becomes a field.
		/// </summary>
		private string GetTitleKey(string dCategoryName, DashlaneItem dItem)
		{
			if (TITLE_KEYS.ContainsKey(dCategoryName)) {
				var key = TITLE_KEYS[dCategoryName];
				if (dItem.ContainsKey(key)) return key;
			}

			//find whichever key works
			foreach (var key in dItem.Keys) {
				if (key.ToLower().StartsWith("name") || key.ToLower().EndsWith("name")) {
					return key;
				}
			}

			return null;
		}

		/// <summary>
		/// Inserts a space before each uppercase letter that follows a non-uppercase one, so
		/// "BankAccountName" becomes "Bank Account Name".
		/// </summary>
		private string GetFieldName(string dFieldName)
		{
			var fieldName = new StringBuilder();
			bool wasLowerLetter = false;
			for (int i = 0; i < dFieldName.Length; i++) {
				var ch = dFieldName[i];
				if (i == 0) ch = char.ToUpper (ch);
				if (char.IsUpper(ch) && wasLowerLetter) fieldName.Append(' ');
				fieldName.Append(ch);
				wasLowerLetter = !char.IsUpper(ch);
			}

			return fieldName.ToString();
		}

		/// <summary>
		/// These subclasses exist so that JsonConvert reads the root object as a dictionary, each
		/// category array as a list, and each record as a string dictionary.
		/// </summary>
		public class DashlaneRoot : Dictionary<string, DashlaneCategory>
		{

		}

		public class DashlaneCategory : List<DashlaneItem>
		{

		}

		public class DashlaneItem : Dictionary<string, string>
		{

		}
	}
}
