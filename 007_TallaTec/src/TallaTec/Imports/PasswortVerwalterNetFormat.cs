/*
 * Imports an XML spreadsheet in the Office spreadsheet namespace by walking the rows of one
 * worksheet table. HANDLERS is offered each row in order, and the first handler that returns true
 * claims it. Blank rows are skipped, and a row starting with "[angezeigt als]" sets the field
 * names. A row whose first cell has the style LargeFontStyleID starts a new label, and every other
 * row becomes a card. Instance fields carry the current label, color and field names from row to
 * row, so each card takes the most recent label and header row above it.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class PasswortVerwalterNetFormat : ImportFormat
    {
        private const string NAME = "Passwort Verwalter .NET";
        private const string DEFAULT_EXT = ".xml";

        private const string EXPORT_INSTRUCTION = "- Start Passwort Verwalter .NET on your computer\r\n" +
                                                  "- Enter your password and log in\r\n" +
                                                  "- Select Tools > Exportieren > XML-Datai in the menu\r\n" +
                                                  "- Save the resulting XML file";

        /// <summary>
        /// Set by Convert and used by AddCard and AddLabel, because the handlers pass only the
        /// format instance.
        /// </summary>
        private XDatabase _database;

        private string _color = "dark_green";

        /// <summary>
        /// 0 means no label row has been seen yet, and cards made before one get no label.
        /// </summary>
        private int _labelId;
        /// <summary>
        /// Stays null until a header row appears; while it is null, AddCard adds no fields.
        /// </summary>
        private List<string> _fieldNames;

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            D.Func();

            _database = null;
            _labelId = 0;
            _color = "dark_green";
            _fieldNames = null;
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            
            _database = database;

            // Only the first Worksheet and its first Table are read. If either is absent, the
            // chained Element calls reach null and Convert throws.
            var root = XDocument.Load(stream).Root;
            var rows =
                root.Element("{urn:schemas-microsoft-com:office:spreadsheet}Worksheet")
                    .Element("{urn:schemas-microsoft-com:office:spreadsheet}Table")
                    .Elements("{urn:schemas-microsoft-com:office:spreadsheet}Row");

            foreach (var row in rows)
            {
                // The order matters. CardHandler claims every row, so it must come last.
                // EmptyRowHandler must come first, because FieldNamesHandler accepts a row with no
                // cells and would replace the field names with an empty list.
                for (int i = 0; i < HANDLERS.Length; i++)
                    if (HANDLERS[i].Handle(this, row))
                        break;
            }
        }

        private void SetFieldNames(List<string> fieldNames)
        {
            D.Func();
            
            _fieldNames = fieldNames;
        }

        /// <summary>
        /// Pairs names and values by position up to the longer list, padding the shorter one with
        /// empty strings. For example, 3 names and 2 values give 3 fields, the last with an empty
        /// value. Empty values are still added as fields.
        /// </summary>
        private void AddCard(string title, List<string> fieldValues)
        {
            D.Func();

            var cardBuilder = new XCard.Builder().SetTitle(title);
            if (_fieldNames != null)
            {
                int fieldCount = System.Math.Max(fieldValues.Count, _fieldNames.Count);
                for (int i = 0; i < fieldCount; i++)
                {
                    var fieldName = i < _fieldNames.Count ? _fieldNames[i] : string.Empty;
                    var fieldValue = i < fieldValues.Count ? fieldValues[i] : string.Empty;
                    cardBuilder.AddField(fieldName, fieldValue, GuessFieldType(fieldName));
                }
            }

            if (_labelId != 0) cardBuilder.AddLabel(_labelId).SetColor(_color);
            cardBuilder.ResetUseWebsiteIcon();

            AddToDatabase(_database, cardBuilder.Build());
        }

        /// <summary>
        /// No lookup by name is done, so two label rows with the same text create two labels, each
        /// with its own color.
        /// </summary>
        private void AddLabel(string name)
        {
            D.Func();
            
            _labelId = AddToDatabase(_database, new XLabel.Builder().SetName(name).Build());
            _color = GetNextColor();
        }

        /// <summary>
        /// The handlers hold no state of their own, so one static array serves every instance.
        /// </summary>
        private static readonly IHandler[] HANDLERS = new IHandler[]
        {
            new EmptyRowHandler(),
            new FieldNamesHandler(),
            new LabelHandler(),
            new CardHandler()
        };

        private class LabelHandler : IHandler
        {
            /// <summary>
            /// Only the first cell is checked. A LargeFontStyleID row with empty data is still
            /// claimed, but it creates no label, so the previous label stays current. The name
            /// comes from all of the cell's text rather than from the Data element alone.
            /// </summary>
            public bool Handle(PasswortVerwalterNetFormat format, XElement pvnRow)
            {
                var pvnCell = pvnRow.Element("{urn:schemas-microsoft-com:office:spreadsheet}Cell");
                if (pvnCell != null)
                {
                    var styleAttribute = pvnCell.Attribute("{urn:schemas-microsoft-com:office:spreadsheet}StyleID");
                    if (styleAttribute != null && styleAttribute.Value == "LargeFontStyleID")
                    {
                        var dataElement = pvnCell.Element("{urn:schemas-microsoft-com:office:spreadsheet}Data");
                        if (dataElement != null && !string.IsNullOrEmpty(dataElement.Value))
                            format.AddLabel(pvnCell.Value);
                        return true;
                    }
                }

                return false;
            }
        }

        private class FieldNamesHandler : IHandler
        {
            /// <summary>
            /// The first cell must hold exactly "[angezeigt als]" and is then dropped. Later cells
            /// become names by position, with an empty name where a Data element is missing.
            /// </summary>
            public bool Handle(PasswortVerwalterNetFormat format, XElement pvnRow)
            {
                var cells = pvnRow.Elements("{urn:schemas-microsoft-com:office:spreadsheet}Cell");
                var title = true;
                var fieldNames = new List<string>();
                foreach (var pvnCell in cells)
                {
                    var cellData = pvnCell.Element("{urn:schemas-microsoft-com:office:spreadsheet}Data");

                    if (title)
                    {
                        if (cellData == null || cellData.Value != "[angezeigt als]") return false;
                        title = false;
                        continue;
                    }

                    fieldNames.Add(cellData != null ? cellData.Value : string.Empty);
                }

                format.SetFieldNames(fieldNames);

                return true;
            }
        }

        private class EmptyRowHandler : IHandler
        {
            /// <summary>
            /// Claims a row when none of its cells has a Data element, which includes a row with no
            /// cells at all.
            /// </summary>
            public bool Handle(PasswortVerwalterNetFormat format, XElement pvnRow)
            {
                var cells = pvnRow.Elements("{urn:schemas-microsoft-com:office:spreadsheet}Cell");
                foreach (var pvnCell in cells)
                {
                    var cellData = pvnCell.Element("{urn:schemas-microsoft-com:office:spreadsheet}Data");
                    if (cellData != null) return false;
                }

                return true;
            }
        }

        private class CardHandler : IHandler
        {
            /// <summary>
            /// The first cell becomes the title and the rest become values in order. Since this
            /// handler always returns true, it takes every row that the earlier handlers rejected.
            /// </summary>
            public bool Handle(PasswortVerwalterNetFormat format, XElement pvnRow)
            {
                var cells = pvnRow.Elements("{urn:schemas-microsoft-com:office:spreadsheet}Cell");
                var title = true;
                string cardTitle = null;
                var fieldValues = new List<string>();
                foreach (var pvnCell in cells)
                {
                    var cellData = pvnCell.Element("{urn:schemas-microsoft-com:office:spreadsheet}Data");

                    if (title)
                    {
                        cardTitle = cellData != null ? cellData.Value : string.Empty;
                        title = false;
                        continue;
                    }

                    fieldValues.Add(cellData != null ? cellData.Value : string.Empty);
                }

                format.AddCard(cardTitle, fieldValues);

                return true;
            }
        }

        /// <summary>
        /// Handle returns true when it has consumed the row, which stops the search through
        /// HANDLERS for that row.
        /// </summary>
        private interface IHandler
        {
            bool Handle(PasswortVerwalterNetFormat format, XElement pvnRow);
        }
    }
}
