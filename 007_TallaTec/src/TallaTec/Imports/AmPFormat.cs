/*
 * Imports an XML export in which each category element lists its entries as a flat run of sibling
 * elements. GetTextReader first rewrites the raw text so that XDocument can load it. Convert then
 * walks the children of the DATA element, and AddCategory builds one card per entry. Category
 * names become labels through AddLabel, whose two caches last for the whole import until Reset
 * clears them, so a repeated name reuses one label and one color.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class AmPFormat : ImportFormat
    {
        private const string NAME = "Alle meine Passwörter";
        private const string DEFAULT_EXT = ".xml";
        private const string EXPORT_INSTRUCTION = "- Start Alle meine Passwörter on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select Datei > Exportieren ... in the menu\r\n"+
            "- Export as XML-Datei";

        /// <summary>
        /// Category name to symbol name, handed to GetCardSymbol whenever a card is started.
        /// </summary>
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            {"Internet", "web_site"},
            {"E-Mail", "email"}
        };

        /// <summary>
        /// Category name to label id, so every entry of the same category shares the label created
        /// the first time that name was seen.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Category name to the color drawn from GetNextColor when its label was created, read back
        /// by GetCardColor.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        /// <summary>
        /// Clears both caches. Without this, a name seen in an earlier import would return that
        /// import's label id and color instead of creating a new label.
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

            XElement root = XDocument.Load(GetTextReader(stream)).Root;
            XElement dataElem = root.Element("DATA");
            foreach(var elem in dataElem.Elements())
            {
                AddCategory(database, elem);
            }
        }

        private static TextReader GetTextReader(Stream stream)
        {
            string data = null;
            using (var streamReader = new StreamReader(stream, Encoding.Default))
            {
                data = streamReader.ReadToEnd();
            }

            // Inserts the text FIX just before the closing ")>" of the Eintrag element
            // declaration, so "<!ELEMENT Eintrag (A, B)>" becomes "<!ELEMENT Eintrag (A, BFIX)>".
            var regexp1 = new Regex(@"(\<\!ELEMENT\sEintrag)([\(\w\s,]*)(\)\>)");
            data = regexp1.Replace(data, @"$1$2FIX$3");

            // XML names may not start with a digit, so an underscore is put right after the
            // opening bracket of such tags: "<1x>" becomes "<_1x>" and "</1x>" becomes "</_1x>".
            var regexp2 = new Regex(@"(\</?)(\d[\w\s]*\>)");
            data = regexp2.Replace(data, @"$1_$2");

            return new StringReader(data);
        }

        private static string GetChildValue(XElement element, string childName, string emptyValue = "n/a")
        {
            var child = element.Element(childName);
            if (child != null)
            {
                return child.Value != emptyValue ? child.Value : null;
            }

            return null;
        }

        /// <summary>
        /// Turns the placeholder text into null so that placeholder entries give empty values. The
        /// default placeholder is "n/a", and some callers pass a different one.
        /// </summary>
        private static string GetElementValue(XElement element, string emptyValue = "n/a")
        {
            return element.Value != emptyValue ? element.Value : null;
        }

        private void AddCategory(XDatabase database, XElement ampCategory)
        {
            D.Func();
            XCard.Builder builder = null;
            // Entries are not nested. A Kategorie element starts a new card, and every later
            // sibling up to the next Kategorie fills it, so the previous card is built when the
            // next one starts and the last card after the loop. Elements before the first
            // Kategorie are ignored because no builder exists yet.
            foreach (var elem in ampCategory.Elements())
            {
                if (elem.Name == "Kategorie")
                {
                    if (builder != null)
                    {
                        AddToDatabase(database, builder.Build());
                    }

                    var categoryName = GetElementValue(elem);
                    var categoryId = AddLabel(database, categoryName);
                    builder = new XCard.Builder()
                        .SetSymbol(GetCardSymbol(categoryName, SYMBOLS));
                    // A label id of 0 means the category name was null, empty or the placeholder,
                    // and then the card gets neither a label nor a category color.
                    if (categoryId != 0)
                    {
                        builder.AddLabel(categoryId).SetColor(GetCardColor(categoryName));
                    }
                    builder.ResetUseWebsiteIcon();
                }
                else if (builder != null)
                {
                    if (elem.Name == "Bezeichnung")
                    {
                        builder.SetTitle(GetElementValue(elem));
                    }
                    else if (elem.Name == "Kommentar")
                    {
                        builder.SetNotes(GetElementValue(elem));
                    }
                    else if (elem.Name == "Benutzername")
                    {
                        builder.AddField("Benutzername", GetElementValue(elem), "login");
                    }
                    else if (elem.Name == "Passwort1")
                    {
                        builder.AddField("Passwort 1", GetElementValue(elem), "password");
                    }
                    else if (elem.Name == "Passwort2")
                    {
                        builder.AddField("Passwort 2", GetElementValue(elem, "keins"), "password");
                    }
                    else if (elem.Name == "Ablaufdatum")
                    {
                        builder.AddField("Ablaufdatum", GetElementValue(elem, "nie"), "date");
                    }
                    else if (elem.Name == "URL_Programm")
                    {
                        builder.AddField("URL", GetElementValue(elem), "website");
                    }
                }
            }

            if (builder != null)
            {
                AddToDatabase(database, builder.Build());
            }
        }

        private int AddLabel(XDatabase database, string name)
        {
            D.Func();
            // Null or empty names, including a placeholder that GetElementValue already turned
            // into null, get no label; callers check for this 0.
            if (string.IsNullOrEmpty(name))
                return 0;

            int labelId;
            if (!_labelIds.ContainsKey(name))
            {
                XLabel label = new XLabel.Builder()
                    .SetName(name)
                    .Build();

                labelId = AddToDatabase(database, label);
                _labelIds.Add(name, labelId);
                _colors.Add(name, GetNextColor());
            }
            else
            {
                labelId = _labelIds[name];
            }

            return labelId;
        }

        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }

            // Fallback for names without a cached color; AddCategory only calls this after
            // AddLabel has cached one.
            return "dark_green";
        }
    }
}
