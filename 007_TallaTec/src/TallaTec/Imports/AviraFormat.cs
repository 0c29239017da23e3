using System.Collections.Generic;

namespace TallaTec.Imports
{
    public class AviraFormat : ColumnCsvFormat
    {
        private const string NAME = "Avira Password Manager";
        private const string EXPORT_INSTRUCTION =
            "- Open your Avira Password Manager dashboard in a browser and unlock it\r\n" +
            "- Open 'Settings' and select 'Export' (CSV file)\r\n" +
            "- Save the resulting CSV file";

        private static readonly Dictionary<string, string> COLUMNS = new Dictionary<string, string>
        {
            {"name", TITLE}, {"website", URL}, {"username", LOGIN}, {"password", PASSWORD}, {"notes", NOTES},
        };

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COLUMNS;
    }
}
