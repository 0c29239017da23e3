using System.IO;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    /// <summary>
    /// The XML this program exports (ExportImportTasks.ExportTask): its labels and cards are taken
    /// as they are, with their ids, so importing an export twice or back into its database adds no
    /// duplicates; the merge keeps the newer of two items with one id.
    /// </summary>
    public class TallaTecFormat : ImportFormat
    {
        private const string NAME = "TallaTec (.xml)";
        private const string DEFAULT_EXT = ".xml";

        private const string EXPORT_INSTRUCTION =
            "- Start TallaTec on the computer that holds the cards\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'Export' in the menu and choose the XML format\r\n" +
            "- Save the resulting XML file";

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            var export = new XDatabase();
            export.Load(stream);

            foreach (var item in export.GetItems(XLabel.TAG))
            {
                database.AddItem(item);
            }

            foreach (var item in export.GetItems(XCard.TAG))
            {
                database.AddItem(item);
            }
        }
    }
}
