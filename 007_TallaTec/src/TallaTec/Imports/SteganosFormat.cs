using System.Collections.Generic;

namespace TallaTec.Imports
{
    public class SteganosFormat : ColumnCsvFormat
    {
        private const string NAME = "Steganos Password Manager";
        private const string EXPORT_INSTRUCTION =
            "- Start Steganos Password Manager on your computer and open your keychain\r\n" +
            "- Select 'File' > 'Export' in the menu and choose CSV\r\n" +
            "- Save the resulting CSV file";

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COMMON_COLUMNS;
    }
}
