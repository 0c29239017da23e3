using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Resources;
using System.Xml;
using System.Xml.Linq;

using TallaTec.Strings;

namespace TallaTec.Models
{
    ///<summary>
    ///Represents XML document holding all application data.
    ///</summary>
    public class XDatabase
    {
        private XDocument _document;

        private const string DATABASE_TAG = "database";

        // Create default document.
        public XDatabase()
        {
            D.Func();
            _document = new XDocument(new XElement(DATABASE_TAG));
            _document.Declaration = new XDeclaration("1.0", "utf-8", "true");
        }

        ///<summary>
        ///Populates database with default XML.
        ///</summary>
        public void Populate()
        {
            D.Func();
            // Load from embedded resource.
            StreamResourceInfo info = Application.GetResourceStream(new Uri("Resources/Database.xml", UriKind.Relative));
            _document = XDocument.Load(info.Stream);

            // Localize.
            LocalizeElement(_document.Root);
        }

        private void LocalizeElement(XElement element)
        {
            LocalizeAttributes(element);
            if (!element.HasElements) LocalizeContent(element);
            foreach (XElement child in element.Elements())
            {
                LocalizeElement(child);
            }
        }

        private void LocalizeAttributes(XElement element)
        {
            foreach (XAttribute attr in element.Attributes())
            {
                string value = LocalizeString(attr.Value);
                if (value != null)
                {
                    attr.SetValue(value);
                }
            }
        }

        private void LocalizeContent(XElement element)
        {
            string value = LocalizeString(element.Value);
            if (value != null)
            {
                element.SetValue(value);
            }
        }

        private const string STRING_PREFIX = "@string/";

        private static string LocalizeString(string text)
        {
            return !String.IsNullOrEmpty(text) && text.StartsWith(STRING_PREFIX) ? StringModel.GetString(text.Substring(STRING_PREFIX.Length)) : null;
        }

        ///<summary>
        ///Loads database XML from stream.
        ///</summary>
        ///<param name="stream">stream to read from</param>
        ///<exception cref="XmlException">is thrown when invalid XML is encountered in the stream</exception>
        public void Load(Stream stream)
        {
            D.Func();
            try
            {
                _document = XDocument.Load(stream);
            }
            catch (XmlException ex)
            {
                D.Print(ex.Message);

                string content = null;

                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }

                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    content = reader.ReadToEnd();
                }

                string sanitized = XUtils.SanitizeText(content);

                _document = XDocument.Parse(sanitized);
            }
        }

        ///<summary>
        ///Saves database XML to stream.
        ///</summary>
        ///<param name="stream">stream to write to</param>
        public void Save(Stream stream)
        {
            D.Func();
            _document.Save(stream);
        }

        ///<summary>
        ///Saves database XML to file.
        ///</summary>
        ///<param name="fileName">output XML filename</param>
        public void Export(string fileName)
        {
            D.Func();
            _document.Save(fileName);
        }

        ///<summary>
        ///Converts database XML to array of bytes.
        ///</summary>
        ///<returns>data as UTF-8 array of bytes.</returns>
        public byte[] ToByteArray()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                _document.Save(stream);
                return stream.ToArray();
            }
        }

        ///<summary>
        ///Creates database from array of bytes.
        ///</summary>
        ///<param name="data">input array of bytes</param>
        ///<returns>database XML</returns>
        public static XDatabase FromByteArray(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                XDatabase db = new XDatabase();
                db.Load(stream);
                return db;
            }
        }

        ///<summary>
        ///Returns all database items with given tag name.
        ///</summary>
        ///<returns>database items with given tag name</returns>
        public List<XItem> GetItems(string tagName)
        {
            D.Func(tagName);

            List<XItem> items = new List<XItem>();

            foreach (var element in _document.Root.Elements(tagName))
            {
                items.Add(new XItem(element));
            }

            return items;
        }

        ///<summary>
        ///Returns all database items.
        ///</summary>
        ///<returns>all database items</returns>
        public List<XItem> GetAllItems()
        {
            D.Func();

            List<XItem> items = new List<XItem>();

            foreach (var element in _document.Root.Elements())
            {
                items.Add(new XItem(element));
            }

            return items;
        }

        ///<summary>
        ///Deletes item by id.
        ///</summary>
        ///<param name="itemId">item id</param>
        public void DeleteItem(int itemId)
        {
            D.Func(itemId);

            _document.Root.Elements().Where((element) => { return XItem.GetId(element) == itemId; }).Remove();
        }

        private void ReplaceItem(XItem newItem, XItem oldItem)
        {
            D.Func();

            oldItem.Element.ReplaceWith(new XElement(newItem.Element));
        }

        ///<summary>
        ///Adds new item (must have unique id).
        ///</summary>
        ///<param name="item">item to add</param>
        public void AddItem(XItem item)
        {
            D.Func(item.Id);

            _document.Root.Add(new XElement(item.Element));
        }

        ///<summary>
        ///Merges contents of another database into this one.
        ///</summary>
        ///<param name="anotherDatabase">database to merge</param>
        ///<returns>true, if changes were made</returns>
        public bool Merge(XDatabase anotherDatabase)
        {
            D.Func();
            bool changed = false;

            List<XItem> foreignItems = anotherDatabase.GetAllItems();
            List<XItem> currentItems = GetAllItems();

            for (int i = 0; i < foreignItems.Count; i++)
            {
                XItem foreign = foreignItems[i];

                if (foreign.Id != 0)
                {
                    bool exists = false;

                    for (int k = 0; k < currentItems.Count; k++)
                    {
                        XItem current = currentItems[k];

                        if (foreign.Id == current.Id)
                        {
                            if (foreign.TimeStamp > current.TimeStamp)
                            {
                                ReplaceItem(ImportAndScoreItem(foreign), current);
                                changed = true;
                            }

                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                    {
                        AddItem(ImportAndScoreItem(foreign));
                        changed = true;
                    }
                }
            }

            return changed;
        }

        private XItem ImportAndScoreItem(XItem item)
        {
            var scoredItem = ScoreItem(item);

            if (scoredItem != null)
            {
                D.Print("---- imported & scored");
                return scoredItem;
            }

            return item;
        }

        ///<summary>
        ///Recalculate passwords quality if scheme has been changed
        ///</summary>
        ///<returns>true, if changes were made</returns>
        public bool Score()
        {
            D.Func();
            bool changed = false;

            foreach (var item in GetItems("card"))
            {
                var scored = ScoreItem(item);

                if (scored != null)
                {
                    ReplaceItem(scored, item);
                    D.Print("---- item scored");
                    changed = true;
                }
            }

            return changed;
        }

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
                    if (builder == null) builder = new XCard.Builder(card);
                    builder.SetAutofill(null);
                }

                if (builder != null)
                {
                    var time = card.TimeStamp == 0 ? 0 : card.TimeStamp + 1;
                    return builder.Build(time);
                }
            }

            return null;
        }
    }
}
