using System.Collections.Generic;

namespace TallaTec.Imports
{
    public class SubsemblyWalletFormat : ColumnCsvFormat
    {
        private const string NAME = "Subsembly Wallet";
        private const string EXPORT_INSTRUCTION =
            "- Start Subsembly Wallet on your computer and enter your password\r\n" +
            "- Select 'File' > 'Export' in the menu and choose CSV\r\n" +
            "- Save the resulting CSV file";

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COMMON_COLUMNS;
    }
}
