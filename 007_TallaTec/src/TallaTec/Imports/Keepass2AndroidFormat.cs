namespace TallaTec.Imports
{
    /// <summary>
    /// Keepass2Android exports the KeePass 2.x XML; every entry carries the standard strings, even
    /// when they were never filled, so empty strings are left out.
    /// </summary>
    internal class Keepass2AndroidFormat : KeePassFormat
    {
        private const string NAME = "Keepass2Android";

        private const string EXPORT_INSTRUCTION =
            "- Start Keepass2Android app on your phone\r\n"
            + "- Enter your password and log in\r\n"
            + "- Select 'Export database...' in the menu\r\n"
            + "- Choose 'KeePass 2.x XML (unencrypted)' format\r\n"
            + "- Copy the resulting XML file to your computer";

        public override string Name => NAME;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        protected override bool ValidateEntry(KeePassEntry kpEntry)
        {
            return base.ValidateEntry(kpEntry) && kpEntry.Strings != null;
        }

        protected override bool ValidateString(KeePassString kpString)
        {
            return base.ValidateString(kpString) && kpString.Value != null && !string.IsNullOrEmpty(kpString.Value.Text);
        }
    }
}
