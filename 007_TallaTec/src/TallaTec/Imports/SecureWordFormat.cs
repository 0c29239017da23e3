using System.Collections.Generic;

namespace TallaTec.Imports
{
    public class SecureWordFormat : ColumnCsvFormat
    {
        private const string NAME = "SecureWord";
        private const string EXPORT_INSTRUCTION =
            "- Start SecureWord app and enter your password\r\n" +
            "- Select 'Export' in the menu and choose CSV\r\n" +
            "- Save the resulting CSV file";

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COMMON_COLUMNS;
    }
}
