/*
 * Imports a RoboForm printed list (logins, identities or safenotes) from HTML into an XDatabase
 * using HtmlAgilityPack. Convert loads the document once and tries the three layouts in turn, each
 * selecting table cells by a fixed XPath and walking them in document order with one card builder
 * open at a time. A caption-class cell closes the open card and starts a new one through
 * CreateCard, which turns backslash-separated caption prefixes into labels. Labels and their
 * colors are cached in two dictionaries that persist across Convert calls until Reset clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using HtmlAgilityPack;
using TallaTec.Database.Xml;

// ReSharper disable CheckNamespace

namespace TallaTec.Imports
{
    public class RoboForm7Format: ImportFormat
    {
        /// <summary>
        /// Label name to database id, so each distinct folder name yields one label per import.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Keyed by label id rather than name, filled when AddLabel creates a label and read by
        /// GetCardColor.
        /// </summary>
        private readonly Dictionary<int, string> _colors = new Dictionary<int, string>();

        public override string Name { get { return NAME; } }
        public override string DefaultExt { get { return DEFAULT_EXT; } }
        public override string ExportInstruction { get { return EXPORT_INSTRUCTION; } }

        private const string NAME = "RoboForm 7";
        private const string DEFAULT_EXT = null;
        private const string EXPORT_INSTRUCTION = @"- Start RoboForm Editor on your computer
- Click the large RoboForm logo in the top-left corner
- Select 'Print List...' > 'Logins' in the menu
- Enter your password
- Set '1 column' formating and press 'Save to file'
- Save the resulting HTML file

Note: Use the same steps to convert RoboForm identities and safenotes.";

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        /// <summary>
        /// The order matters: ConvertLogins and ConvertIdentities return false when their first
        /// cell is not their own caption class, letting the next layout try; safenotes have no such
        /// check and are the fallback.
        /// </summary>
        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            var document = new HtmlDocument();
            document.Load(stream);

            // Logins first.
            if (!ConvertLogins(database, document))
                if (!ConvertIdentities(database, document))
                    ConvertSafenotes(database, document);
        }

        // ------------------------------------------------------------------

        private XCard.Builder CreateCard(XDatabase database, string caption)
        {
            // The caption might be something like "Banking\Paypal"
            var parts = caption.Split(new[] {'\\'}, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 0)
            {
                var cardTitle = parts[parts.Length - 1];
                var builder = new XCard.Builder()
                    .SetTitle(cardTitle);
                for (var i = 0; i < parts.Length - 1; i++)
                {
                    var id = AddLabel(database, parts[i]);
                    builder.AddLabel(id)
                        .SetColor(GetCardColor(id));
                }

                return builder;
            }

            // A caption that is empty or only backslashes yields an untitled builder with no
            // labels.
            return new XCard.Builder();
        }

        private bool ConvertIdentities(XDatabase database, HtmlDocument document)
        {
            D.Func();
            var first = true;
            // Identity cells sit one div level deeper than safenote cells and outside the nested
            // table used by logins.
            var nodes = document.DocumentNode.SelectNodes("/html/body/div/div/div/table/tbody/tr/td");
            if (nodes != null)
            {
                XCard.Builder cardBuilder = null;
                string fieldName = null;
                foreach (var node in nodes)
                {
                    var text = CleanInnerText(node.InnerText);
                    var nodeClass = node.GetAttributeValue("class", "");

                    // printing logins requires a sub-caption link representing the
                    // URL. However, printed identities do not have them. We employ
                    // this hack to recognize the list of exported identities by the
                    // absence of those.
                    if (first)
                    {
                        first = false;
                        // Only the very first cell decides the layout; if it is not an identity
                        // caption, nothing has been added yet and the caller moves on.
                        if (nodeClass != "idsubcaption")
                            return false;
                    }

                    if (nodeClass == "idsubcaption")
                    {
                        // A new caption flushes the open card and clears a pending field name so
                        // it cannot pair with the next card's first value.
                        if (cardBuilder != null)
                        {
                            AddToDatabase(database, cardBuilder.Build());
                            cardBuilder = null;
                            fieldName = null;
                        }

                        cardBuilder = CreateCard(database, text);
                    }
                    else if (nodeClass == "field")
                    {
                        if (cardBuilder != null)
                        {
                            // Field cells alternate name then value: "Phone:" is stored with its
                            // colon trimmed, and the next field cell becomes its value.
                            if (fieldName == null)
                            {
                                fieldName = text.TrimEnd(':');
                            }
                            else
                            {
                                if (fieldName != "Note")
                                {
                                    cardBuilder.AddField(fieldName, text, GuessFieldType(fieldName));
                                }
                                else
                                {
                                    // Note values use inner HTML instead of inner text so <br>
                                    // tags become newlines rather than being lost.
                                    var html = CleanInnerHtml(node.InnerHtml);
                                    cardBuilder.SetNotes(html);
                                }

                                fieldName = null;
                            }
                        }
                    }
                }

                // The last card has no following caption to flush it.
                if (cardBuilder != null)
                {
                    AddToDatabase(database, cardBuilder.Build());
                }

                return true;
            }

            return false;
        }

        private void ConvertSafenotes(XDatabase database, HtmlDocument document)
        {
            D.Func();
            // Safenote cells use the shallowest path of the three layouts.
            var nodes = document.DocumentNode.SelectNodes("/html/body/div/div/table/tbody/tr/td");
            if (nodes != null)
            {
                XCard.Builder cardBuilder = null;
                foreach (var node in nodes)
                {
                    var nodeClass = node.GetAttributeValue("class", "");
                    if (nodeClass == "caption")
                    {
                        var text = CleanInnerText(node.InnerText);
                        if (cardBuilder != null)
                        {
                            AddToDatabase(database, cardBuilder.Build());
                            cardBuilder = null;
                        }

                        cardBuilder = CreateCard(database, text)
                            .SetType("note")
                            .SetSymbol("note");
                    }
                    else if (cardBuilder != null)
                    {
                        // Every non-caption cell after a caption passes its inner HTML to SetNotes
                        // on the same builder; cells before the first caption are skipped.
                        var html = CleanInnerHtml(node.InnerHtml);
                        cardBuilder.SetNotes(html);
                    }
                }

                if (cardBuilder != null)
                {
                    AddToDatabase(database, cardBuilder.Build());
                }
            }
        }

        private bool ConvertLogins(XDatabase database, HtmlDocument document)
        {
            D.Func();
            var first = true;
            // Login cells sit inside a nested table, one level below the caption rows of the other
            // layouts.
            var nodes = document.DocumentNode.SelectNodes("/html/body/div/div/table/tbody/tr/td/table/tbody/tr/td");
            if (nodes != null)
            {
                XCard.Builder cardBuilder = null;
                string fieldName = null;
                foreach (var node in nodes)
                {
                    var text = CleanInnerText(node.InnerText);
                    var nodeClass = node.GetAttributeValue("class", "");

                    // Printing identities provides no sub-caption link.
                    if (first)
                    {
                        first = false;
                        // An identity list has no subcaption link, so its first cell fails this
                        // test and the caller tries identities next.
                        if (nodeClass != "subcaption")
                            return false;
                    }

                    if (nodeClass == "subcaption")
                    {
                        if (cardBuilder != null)
                        {
                            AddToDatabase(database, cardBuilder.Build());
                            cardBuilder = null;
                            fieldName = null;
                        }

                        cardBuilder = CreateCard(database, text)
                            .SetSymbol("web_site");
                        cardBuilder.AddField("URL", "http://" + text, "website");
                    }
                    else if (nodeClass == "field")
                    {
                        if (cardBuilder != null)
                        {
                            if (fieldName == null)
                            {
                                // Same name/value alternation as in ConvertIdentities, with "Note"
                                // values kept as multi-line HTML text.
                                fieldName = text.TrimEnd(':');
                            }
                            else
                            {
                                if (fieldName != "Note")
                                {
                                    cardBuilder.AddField(fieldName, text, GuessFieldType(fieldName));
                                }
                                else
                                {
                                    var html = CleanInnerHtml(node.InnerHtml);
                                    cardBuilder.SetNotes(html);
                                }

                                fieldName = null;
                            }
                        }
                    }
                }

                if (cardBuilder != null)
                {
                    AddToDatabase(database, cardBuilder.Build());
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs no empty-name check because CreateCard removes empty parts before calling it.
        /// </summary>
        private int AddLabel(XDatabase database, string name)
        {
            D.Func();
            int id;
            if (!_labelIds.ContainsKey(name))
            {
                var label = new XLabel.Builder()
                    .SetName(name)
                    .Build();
                id = AddToDatabase(database, label);
                _labelIds.Add(name, id);

                // _colors maps label ids :) not names.
                _colors.Add(id, GetNextColor());
            }
            else
            {
                id = _labelIds[name];
            }

            return id;
        }

        /// <summary>
        /// Ids never registered by AddLabel get the default card color.
        /// </summary>
        private string GetCardColor(int labelId)
        {
            return _colors.ContainsKey(labelId) ? _colors[labelId] : "dark_green";
        }

        public static string CleanAmpTags(string text)
        {
            // &shy; soft hyphens are removed, and &amp; is decoded last so "&amp;lt;" ends as
            // "&lt;" rather than "<"; a null argument is not handled here, only by the two callers
            // below.
            return text
                .Replace(@"&lt;", @"<")    
                .Replace(@"&gt;", @">")    
                .Replace(@"&quot;", "\"")
                .Replace(@"&nbsp;", @" ")
                .Replace(@"&#39;", @"'")
                .Replace(@"&shy;", @"")
                .Replace(@"&amp;", @"&");
        }

        private string CleanInnerText(string text)
        {
            // Line breaks are removed after decoding, so a cell's text collapses onto one line;
            // null or empty gives "".
            return string.IsNullOrEmpty(text) ? "" : CleanAmpTags(text)
                .Replace("\r", "")
                .Replace("\n", "");
        }

        private string CleanInnerHtml(string text)
        {
            // Both cases of <br> become newlines before entities are decoded, so an escaped
            // "&lt;br&gt;" in the data survives as literal text.
            return string.IsNullOrEmpty(text) ? "" : CleanAmpTags(text
                .Replace("<BR>", "\n")
                .Replace("<br>", "\n"));
        }
    }
}
