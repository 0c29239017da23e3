/*
 * Imports a comma-separated export into an XDatabase, one card per data row. Convert wraps the
 * stream in a UTF-8 TextFieldParser, discards the first line, then reads each later record and
 * passes it to AddLine. AddLine maps fixed column positions to the title, notes, login, password
 * and website fields, and stars the card from a flag column. An exception while reading or mapping
 * a row is logged through D.Error, and the loop goes on to the next read.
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
	public class BlackBerryPasswordKeeperFormat : ImportFormat
	{
		private const string NAME = "BlackBerry Password Keeper";
		private const string DEFAULT_EXT = ".csv";
		private const string EXPORT_INSTRUCTION =
			"- Start BlackBerry Password Keeper on a phone\r\n" +
			"- Enter your password and log in\r\n" +
			"- Select 'Setting' from the menu \r\n" +
			"- Select 'Import/Export' > 'Export Passwords'\r\n" +
			"- Set format to 'Comma-separated values (.csv)'\r\n" +
			"- Save the resulting CSV file and copy it to your computer\r\n" +
			"\r\n" +
			"Note: Password Keeper only exports logins, passwords, and notes. All additonal fields are mssing in its export data.";

		/// <summary>
		/// Column positions within each record; position 5 is never read.
		/// </summary>
		private const int URL_INDEX = 0;
		private const int USERNAME_INDEX =1;
		private const int PASWORD_INDEX = 2;
		private const int EXTRA_INDEX = 3;
		private const int NAME_INDEX = 4;
		private const int FAV_INDEX = 6;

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

				// The header line is consumed raw with ReadLine, without being split into fields.
				parser.ReadLine();

				while (!parser.EndOfData)
				{
					try
					{
						string[] pkFields = parser.ReadFields();
						AddLine(database, pkFields);
					}
					catch (Exception e)
					{
						D.Error(e);
					}
				}
			}
		}

		private void AddLine(XDatabase database, string[] pkFields)
		{
			D.Func();
			// Rows with fewer than six fields produce no card and no log entry.
			if (pkFields.Length >= 6)
			{
				XCard.Builder builder = new XCard.Builder().SetTitle(pkFields[NAME_INDEX]).SetNotes(pkFields[EXTRA_INDEX]);

				builder.AddField(StringModel.GetString("login_field"), pkFields[USERNAME_INDEX], "login");
				builder.AddField(StringModel.GetString("password_field"), pkFields[PASWORD_INDEX], "password");
				builder.AddField(StringModel.GetString("url_field"), pkFields[URL_INDEX], "website");

				// Only the exact text "1" sets the star; any other value leaves the builder's
				// default.
				if (pkFields[FAV_INDEX] == "1")
					builder.SetHasStar(true);

                AddToDatabase(database, builder.Build());
			}
		}
	}
}
