/*
 * Imports an XML export of flat records, each with fixed credential elements, a free-text category
 * and ten generic attribute elements. Convert deserializes the whole stream and hands each record
 * to AddRecord. AddRecord first turns the category into a label, reusing one already made for the
 * same name, and then builds the card with that label and the category's color. The label-id and
 * color maps are instance state keyed by category name; they survive across Convert calls until
 * Reset clears them.
 */
using TallaTec.Database.Xml;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    [XmlRoot("PasswordManager")]
    public sealed class PasswordDragonRoot
    {
        [XmlElement("record")]
        public PasswordDragonRecord[] Records { get; set; }
    }

    public sealed class PasswordDragonRecord
    {
        /// <summary>
        /// The serializer maps the hyphenated element names onto these properties; elements without
        /// an attribute must match their property names exactly.
        /// </summary>
        [XmlElement("Account-Name")]
        public string AccountName { get; set; }

        [XmlElement("User-Id")]
        public string UserId { get; set; }

        public string Password { get; set; }

        public string URL { get; set; }

        public string Notes { get; set; }

        public string Category { get; set; }

        [XmlElement("Attribute-1")]
        public string Attribute1 { get; set; }

        [XmlElement("Attribute-2")]
        public string Attribute2 { get; set; }

        [XmlElement("Attribute-3")]
        public string Attribute3 { get; set; }

        [XmlElement("Attribute-4")]
        public string Attribute4 { get; set; }

        [XmlElement("Attribute-5")]
        public string Attribute5 { get; set; }

        [XmlElement("Attribute-6")]
        public string Attribute6 { get; set; }

        [XmlElement("Attribute-7")]
        public string Attribute7 { get; set; }

        [XmlElement("Attribute-8")]
        public string Attribute8 { get; set; }

        [XmlElement("Attribute-9")]
        public string Attribute9 { get; set; }

        [XmlElement("Attribute-10")]
        public string Attribute10 { get; set; }
    }

    public class PasswordDragonFormat : ImportFormat
    {
        private const string NAME = "Password Dragon";
        private const string DEFAULT_EXT = ".xml";
        private const string EXPORT_INSTRUCTION = "- Start Password Dragon app on your computer" + "\r\n" +
                                                  "- Select 'File' > 'Export' > 'To XML' in the menu" + "\r\n" +
                                                  "- Select a location and a file name" + "\r\n" +
                                                  "- Save the resulting XML file";

        /// <summary>
        /// Maps a category name to the id of the label stored for it, so each distinct category
        /// creates one label until Reset.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Maps a category name to the color assigned when its label was created.
        /// </summary>
        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            Log.Func();

            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            Log.Func();

            var xmlRoot = new XmlSerializer(typeof(PasswordDragonRoot));
            var pDragonRoot = (PasswordDragonRoot)xmlRoot.Deserialize(stream);

            // A file with no record elements leaves Records null, and nothing is imported.
            if (pDragonRoot.Records != null)
            {
                foreach (var pDragonRecord in pDragonRoot.Records)
                {
                    AddRecord(database, pDragonRecord);
                }
            }
        }

        private void AddRecord(XDatabase database, PasswordDragonRecord pdRecord)
        {
            Log.Func();

            if (pdRecord != null)
            {
                // The label must be created before GetCardColor runs below, because that call
                // reads the color registered here; otherwise a new category would fall back to the
                // default color.
                var labelId = AddLabel(database, pdRecord.Category);

                var cardBuilder = new XCard.Builder().
                        SetTitle(pdRecord.AccountName).
                        SetColor(GetCardColor(pdRecord.Category)).
                        ResetUseWebsiteIcon().
                        SetNotes(pdRecord.Notes);

                cardBuilder.AddField("UserId", pdRecord.UserId, "login");
                cardBuilder.AddField("Password", pdRecord.Password, "password");
                cardBuilder.AddField("URL", pdRecord.URL, "website");

                // AddField is called for all ten attributes, whether or not the export filled them
                // in.
                cardBuilder.AddField("Attribute 1", pdRecord.Attribute1, "text");
                cardBuilder.AddField("Attribute 2", pdRecord.Attribute2, "text");
                cardBuilder.AddField("Attribute 3", pdRecord.Attribute3, "text");
                cardBuilder.AddField("Attribute 4", pdRecord.Attribute4, "text");
                cardBuilder.AddField("Attribute 5", pdRecord.Attribute5, "text");
                cardBuilder.AddField("Attribute 6", pdRecord.Attribute6, "text");
                cardBuilder.AddField("Attribute 7", pdRecord.Attribute7, "text");
                cardBuilder.AddField("Attribute 8", pdRecord.Attribute8, "text");
                cardBuilder.AddField("Attribute 9", pdRecord.Attribute9, "text");
                cardBuilder.AddField("Attribute 10", pdRecord.Attribute10, "text");

                // AddLabel returns zero for a missing category, so such records get no label.
                if (labelId != 0)
                {
                    cardBuilder.AddLabel(labelId);
                }

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Returns the label id for a category, creating and storing the label and a fresh color
        /// the first time the name appears; a second record with category "Email" reuses the id
        /// from the first. Null or empty names return 0 without touching the database.
        /// </summary>
        private int AddLabel(XDatabase database, string labelName)
        {
            Log.Func();

            if (!string.IsNullOrEmpty(labelName))
            {
                int labelId;

                if (!_labelIds.ContainsKey(labelName))
                {
                    var label = new XLabel.Builder().SetName(labelName).Build();
                    labelId = AddToDatabase(database, label);

                    _labelIds.Add(labelName, labelId);
                    _colors.Add(labelName, GetNextColor());
                }
                else
                {
                    labelId = _labelIds[labelName];
                }

                return labelId;
            }

            return 0;
        }

        /// <summary>
        /// Returns the category's registered color, or "dark_green" when the category is empty or
        /// has no entry yet.
        /// </summary>
        private string GetCardColor(string labelName)
        {
            var color = "dark_green";
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                color = _colors[labelName];
            }

            return color;
        }
    }
}
