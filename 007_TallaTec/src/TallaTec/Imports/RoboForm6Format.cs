/*
 * Imports a RoboForm passcard list, saved as HTML, into an XDatabase by scanning the raw text for
 * table-cell class markers instead of parsing the HTML. Convert reads the stream as UTF-16, drops
 * <WBR> tags and hands the text to AddCards. AddCards walks the text with a cursor: each caption
 * cell starts a card, a subcaption before the next caption becomes its URL, and
 * field/wordbreakfield cells become fields or notes. Backslash-separated caption prefixes become
 * labels, each created once per name and cached with a color in two dictionaries that persist
 * across Convert calls until Reset clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;

// ReSharper disable CheckNamespace

namespace TallaTec.Imports
{
    public class RoboForm6Format: ImportFormat
    {
        /// <summary>
        /// Label name to database id, so a folder name shared by many passcards yields a single
        /// label; case-sensitive, so "Bank" and "bank" become two labels.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Label name to the color drawn from GetNextColor when that label was first created;
        /// GetCardColor reads it back.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override string Name { get { return NAME; } }
        public override string DefaultExt { get { return DEFAULT_EXT; } }
        public override string ExportInstruction { get { return EXPORT_INSTRUCTION; } }

        private const string NAME = "RoboForm 6.9.x";
        private const string DEFAULT_EXT = null;
        private const string EXPORT_INSTRUCTION = @"RoboForm has no export functionality starting from version 6.10.2. So, if your current version is higher, then you need to downgrade it first.

- Dowload and install RoboForm app version 6.9.x via on of these links:
http://www.oldversion.com/download_RoboForm_6.9.3.html
http://www.oldapps.com/roboform.php?old_roboform=26 
- Start 'Edit Passcards' app on your computer (if cannot find it - just type its name in Windows Start Menu)
- Select 'Passcard' > 'Print List...' in the menu
- Enter your password
- Mark 'Full URL' checkbox and press 'Save' button
- Save the resulting HTML file

Note: Use the same steps to convert RoboForm identities and secure notes.";

        /// <summary>
        /// Clears both caches so the next import creates its labels and picks its colors anew
        /// instead of reusing ids from an earlier database.
        /// </summary>
        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            // Encoding.Unicode is UTF-16 little-endian; closing the reader also closes the
            // caller's stream.
            var s = new StreamReader(stream, Encoding.Unicode);
            var text = s.ReadToEnd();
            s.Close();

            // RoboForm sometimes adds such tags and they ruin the text search in our algorithm.
            text = text.Replace(@"<WBR>", string.Empty);

            AddCards(database, text);
        }

        // ------------------------------------------------------------------

        private void AddCards(XDatabase database, string text)
        {
            D.Func();
            var cursor = 0;

            while (true)
            {
                // Each passcard gets a fresh builder whose default symbol and color hold unless a
                // label later replaces the color.
                var builder = new XCard.Builder()
                    .SetSymbol("web_site")
                    .SetColor("dark_green");

                var titlePos = text.IndexOf(TITLE_SIGNATURE, cursor);
                if (titlePos < 0)
                    break;

                // Moving one past the caption start makes every later search (URL, fields, next
                // caption) begin inside this card; without it the same caption would be found
                // again and the loop would never end.
                cursor = titlePos + 1;
                var title = XmlToString(GetStringBetween(text, titlePos, ">", "</TD>"));

                if (!string.IsNullOrEmpty(title))
                {
                    // Title is a combination of labels and description.
                    var parts = title.Split('\\');
                    // All parts but the last are labels: "Banking\Paypal" gives label "Banking"
                    // and title "Paypal"; each labelled part overwrites the color, so the last
                    // label's color wins.
                    for (var i = 0; i < parts.Length - 1; i++)
                    {
                        var labelId = AddLabel(database, parts[i]);
                        if (labelId != 0)
                        {
                            builder.AddLabel(labelId)
                                .SetColor(GetCardColor(parts[i]));
                        }
                    }

                    builder.SetTitle(parts[parts.Length - 1]);
                }

                var nextTitlePos = text.IndexOf(TITLE_SIGNATURE, cursor);
                if (nextTitlePos < 0)
                {
                    // A sentinel past every valid index, so for the final card every URL or field
                    // found later in the text counts as belonging to it.
                    nextTitlePos = text.Length + 1;
                }

                var urlPos = text.IndexOf(URL_SIGNATURE, cursor);
                if (urlPos >= 0 && urlPos < nextTitlePos)
                {
                    // We have URL. This is a login card.
                    var url = XmlToString(GetStringBetween(text, urlPos, ">", "</TD>"));
                    builder.AddField("URL", url, "website");
                }

                while (true)
                {
                    string key = null;

                    // A key is accepted only if it lies before the next caption; otherwise key
                    // stays null and the value below is stored as notes.
                    var keyPos = text.IndexOf(KEY_SIGNATURE, cursor);
                    if (keyPos >= 0 && keyPos < nextTitlePos)
                    {
                        key = XmlToString(GetStringBetween(text, keyPos, ">", "</TD>"));
                    }

                    var valuePos = text.IndexOf(VALUE_SIGNATURE, cursor);
                    // A value at or beyond the next caption belongs to the next card, which ends
                    // this card's field loop.
                    if (valuePos < 0 || valuePos > nextTitlePos)
                        break;

                    var value = GetStringBetween(text, valuePos, ">", "</TD>");
                    // <BR> is turned into a newline before unescaping, so an escaped "&lt;BR&gt;"
                    // in the data stays literal text.
                    value = value.Replace("<BR>", "\n");

                    var unescaped = XmlToString(value);
                    if (key == null)
                    {
                        builder.SetNotes(unescaped);
                    }
                    else
                    {
                        AddField(builder, key, unescaped);
                    }

                    // Moving past this value makes the next iteration find the following key/value
                    // pair; after the loop the outer caption search also starts here.
                    cursor = valuePos + 1;
                }

                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Password names are checked before user names, so a key such as "user_pass" maps to
        /// "Password"; otherwise "form#Company" gives "Company", and a key ending in '#' gives an
        /// empty name.
        /// </summary>
        private static string GetFieldName(string key)
        {
            // Look for standard names.
            foreach (var name in PASSWORD_NAMES)
            {
                if (key.ToLower().Contains(name))
                    return "Password";
            }

            foreach (var name in USER_NAMES)
            {
                if (key.ToLower().Contains(name))
                    return "Login";
            }

            // Otherwise, pick the part after the last '#'.
            var hash = key.LastIndexOf('#');
            return hash < 0 ? key : key.Substring(hash + 1);
        }

        private static void AddField(XCard.Builder b, string key, string value)
        {
            // Keys mentioning "remember" are dropped entirely, so no field is created for them.
            if (key.ToLower().Contains("remember"))
                return;

            var name = GetFieldName(key);
            b.AddField(name, value, GuessFieldType(name));
        }

        /// <summary>
        /// Returns 0 for a null or empty name, which AddCards treats as "no label"; otherwise the
        /// cached id, or a new label plus a new color the first time a name appears.
        /// </summary>
        private int AddLabel(XDatabase database, string labelName)
        {
            D.Func();
            if (!string.IsNullOrEmpty(labelName))
            {
                int id;
                if (!_labelIds.ContainsKey(labelName))
                {
                    var label = new XLabel.Builder()
                        .SetName(labelName)
                        .Build();
                    id = AddToDatabase(database, label);
                    _labelIds.Add(labelName, id);
                    _colors.Add(labelName, GetNextColor());
                }
                else
                {
                    id = _labelIds[labelName];
                }

                return id;
            }

            return 0;
        }

        private string GetCardColor(string labelName)
        {
            // Falls back to the builder's default color when the name is empty or was never
            // registered by AddLabel.
            return string.IsNullOrEmpty(labelName) || !_colors.ContainsKey(labelName) 
                ? "dark_green" 
                : _colors[labelName];
        }

        public static string XmlToString(string text)
        {
            // &amp; is decoded last so "&amp;lt;" ends as the text "&lt;" rather than "<"; null
            // and empty input are returned unchanged.
            return string.IsNullOrEmpty(text) ? text : text
                .Replace(@"&lt;", @"<")    
                .Replace(@"&gt;", @">")    
                .Replace(@"&quot;", "\"")  
                .Replace(@"&nbsp;", @" ")
                .Replace(@"&#39;", @"'")
                .Replace(@"&amp;", @"&");
        }

        /// <summary>
        /// Returns the text after the first start marker at or after textPos up to the next end
        /// marker, e.g. "&lt;TD class=caption&gt;Bank&lt;/TD&gt;" from 0 with "&gt;" and
        /// "&lt;/TD&gt;" gives "Bank"; empty if either marker is missing.
        /// </summary>
        public static string GetStringBetween(string text, int textPos, string start, string end)
        {
            var start1 = text.IndexOf(start, textPos);
            if (start1 < 0)
                return string.Empty;

            var end1 = text.IndexOf(end, start1);
            if (end1 < 0)
                return string.Empty;

            return text.Substring(start1 + start.Length, end1 - (start1 + start.Length));
        }

        /// <summary>
        /// Matched as substrings of the lowercased key.
        /// </summary>
        private static readonly string[] PASSWORD_NAMES = {"pass", "pwd"};
        private static readonly string[] USER_NAMES = {"user", "usr", "login", "email"};

        /// <summary>
        /// "&lt;TD class=caption" cannot match a subcaption cell and "&lt;TD class=field" cannot
        /// match a wordbreakfield cell, because the text right after "class=" differs.
        /// </summary>
        private const string TITLE_SIGNATURE = @"<TD class=caption";
        private const string URL_SIGNATURE = @"<TD class=subcaption";
        private const string KEY_SIGNATURE = @"<TD class=field";
        private const string VALUE_SIGNATURE = @"<TD class=wordbreakfield";
    }
}
