/*
 * Imports a comma-separated export whose columns are located by header name rather than by
 * position. Convert reads the header row first, skips rows flagged as trash, and dispatches each
 * remaining row on its "type" column to the login, note or credit-card builder. Rows of any other
 * type are ignored. Each builder creates its category label in the database on first use and
 * caches the returned id in an instance field, so later items of the same kind share one label.
 * Reset clears those cached ids between imports.
 */
using System;
using System.IO;
using System.Text;

using Microsoft.VisualBasic.FileIO;

using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Database.Xml;


namespace TallaTec.Imports
{
	public class RememBearFormat : ImportFormat
	{
		private const string NAME = "RememBear";
		private const string DEFAULT_EXT = ".csv";

		/// <summary>
		/// Cached label ids; 0 means the label has not been created during the current import.
		/// </summary>
		private int _secureNotesLabel;
		private int _loginsLabel;
		private int _creditCardsLabel;

		private static readonly string EXPORT_INSTRUCTION =
			"- Start RememBear app on your computer\r\n" +
			"- Enter your password and log in\r\n" +
			"- Select 'Settings' > 'Account'\r\n" +
			"- Press 'Export'\r\n" +
			"- The resulting CSV file will be saved to Downloads folder";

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

		/// <summary>
		/// Zeroing the ids makes the next import create fresh labels instead of reusing ids from an
		/// earlier database.
		/// </summary>
		public override void Reset()
		{
			D.Func();
			_secureNotesLabel = 0;
			_loginsLabel = 0;
			_creditCardsLabel = 0;
		}

		public override void Convert(XDatabase database, Stream stream)
		{
			D.Func();

			using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
			{
				parser.TextFieldType = FieldType.Delimited;
				parser.Delimiters = new[] { "," };
				
				// The header is read outside the try block, so a failure here ends Convert rather
				// than skipping one row.
				string[] rbHeaders = parser.ReadFields();

				while (!parser.EndOfData)
				{
					try
					{
						string[] rbFields = parser.ReadFields();

						// A missing "trash" column gives null, which matches neither value, so the
						// row is kept.
						string trash = GetField("trash", rbHeaders, rbFields);
						if (trash == "true" || trash == "1")
							continue;

						// The type names are compared case-sensitively, so only these exact
						// spellings are imported.
						if (IsLoginItem(rbHeaders, rbFields))
						{
							AddLoginItem(database, rbHeaders, rbFields);
						}
						else if (IsNoteItem(rbHeaders, rbFields))
						{
							AddNoteItem(database, rbHeaders, rbFields);
						}
						else if (IsCreditCardItem(rbHeaders, rbFields))
						{
							AddCreditCardItem(database, rbHeaders, rbFields);
						}
					}
					catch (Exception e)
					{
						D.Error(e);
					}
				}
			}	
		}

		private bool IsLoginItem(string[] rbHeaders, string[] rbFields)
		{
			return GetField("type", rbHeaders, rbFields) == "LoginItem";
		}

		private bool IsNoteItem(string[] rbHeaders, string[] rbFields)
		{
			return GetField("type", rbHeaders, rbFields) == "NoteItem";
		}

		private bool IsCreditCardItem(string[] rbHeaders, string[] rbFields)
		{
			return GetField("type", rbHeaders, rbFields) == "CreditCardItem";
		}

		private void AddLoginItem(XDatabase database, string[] rbHeaders, string[] rbFields)
		{
			D.Func();
			XCard.Builder builder = new XCard.Builder();

			builder.SetTitle(GetField("name", rbHeaders, rbFields));
			builder.SetNotes(GetField("notes", rbHeaders, rbFields));

			string login = GetField("username", rbHeaders, rbFields);
			builder.AddField(StringModel.GetString("login_field"), login, "login");

			string password = GetField("password", rbHeaders, rbFields);
			builder.AddField(StringModel.GetString("password_field"), password, "password");

			string website = GetField("website", rbHeaders, rbFields);
			builder.AddField(StringModel.GetString("url_field"), website, "website");

			// The label is created on the first login row only, and its id is reused for every
			// later login.
			if (_loginsLabel == 0)
				_loginsLabel = AddLabel(database, "Logins");
			builder.AddLabel(_loginsLabel);

			AddToDatabase(database, builder.Build());
		}

		private void AddNoteItem(XDatabase database, string[] rbHeaders, string[] rbFields)
		{
			D.Func();
			// Notes get only a title and a body, with no login or password fields.
			XCard.Builder builder = new XCard.Builder().SetType("note").SetSymbol("note");

			builder.SetTitle(GetField("name", rbHeaders, rbFields));
			builder.SetNotes(GetField("notes", rbHeaders, rbFields));

			if (_secureNotesLabel == 0)
				_secureNotesLabel = AddLabel(database, "Secure Notes");
			builder.AddLabel(_secureNotesLabel);

			AddToDatabase(database, builder.Build());
		}

		private void AddCreditCardItem(XDatabase database, string[] rbHeaders, string[] rbFields)
		{
			D.Func();
			XCard.Builder builder = new XCard.Builder().SetSymbol("credit_card");

			builder.SetTitle(GetField("name", rbHeaders, rbFields));
			builder.SetNotes(GetField("notes", rbHeaders, rbFields));

			// Each lookup may return null when the column is absent or the row is short, and that
			// null is passed to AddField unchanged.
			string type = GetField("cardType", rbHeaders, rbFields);
			builder.AddField(StringModel.GetString("type_field"), type, "text");

			string holder = GetField("cardholder", rbHeaders, rbFields);
			builder.AddField(StringModel.GetString("holder_field"), holder, "text");

			string number = GetField("number", rbHeaders, rbFields);
			builder.AddField(StringModel.GetString("number_field"), number, "number");
			
			string cvv = GetField("verification", rbHeaders, rbFields);
			builder.AddField(StringModel.GetString("cvv_field"), cvv, "pin");

			string month = GetField("expiryMonth", rbHeaders, rbFields);
			string year = GetField("expiryYear", rbHeaders, rbFields);
			// The expiry field is added only when both parts exist, joined as month/year with a
			// slash.
			if (month != null && year != null)
				builder.AddField(StringModel.GetString("expires_field"), $"{month}/{year}", "expiry");
			
			string pin = GetField("pin", rbHeaders, rbFields);
			builder.AddField(StringModel.GetString("pin_field"), pin, "pin");

			string zip = GetField("zipCode", rbHeaders, rbFields);
			builder.AddField("Zip Code", zip, "number");

			if (_creditCardsLabel == 0)
				_creditCardsLabel = AddLabel(database, "Credit Cards");
			builder.AddLabel(_creditCardsLabel);

			AddToDatabase(database, builder.Build());
		}

		/// <summary>
		/// Returns the value under the first header equal to name, or null when no header matches
		/// or the row has fewer cells than that header index.
		/// </summary>
		private string GetField(string name, string[] rbHeaders, string[] rbFields)
		{
			for (int i = 0; i < rbHeaders.Length; ++i)
			{
				if (rbHeaders[i] == name && i < rbFields.Length)
					return rbFields[i];
			}
			return null;
		}

		/// <summary>
		/// The int returned by AddToDatabase is used as the label id that cards attach with
		/// AddLabel.
		/// </summary>
		private int AddLabel(XDatabase database, String name)
		{
			XLabel.Builder builder = new XLabel.Builder().SetName(name);
			return AddToDatabase(database, builder.Build());
		}
	}
}
