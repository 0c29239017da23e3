/*
 * Imports a printed HTML export by walking the direct children of the body in document order while
 * keeping a running state: the current category label and the card being built. GroupText elements
 * change the category, and RecordText elements either start a new card, add a field or set the
 * notes. Each card is built when the next one begins, or after the last element. Labels and their
 * colors are cached per name until Reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using HtmlAgilityPack;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class PasswordCommanderFormat : ImportFormat
    {
        private const string NAME = "Password Commander";
        private const string DEFAULT_EXT = ".html";
        private const string EXPORT_INSTRUCTION = "- Start Password Commander app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'File' > 'Print and export master' in the menu\r\n" +
            "- Select an HTML export format\r\n" +
            "- Keep the default styles\r\n" +
            "- Save the resulting HTML file";

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override bool Multiselect => false;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        /// <summary>
        /// Group name to label id, so a repeated group name reuses its label.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Label id to the color picked when the label was created. It is keyed by id because cards
        /// look up the color by their current category id.
        /// </summary>
        private readonly Dictionary<int, string> _colors = new Dictionary<int, string>();

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            var doc = new HtmlDocument();
            doc.Load(stream);

            XCard.Builder cardBuilder = null;
            var categoryId = 0;

            // The first GroupText element is skipped and never becomes a label.
            var skipFirst = true;
            foreach(HtmlNode elem in doc.DocumentNode.Element("html").Element("body").ChildNodes)
            {
                string className = elem.GetAttributeValue("class", string.Empty);
                if (className == "GroupText")
                {
                    if (skipFirst)
                    {
                        skipFirst = false;
                        continue;
                    }

                    var catName = elem.InnerText;
                    // An empty group name leaves the previous category in effect, so the cards
                    // that follow keep that label.
                    if (!string.IsNullOrEmpty(catName))
                    {
                        categoryId = AddLabel(database, catName);
                    }
                }
                else if (className == "RecordText")
                {
                    if (elem.Name == "font")
                    {
                        // A record whose first child is a b element is a card title. It closes the
                        // previous card and opens a new one in the current category. Cards that
                        // come before any group get category 0, no label and the dark_green color.
                        if (elem.FirstChild != null && elem.FirstChild.Name == "b")
                        {
                            if (cardBuilder != null)
                            {
                                cardBuilder.ResetUseWebsiteIcon();
                                AddToDatabase(database, cardBuilder.Build());
                            }

                            cardBuilder = new XCard.Builder()
                                .SetTitle(elem.FirstChild.InnerText)
                                .SetColor(GetCardColor(categoryId));

                            if (categoryId != 0)
                            {
                                cardBuilder.AddLabel(categoryId);
                            }
                        }
                        else if (cardBuilder != null)
                        {
                            // Splits at the first colon only, so "Login: a:b" yields the field
                            // name "Login" and the value "a:b". Only the value is trimmed, and
                            // text without a colon is ignored.
                            var keyval = elem.InnerText.Split(new[] { ':' }, 2);
                            if (keyval.Length == 2)
                            {
                                var fieldName = keyval[0];
                                var fieldValue = keyval[1].Trim();

                                cardBuilder.AddField(fieldName, fieldValue, GuessFieldType(fieldName));
                            }
                        }
                    }
                    else if (elem.Name == "table" && cardBuilder != null) // notes
                    {
                        var tr = elem.Element("tr");
                        if (tr != null)
                        {
                            var sb = new StringBuilder();

                            // The first cell is skipped and the later cells are joined by
                            // newlines, with <br> turned into newlines. Cells A, B and C give
                            // "B\nC".
                            var i = 0;
                            foreach(HtmlNode td in tr.Elements("td"))
                            {
                                if (i > 1)
                                {
                                    sb.Append('\n');
                                }

                                if (i > 0)
                                {
                                    sb.Append(td.InnerHtml.Replace("<br>", "\n"));
                                }

                                i++;
                            }

                            cardBuilder.SetNotes(sb.ToString());
                        }
                    }
                }
            }

            // The last card has no following title to close it, so it is added here.
            if (cardBuilder != null)
            {
                cardBuilder.ResetUseWebsiteIcon();
                AddToDatabase(database, cardBuilder.Build());
            }
        }

        private int AddLabel(XDatabase database, string name)
        {
            D.Func();
            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                XLabel label = new XLabel.Builder()
                    .SetName(name)
                    .Build();

                labelId = AddToDatabase(database, label);
                _labelIds.Add(name, labelId);
                _colors.Add(labelId, GetNextColor());
            }
            else
            {
                labelId = _labelIds[name];
            }

            return labelId;
        }

        private string GetCardColor(int labelId)
        {
            if (_colors.ContainsKey(labelId))
            {
                return _colors[labelId];
            }

            return "dark_green";
        }
    }
}
