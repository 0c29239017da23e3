/*
 * Holds the whole card database as one XDocument whose root children are items. A new instance
 * starts empty. It is filled either from a bundled resource, where values beginning "@string/" are
 * swapped for localized strings, or from a stream or byte array, with a sanitizing re-parse when
 * the XML is malformed. Merge folds another database in by item id and timestamp, and Score
 * rewrites cards that need scoring. Both go through ScoreItem and insert copies of elements, so
 * this document does not take over the source items' nodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Database.Xml
{
    public class XDatabase
    {
        private XDocument _document;

        private const string DATABASE_TAG = "database";
        private const string STRING_PREFIX = "@string/";

        public XDatabase()
        {
            D.Func();
            _document = new XDocument(new XElement(DATABASE_TAG));
            _document.Declaration = new XDeclaration("1.0", "utf-8", "true");
        }

        public void Populate()
        {
            D.Func();
            var info = Application.GetResourceStream(new Uri(
                MiscUtils.IsDemo() ? "Resources/database_demo.xml" : "Resources/database.xml", UriKind.Relative));
            _document = XDocument.Load(info.Stream);
            // Localization runs only here, on bundled data, never on data read through Load.
            LocalizeElement(_document.Root);
        }

        private void LocalizeElement(XElement element)
        {
            LocalizeAttributes(element);
            // Attributes are localized on every element, but content only on elements without
            // child elements, since SetValue on a parent would replace its children with text.
            if (!element.HasElements)
            {
                LocalizeContent(element);
            }

            foreach (var child in element.Elements())
            {
                LocalizeElement(child);
            }
        }

        private void LocalizeAttributes(XElement element)
        {
            foreach (var attribute in element.Attributes())
            {
                var text = LocalizeString(attribute.Value);
                if (text != null)
                {
                    attribute.SetValue(text);
                }
            }
        }

        private void LocalizeContent(XElement element)
        {
            var text = LocalizeString(element.Value);
            if (text != null)
            {
                element.SetValue(text);
            }
        }

        private static string LocalizeString(string text)
        {
            // For example, "@string/greeting" looks up key "greeting" in StringModel. Any value
            // without the prefix yields null, so callers leave it unchanged.
            if (!string.IsNullOrEmpty(text) && text.StartsWith(STRING_PREFIX))
            {
                return StringModel.GetString(text.Substring(STRING_PREFIX.Length));
            }

            return null;
        }


        public void Load(Stream stream)
        {
            D.Func();
            try
            {
                _document = XDocument.Load(stream);
            }
            catch (XmlException e)
            {
                D.Print(e.Message);
                // A stream that cannot seek is read from wherever the failed parse stopped, so
                // only the remaining text is sanitized.
                if (stream.CanSeek)
                {
                    stream.Seek(0, SeekOrigin.Begin);
                }

                string text = null;
                // Disposing the reader also closes the stream. If the sanitized text still fails
                // to parse, XDocument.Parse throws to the caller.
                using (var sr = new StreamReader(stream, Encoding.UTF8))
                {
                    text = sr.ReadToEnd();
                }

                var sanitized = XUtils.SanitizeText(text);
                _document = XDocument.Parse(sanitized);
            }
        }

        public void Save(Stream stream)
        {
            D.Func();
            _document.Save(stream);
        }

        public void Export(string fileName)
        {
            D.Func();
            _document.Save(fileName);
        }

        public byte[] ToByteArray()
        {
            // FromByteArray reverses this through Load, so malformed bytes get the same sanitizing
            // fallback.
            using (var stream = new MemoryStream())
            {
                _document.Save(stream);
                return stream.ToArray();
            }
        }

        public static XDatabase FromByteArray(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                var database = new XDatabase();
                database.Load(stream);
                return database;
            }
        }

        public List<XItem> GetItems(string tagName)
        {
            D.Func(tagName);
            var items = new List<XItem>();
            foreach (var element in _document.Root.Elements(tagName))
            {
                items.Add(new XItem(element));
            }

            return items;
        }

        public List<XItem> GetAllItems()
        {
            D.Func();
            var items = new List<XItem>();
            foreach (var element in _document.Root.Elements())
            {
                items.Add(new XItem(element));
            }

            return items;
        }

        public void DeleteItem(int itemId)
        {
            D.Func(itemId);
            // Removes every root child whose id matches, not just the first.
            _document.Root.Elements().Where(element => XItem.GetId(element) == itemId).Remove();
        }

        private void ReplaceItem(XItem newItem, XItem oldItem)
        {
            D.Func();
            // The new element is a copy, so the source item's element stays where it was.
            oldItem.Element.ReplaceWith(new XElement(newItem.Element));
        }

        public void AddItem(XItem item)
        {
            D.Func(item.Id);
            _document.Root.Add(new XElement(item.Element));
        }

        /// <summary>
        /// Returns true when anything was added or replaced. Incoming items with id 0 are ignored.
        /// A matching id is replaced only when the incoming timestamp is strictly greater: 1200
        /// replaces 1100, but 1100 does not replace 1100. Unmatched ids are appended, and every
        /// inserted item passes through scoring first.
        /// </summary>
        public bool Merge(XDatabase anotherDatabase)
        {
            D.Func();
            var result = false;
            var items = anotherDatabase.GetAllItems();
            // This snapshot is taken before any change, so items appended during the loop are not
            // matched against later incoming items.
            var ourItems = GetAllItems();
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                if (item.Id == 0)
                {
                    continue;
                }

                var found = false;
                for (var j = 0; j < ourItems.Count; j++)
                {
                    var ourItem = ourItems[j];
                    if (item.Id == ourItem.Id)
                    {
                        if (item.TimeStamp > ourItem.TimeStamp)
                        {
                            ReplaceItem(ImportAndScoreItem(item), ourItem);
                            result = true;
                        }

                        found = true;
                        break;
                    }
                }

                if (found == false)
                {
                    AddItem(ImportAndScoreItem(item));
                    result = true;
                }
            }

            return result;
        }

        private XItem ImportAndScoreItem(XItem item)
        {
            var scored = ScoreItem(item);
            if (scored != null)
            {
                D.Print("---- imported & scored");
                return scored;
            }

            return item;
        }

        public bool Score()
        {
            D.Func();
            var result = false;
            // The list is built before anything is replaced, so swapping elements in the document
            // does not disturb this loop.
            var items = GetItems("card");
            foreach (var item in items)
            {
                var scored = ScoreItem(item);
                if (scored != null)
                {
                    ReplaceItem(scored, item);
                    D.Print("---- item scored");
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null for non-card elements, and for cards that neither need scoring nor lack
        /// autofill. Otherwise a single builder applies both changes.
        /// </summary>
        private XItem ScoreItem(XItem item)
        {
            if (item.Element.Name == "card")
            {
                var card = new XCard(item.Element);
                XCard.Builder builder = null;
                if (card.NeedsScoring)
                {
                    builder = new XCard.Builder(card);
                    builder.Score();
                }

                if (card.Autofill == null)
                {
                    if (builder == null)
                    {
                        builder = new XCard.Builder(card);
                    }

                    builder.SetAutofill(null);
                }

                if (builder != null)
                {
                    // A zero timestamp stays zero and any other is bumped by one, e.g. 1500
                    // becomes 1501. Under Merge's strictly-greater rule, the rewritten card
                    // therefore wins over its unscored copy.
                    var timestamp = card.TimeStamp == 0 ? 0 : (card.TimeStamp + 1);
                    return builder.Build(timestamp);
                }
            }

            return null;
        }
    }
}
