using System.Collections.Generic;
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
    public class LastPassFormat : ColumnCsvFormat
    {
        private const string NAME = "LastPass";
        private const string EXPORT_INSTRUCTION =
            "- Log into your LastPass vault in a browser\r\n" +
            "- Select 'Advanced Options' > 'Export' in the left menu and confirm the export in the e-mail LastPass sends\r\n" +
            "  (or in the LastPass browser extension: 'Account Options' > 'Advanced' > 'Export' > 'LastPass CSV File')\r\n" +
            "- Save the resulting CSV file\r\n\r\n" +
            "Note: If the data is shown in the browser instead, copy all of it into a text file and save it as a .csv file";

        // A secure note has this in place of its URL.
        private const string NOTE_URL = "http://sn";

        private static readonly Dictionary<string, string> COLUMNS = new Dictionary<string, string>
        {
            {"url", URL}, {"username", LOGIN}, {"password", PASSWORD}, {"totp", OTP}, {"extra", NOTES},
            {"name", TITLE}, {"grouping", LABEL}, {"fav", STAR},
        };

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COLUMNS;

        protected override void AddValue(XDatabase database, XCard.Builder builder, string column, string header, string value)
        {
            if (column == URL && value == NOTE_URL)
            {
                builder.SetType("note");
            }
            else
            {
                base.AddValue(database, builder, column, header, value);
            }
        }
    }
}
