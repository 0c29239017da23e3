using System.Collections.Generic;
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
    public class SplashIDFormat : ColumnCsvFormat
    {
        private const string NAME = "SplashID";
        private const string EXPORT_INSTRUCTION =
            "- Start SplashID on your computer and log in\r\n" +
            "- Open the application menu (the SplashID lock icon at the top left on Windows, 'File' on a Mac)\r\n" +
            "  or 'Settings' > 'Import & Export'\r\n" +
            "- Select 'Export' as a CSV file\r\n" +
            "- Save the resulting CSV file";

        // Columns: Type, Field 1 (the record's name) ... Field 9, Date Modified, Notes, Category.
        private static readonly Dictionary<string, string> COLUMNS = new Dictionary<string, string>
        {
            {"type", SKIP}, {"field 1", TITLE}, {"date modified", SKIP}, {"notes", NOTES}, {"category", LABEL},
        };

        // What Field 2, 3, ... hold in the records of SplashID's login types.
        private static readonly Dictionary<string, string[]> TYPE_COLUMNS = new Dictionary<string, string[]>
        {
            {"web logins", new[] {LOGIN, PASSWORD, URL}},
            {"email accounts", new[] {LOGIN, PASSWORD}},
        };

        private string[] _typeColumns;

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COLUMNS;

        protected override void AddLine(XDatabase database, string[] headers, string[] fields)
        {
            TYPE_COLUMNS.TryGetValue(fields[0].Trim().ToLowerInvariant(), out _typeColumns);
            base.AddLine(database, headers, fields);
        }

        protected override void AddValue(XDatabase database, XCard.Builder builder, string column, string header, string value)
        {
            var field = header.StartsWith("Field ") && int.TryParse(header.Substring(6), out var n) ? n - 2 : -1;
            if (column == null && _typeColumns != null && field >= 0 && field < _typeColumns.Length)
            {
                column = _typeColumns[field];
            }
            base.AddValue(database, builder, column, header, value);
        }
    }
}
