/*
 * Imports a comma-separated export into an XDatabase, one card per data row, using fixed column
 * positions. Convert discards the header record and passes each later record to AddLine, which
 * sets the title and notes and adds login, password and website fields. A row that throws is
 * logged and skipped.
 */
using System;
using System.IO;
using System.Text;

using Microsoft.VisualBasic.FileIO;

using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
	public class SecureSafeFormat : ImportFormatEx
	{
		private const string NAME = "SecureSafe";
		private const string DEFAULT_EXT = ".csv";
		private const string EXPORT_INSTRUCTION = 
			"- Log into your SecureSafe at https://www.securesafe.com\r\n" +
			"- Navigate to 'Passwords' section\r\n" +
			"- Select 'All passwords' on the left panel\r\n" +
			"- Select 'Export' at the right 'Overview' panel\r\n" +
			"- Select comma ',' separator\r\n" +
			"- Press 'Export' button\r\n" +
			"- Save the resulting CSV file";

		/// <summary>
		/// Column positions within each record.
		/// </summary>
		private const int TITLE_INDEX = 0;
		private const int LOGIN_INDEX = 1;
		private const int PASSWORD_INDEX = 2;
		private const int WEBSITE_INDEX = 3;
		private const int NOTES_INDEX = 4;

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

			using (TextFieldParser parser = new TextFieldParser(new StreamReader(stream, Encoding.UTF8)))
			{
				parser.TextFieldType = FieldType.Delimited;
				parser.Delimiters = new[] { "," };

				// The header record is parsed and discarded, so quoted fields in it are consumed
				// correctly.
				parser.ReadFields();

				while (!parser.EndOfData)
				{
					try
					{
						string[] ssFields = parser.ReadFields();
						AddLine(database, ssFields);
					}
					catch (Exception e)
					{
						D.Error(e);
					}
				}
			}
		}

		private void AddLine(XDatabase database, string[] ssFields)
		{
			D.Func();
			// Rows with two or fewer fields produce no card.
			if (ssFields.Length > 2)
			{
				XCard.Builder builder = new XCard.Builder().SetTitle(ssFields[TITLE_INDEX]).SetNotes(ssFields[NOTES_INDEX]);

				builder.AddField(StringModel.GetString("login_field"), ssFields[LOGIN_INDEX], "login");
				builder.AddField(StringModel.GetString("password_field"), ssFields[PASSWORD_INDEX], "password");
				builder.AddField(StringModel.GetString("url_field"), ssFields[WEBSITE_INDEX], "website");

                AddToDatabase(database, builder.Build());
			}
		}
	}
}
