using System;
using System.Collections.Generic;
using TallaTec.Database.Xml;

namespace TallaTec.Imports
{
    public class ZohoVaultFormat : ColumnCsvFormat
    {
        private const string NAME = "Zoho Vault";
        private const string EXPORT_INSTRUCTION =
            "- Log into your Zoho Vault in a browser\r\n" +
            "- Select 'Tools' > 'Export Passwords' (or 'Export Secrets')\r\n" +
            "- Choose the CSV format, enter your passphrase and save the resulting CSV file";

        // "SecretData" and "CustomData" hold one "name: value" line for each field of a password.
        private const string DATA = "data";

        private static readonly Dictionary<string, string> COLUMNS = new Dictionary<string, string>
        {
            {"password name", TITLE}, {"secret name", TITLE}, {"password url", URL}, {"secret url", URL},
            {"username", LOGIN}, {"password", PASSWORD}, {"notes", NOTES}, {"favorite", STAR},
            {"folder name", LABEL}, {"chambername", LABEL}, {"secretdata", DATA}, {"customdata", DATA},
        };

        public override string Name => NAME;
        public override string ExportInstruction => EXPORT_INSTRUCTION;
        protected override Dictionary<string, string> Columns => COLUMNS;

        protected override void AddValue(XDatabase database, XCard.Builder builder, string column, string header, string value)
        {
            if (column != DATA)
            {
                base.AddValue(database, builder, column, header, value);
                return;
            }

            foreach (var line in SplitLines(value, StringSplitOptions.RemoveEmptyEntries))
            {
                var colon = line.IndexOf(':');
                if (colon > 0 && colon < line.Length - 1)
                {
                    var name = line.Substring(0, colon).Trim();
                    builder.AddField(name, line.Substring(colon + 1).Trim(), GuessFieldType(name));
                }
            }
        }
    }
}
