using System.Collections.Generic;

namespace TallaTec.Imports
{
    public class TrendMicroFormat : ColumnCsvFormat
    {
        private const string NAME = "Trend Micro Password Manager";
        private const string EXPORT_INSTRUCTION =
            "- Open the Trend Micro Password Manager console and enter your master password\r\n" +
            "- Open 'Settings' and select 'Export' (CSV file)\r\n" +
            "- Save the resulting CSV file";

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COMMON_COLUMNS;
    }
}
