using System.Collections.Generic;

namespace TallaTec.Imports
{
    public class AvastPasswordsFormat : ColumnCsvFormat
    {
        private const string NAME = "Avast Passwords";
        private const string EXPORT_INSTRUCTION =
            "- Open Avast Antivirus on your computer\r\n" +
            "- Select 'Privacy' > 'Passwords' > 'Settings'\r\n" +
            "- Open 'Import / export data' and export your passwords to a CSV file\r\n" +
            "- Save the resulting CSV file";

        private static readonly Dictionary<string, string> COLUMNS = new Dictionary<string, string>
        {
            {"name", TITLE}, {"web", URL}, {"login", LOGIN}, {"password", PASSWORD},
        };

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COLUMNS;
    }
}
