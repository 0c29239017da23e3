/*
 * Imports a PwdHive XML export: XmlSerializer reads the whole "pwdlist" document into PwdHiveList.
 * Each "pwdinfo" entry becomes one card with User ID and Password fields. The entry's category
 * becomes a label, cached by name together with its color until Reset. Entries without a category
 * get no label and the color "dark_green". There is no per-entry error handling, so an exception
 * from Deserialize reaches the caller before anything from that stream is added.
 */
using System;
using System.Collections.Generic;
using TallaTec.Database.Xml;
using TallaTec.Support;
using System.IO;
using System.Xml.Serialization;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    [XmlRoot("pwdlist")]
    public sealed class PwdHiveList
    {
        /// <summary>
        /// Each repeated "pwdinfo" element under the root becomes one array item. The array is null
        /// when there are none, which Convert checks for.
        /// </summary>
        [XmlElement("pwdinfo")]
        public PwdHiveInfo[] Passwords { get; set; }
    }

    /// <summary>
    /// The property names match the child element names, so they keep the lowercase spelling used
    /// in the XML.
    /// </summary>
    public sealed class PwdHiveInfo
    {
        public string userid { get; set; }

        public string pwd { get; set; }

        public string des { get; set; }

        public string category { get; set; }
    }

    public class PwdHiveFormat : ImportFormat
    {
        private const string NAME = "PwdHive";

        private const string DEFAULT_EXT = ".xml";

        private const string EXPORT_INSTRUCTION =
@"- Start PwdHive app on your phone
- Select 'Import/Export' > 'Export to plain text' in the menu
- Save the resulting XML file to SD card
- Copy the XML file to a computer";

        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();

        private readonly Dictionary<string, string> _colors = new Dictionary<string, string>();

        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Reset()
        {
            D.Func();
            _labelIds.Clear();
            _colors.Clear();
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            var serializer = new XmlSerializer(typeof(PwdHiveList));
            var phList = (PwdHiveList)serializer.Deserialize(stream);

            if (phList.Passwords != null)
            {
                foreach (var phInfo in phList.Passwords)
                {
                    AddPassword(database, phInfo);
                }
            }
        }

        private void AddPassword(XDatabase database, PwdHiveInfo phInfo)
        {
            D.Func();
            if (phInfo != null)
            {
                var labelId = AddLabel(database, phInfo.category);

                // The title is the first non-empty line of the description. Example: "Bank\nPIN on
                // card" gives the title "Bank", while the notes keep the whole text. With no
                // description, the user id becomes the title.
                var notes = (phInfo.des ?? @"").Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                var title = notes.Length > 0 ? notes[0] : (string.IsNullOrEmpty(phInfo.des) ? phInfo.userid : phInfo.des);

                var builder = new XCard.Builder().
                    SetTitle(title).
                    SetColor(GetCardColor(phInfo.category)).
                    ResetUseWebsiteIcon().
                    SetNotes(phInfo.des);

                builder.AddField(@"User ID", phInfo.userid, @"login");
                builder.AddField(@"Password", phInfo.pwd, @"password");

                // AddLabel returns 0 for a missing or empty category, so no label is attached.
                if (labelId != 0)
                {
                    builder.AddLabel(labelId);
                }

                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Returns 0 without touching the database for an empty name. Otherwise it reuses the
        /// cached id, or adds the label and assigns it the next color.
        /// </summary>
        private int AddLabel(XDatabase database, string labelName)
        {
            D.Func();
            if (!string.IsNullOrEmpty(labelName))
            {
                int labelId;
                if (!_labelIds.ContainsKey(labelName))
                {
                    var label = new XLabel.Builder().
                        SetName(labelName).
                        Build();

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

        private string GetCardColor(string labelName)
        {
            if (!string.IsNullOrEmpty(labelName) && _colors.ContainsKey(labelName))
            {
                return _colors[labelName];
            }

            return @"dark_green";
        }
    }
}
