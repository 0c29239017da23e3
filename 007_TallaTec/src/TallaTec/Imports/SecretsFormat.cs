using System.Collections.Generic;

namespace TallaTec.Imports
{
    public class SecretsFormat : ColumnCsvFormat
    {
        private const string NAME = "Secrets";
        private const string EXPORT_INSTRUCTION =
            "- Start Secrets app on your computer and unlock it\r\n" +
            "- Select 'File' > 'Export' in the menu and choose CSV\r\n" +
            "- Save the resulting CSV file";

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COMMON_COLUMNS;
    }
}
