/*
 * Imports a Web Replay HTML export by walking nested tables with HtmlAgilityPack and building one
 * card per inner tbody. Each cell's class attribute decides its role. loginname or safename sets
 * the title, with safename also making the card a note, and loginfield remembers a label for the
 * next logindata cell in the same row. notedata cells and Note fields set the notes from the
 * cell's inner HTML. Every matched tbody yields a card even when none of its cells has a
 * recognised class.
 */
using HtmlAgilityPack;
using TallaTec.Database.Xml;
using System.IO;

namespace TallaTec.Imports
{
    public class WebReplayFormat : ImportFormat
    {
        private const string NAME = "Web Replay";
        private const string DEFAULT_EXT = ".html";

        private const string EXPORT_INSTRUCTION =
"- Right-click Web Replay icon in Windows tray and select 'Manage'\r\n" +
"- Select 'Logins' in the left column\r\n" +
"- Press 'Print list' button\r\n" +
"- Check 'Two columns' box\r\n" +
"- Press 'Export'\r\n" +
"- Save the resulting HTML file\r\n\r\n" +
"Note: You can repeat the same procedure with 'Safe Notes', but this time uncheck 'Two columns' box.";

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override bool Multiselect => false;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            var doc = new HtmlDocument();
            doc.Load(stream);

            // The XPath fixes the nesting: a table inside a cell of the body's top-level table.
            // SelectNodes returns null rather than an empty list when nothing matches, hence the
            // check below.
            var nodes = doc.DocumentNode.SelectNodes("/html/body/table/tbody/tr/td/table/tbody");

            if (nodes != null)
            {
                foreach (var node in nodes)
                {
                    var builder = new XCard.Builder();

                    foreach (var tr in node.Elements("tr"))
                    {
                        // Reset for each row, so a logindata cell only gets a label from a
                        // loginfield earlier in the same row; a data cell with no label before it
                        // is ignored.
                        string fieldType = null;

                        foreach (var td in tr.Elements("td"))
                        {
                            var tdClass = td.GetAttributeValue("class", "");

                            if (tdClass == "loginname")
                            {
                                // login title
                                builder.SetTitle(td.InnerText).SetSymbol("web_site").SetColor("green");
                            }
                            else if (tdClass == "loginfield")
                            {
                                // field type
                                fieldType = td.InnerText.TrimEnd(':');
                            }
                            else if (tdClass == "logindata")
                            {
                                // field data
                                if (fieldType == "Note")
                                {
                                    // A Note field keeps the cell's inner HTML, markup included,
                                    // while other fields take plain InnerText.
                                    builder.SetNotes(td.InnerHtml);
                                }
                                else if (!string.IsNullOrEmpty(fieldType))
                                {
                                    // The label with trailing colons trimmed, e.g. "Password:"
                                    // becomes "Password", serves both as the field label and as
                                    // the input to GuessFieldType.
                                    builder.AddField(fieldType, td.InnerText, GuessFieldType(fieldType));
                                }
                            }
                            else if (tdClass == "safename")
                            {
                                // note title
                                builder.SetTitle(td.InnerText).SetType("note").SetColor("yellow");
                            }
                            else if (tdClass == "notedata")
                            {
                                // note body
                                builder.SetNotes(td.InnerHtml);
                            }
                        }
                    }

                    // Set after all cells are read, so it applies to login and note cards alike.
                    builder.SetUseWebsiteIcon();
                    AddToDatabase(database, builder.Build());
                }
            }
        }
    }
}
