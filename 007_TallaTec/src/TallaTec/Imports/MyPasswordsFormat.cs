/*
 * Imports a semicolon-separated export into an XDatabase, one card per data row. Convert skips the
 * first two lines and feeds every later record to AddLine. AddLine builds a lock-symbol card from
 * fixed column positions and converts a numeric color column to a hex string. An exception on a
 * row is logged and that row is skipped.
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
    public class MyPasswordsFormat : ImportFormat
    {
        private const string NAME = "My Passwords";
        private const string DEFAULT_EXT = ".csv";
        private const string EXPORT_INSTRUCTION =
            "- Start My Passwords app on your phone\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'Database' in the menu, then 'Export csv file'\r\n" +
            "- Copy the resulting CSV file to your computer";

		/// <summary>
		/// Column positions within each record; AddLine reads all seven of them.
		/// </summary>
		private const int TITLE_INDEX = 0;
		private const int ACCOUNT_INDEX = 1;
		private const int PASSWORD_INDEX = 2;
		private const int WEBSITE_INDEX = 3;
		private const int DESCRIPTION_INDEX = 4;
		private const int USERNAME_INDEX = 5;
		private const int COLOR_INDEX = 6;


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
				parser.Delimiters = new[] { ";" };

				// Two leading lines are discarded as raw text before data rows start.
				parser.ReadLine();
				parser.ReadLine();

				while (!parser.EndOfData)
				{
					try
					{
						string[] mpFields = parser.ReadFields();
						AddLine(database, mpFields);
					}
					catch (Exception e)
					{
						D.Error(e);
					}
				}
			}
		}

		private void AddLine(XDatabase database, string[] mpFields)
		{
			D.Func();

			// More than six fields are required so that COLOR_INDEX (6) is in range; shorter rows
			// are dropped silently.
			if (mpFields.Length > 6)
			{
				XCard.Builder builder = new XCard.Builder().SetTitle(mpFields[TITLE_INDEX]).SetSymbol("lock").SetNotes(mpFields[DESCRIPTION_INDEX]);

				// Field captions here are fixed English strings rather than StringModel lookups.
				builder.AddField("Account", mpFields[ACCOUNT_INDEX], "login");
				builder.AddField("Password", mpFields[PASSWORD_INDEX], "password");
				builder.AddField("User name", mpFields[USERNAME_INDEX], "text");
				builder.AddField("Website", mpFields[WEBSITE_INDEX], "website");

				// A non-numeric color leaves the card's color unset; for example, 255 becomes
				// "0x000000ff" (eight lowercase hex digits with a 0x prefix).
				if (Int32.TryParse(mpFields[COLOR_INDEX], out int color))
				{
					builder.SetColor($"0x{color.ToString("X8").ToLowerInvariant()}");
				}

				builder.ResetUseWebsiteIcon();

                AddToDatabase(database, builder.Build());
			}
		}
	}
}
