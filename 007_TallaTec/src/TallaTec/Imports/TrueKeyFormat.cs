using System.Collections.Generic;
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
    public class TrueKeyFormat : ColumnCsvFormat
    {
        private const string NAME = "True Key";
        private const string EXPORT_INSTRUCTION =
            "- Start True Key app on your computer and log in\r\n" +
            "- Open 'Settings' and select 'Export Data'\r\n" +
            "- Enter your master password and save the resulting CSV file";

        private const string KIND = "kind";

        private static readonly Dictionary<string, string> COLUMNS = new Dictionary<string, string>
        {
            {KIND, KIND}, {"name", TITLE}, {"url", URL}, {"login", LOGIN}, {"password", PASSWORD}, {"memo", NOTES},
            {"note", NOTES}, {"favorite", STAR}, {"autologin", SKIP}, {"protectedwithpassword", SKIP},
        };

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COLUMNS;

        protected override void AddValue(XDatabase database, XCard.Builder builder, string column, string header, string value)
        {
            if (column == KIND)
            {
                if (value == "note")
                {
                    builder.SetType("note");
                }
            }
            else
            {
                base.AddValue(database, builder, column, header, value);
            }
        }
    }
}
