using System.Collections.Generic;

namespace TallaTec.Imports
{
    public class UPMFormat : ColumnCsvFormat
    {
        private const string NAME = "Universal Password Manager (UPM)";
        private const string EXPORT_INSTRUCTION =
            "- Start Universal Password Manager on your computer\r\n" +
            "- Enter your password and open your database\r\n" +
            "- Select 'Database' > 'Export...' in the menu\r\n" +
            "- Save the resulting CSV file";

        // The export has no line naming its columns: account, user id, password, URL, notes.
        private static readonly string[] HEADERS = {"account", "userid", "password", "url", "notes"};

        private static readonly Dictionary<string, string> COLUMNS = new Dictionary<string, string>
        {
            {"account", TITLE}, {"userid", LOGIN}, {"password", PASSWORD}, {"url", URL}, {"notes", NOTES},
        };

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COLUMNS;
        protected override string[] Headers => HEADERS;
    }
}
