/*
 * Imports a Passdroid XML export with XmlSerializer. The root element is passdroid, and each
 * repeated system child becomes one PassdroidEntry. Each entry then becomes a card with login,
 * password and URL fields, whose labels are looked up by key in StringModel.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    [XmlRoot("passdroid")]
    public sealed class PassdroidRoot
    {
        [XmlElement("system")]
        public PassdroidEntry[] Entries { get; set; }
    }

    public sealed class PassdroidEntry
    {
        /// <summary>
        /// The entry's name attribute becomes the card title; username, password, note and url come
        /// from child elements of the same names.
        /// </summary>
        [XmlAttribute("name")]
        public string system { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public string note { get; set; }
        public string url { get; set; }
    }

    public class PassdroidFormat : ImportFormat
    {
        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            var xmlSerializer = new XmlSerializer(typeof(PassdroidRoot));
            // DTD processing is ignored and no XmlResolver is set, so DOCTYPE declarations are
            // skipped and external resources are not resolved while parsing.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            PassdroidRoot source;
            using (var reader = XmlReader.Create(stream, settings))
                source = (PassdroidRoot)xmlSerializer.Deserialize(reader);
            // A file without system elements leaves Entries null and adds nothing.
            if (source.Entries != null)
                foreach (var pdEntry in source.Entries)
                    AddCard(database, pdEntry);
        }

        private void AddCard(XDatabase database, PassdroidEntry pdEntry)
        {
            D.Func();

            if (pdEntry != null)
            {
                var builder =
                    new XCard.Builder()
                        .SetTitle(pdEntry.system)
                        .SetNotes(pdEntry.note);

                // All three fields are added even when the element was absent and the value is
                // null.
                builder.AddField(StringModel.GetString("login_field"), pdEntry.username, "login");
                builder.AddField(StringModel.GetString("password_field"), pdEntry.password, "password");
                builder.AddField(StringModel.GetString("url_field"), pdEntry.url, "website");

                AddToDatabase(database, builder.Build());
            }
        }

        private const string NAME = "Passdroid";
        private const string DEFAULT_EXT = ".xml";

        private const string EXPORT_INSTRUCTION = @"- Start Passdroid app on your phone
- Enter your password and log in
- Select 'Settings' in the menu
- Select 'Import / Export' > 'Export to file'
- Uncheck 'Encrypt the exported file' box and press 'Export'
- Copy the resulting 'password_db.xml' file to your computer";
    }
}
