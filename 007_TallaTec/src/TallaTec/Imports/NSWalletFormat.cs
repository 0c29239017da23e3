/*
 * Imports a flat XML list in which some items are folders and the others are records that point to
 * a folder through ParentId. Convert makes two passes over the same array. The first pass turns
 * each named folder into a label and records its id and a color under the folder's ItemId. The
 * second pass builds a card for each record and attaches the label and color of its direct parent.
 * Both maps are instance state that persists across Convert calls until Reset clears them.
 */
using TallaTec.Database.Xml;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace TallaTec.Imports
{
    [XmlRoot("root")]
    public sealed class NSWalletRoot
    {
        [XmlElement("item")]
        public NSWalletItem[] Items { get; set; }
    }

    public class NSWalletFormat : ImportFormat
    {
        private const string NAME = "NSWallet";
        private const string DEFAULT_EXT = ".xml";
        private const string EXPORT_INSTRUCTION = "- Start NSWallet app on your phone" + "\r\n" +
                                                  "- Enter your password and log in" + "\r\n" +
                                                  "- Select 'Backup/Restore' in the menu" + "\r\n" +
                                                  "- Then select 'Export to xml file' in the menu" + "\r\n" +
                                                  "- Copy the resulting XML file to your computer";

        /// <summary>
        /// Maps a folder ItemId to the database id returned when its label was stored; it is filled
        /// in the first pass and read in the second.
        /// </summary>
        private readonly Dictionary<string, int> _labelIds = new Dictionary<string, int>();
        /// <summary>
        /// Maps a folder ItemId to the color picked for it, so every card in that folder shares the
        /// color.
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

            var xmlRoot = new XmlSerializer(typeof(NSWalletRoot));
            var nswRoot = (NSWalletRoot)xmlRoot.Deserialize(stream);

            if (nswRoot.Items != null)
            {
                // Every folder must be registered before any card is built; with a single pass, a
                // card listed ahead of its folder would find no entry and get no label.
                foreach (var nswItem in nswRoot.Items)
                {
                    if (nswItem.IsFolder)
                    {
                        AddLabel(database, nswItem);
                    }
                }

                foreach (var nswItem in nswRoot.Items)
                {
                    if (!nswItem.IsFolder)
                    {
                        AddCard(database, nswItem);
                    }
                }
            }
        }

        private void AddLabel(XDatabase database, NSWalletItem nswItem)
        {
            Log.Func();

            // A folder without a name gets no label and no map entry, so its records are imported
            // without a label or a color.
            if (!string.IsNullOrEmpty(nswItem.Name))
            {
                var label = new XLabel.Builder().SetName(nswItem.Name).Build();
                var labelId = AddToDatabase(database, label);

                // Dictionary.Add throws on a repeated ItemId, which ends the conversion at that
                // folder.
                _labelIds.Add(nswItem.ItemId, labelId);
                _colors.Add(nswItem.ItemId, GetNextColor());
            }
        }

        private void AddCard(XDatabase database, NSWalletItem nswItem)
        {
            Log.Func();

            var cardBuilder = new XCard.Builder().
                SetTitle(nswItem.Name);

            // Only the immediate parent is looked up, so a record receives at most one label.
            if (_labelIds.ContainsKey(nswItem.ParentId))
            {
                cardBuilder.AddLabel(_labelIds[nswItem.ParentId]).
                    SetColor(_colors[nswItem.ParentId]);
            }

            if (nswItem.Fields != null)
            {
                foreach (var field in nswItem.Fields)
                {
                    // The value is reformatted for date and time types, and the field type comes
                    // from the source type code, with a guess from the label as the fallback.
                    cardBuilder.AddField(field.Label, GetFieldValue(field.Value, field.Type), GetFieldType(field.Label, field.Type));
                }
            }

            cardBuilder.ResetUseWebsiteIcon();

            AddToDatabase(database, cardBuilder.Build());
        }

        /// <summary>
        /// Reformats compact date and time strings into the current culture's short form and
        /// returns any other value unchanged. A DATE value, or an EXPD value of exactly 8
        /// characters, is read as four year digits, two month digits and two day digits. A
        /// 4-character TIME value such as "0930" becomes hour 9, minute 30. Any parse or range
        /// failure, such as month 13, is swallowed and the original text is returned.
        /// </summary>
        private static string GetFieldValue(string value, string nswType)
        {
            try
            {
                if (nswType == "DATE" || (nswType == "EXPD" & value.Length == 8))
                {
                    var year = int.Parse(value.Substring(0, 4));
                    var month = int.Parse(value.Substring(4, 2));
                    var day = int.Parse(value.Substring(6, 2));

                    var date = new DateTime(year, month, day);
                    return date.ToShortDateString();
                }

                if (nswType == "TIME" & value.Length == 4)
                {
                    var hour = int.Parse(value.Substring(0, 2));
                    var min = int.Parse(value.Substring(2, 2));

                    // The date part is fixed because ToShortTimeString prints only the hour and
                    // minute.
                    var date = new DateTime(2000, 1, 1, hour, min, 0);
                    return date.ToShortTimeString();
                }
            }
            catch (Exception)
            {
            }

            return value;
        }

        /// <summary>
        /// Maps each four-letter source type code to a card field type; an unknown or null code
        /// falls through to GuessFieldType on the field label.
        /// </summary>
        private static string GetFieldType(string name, string nswType)
        {
            if (nswType == "ACNT") // Account Number
            {
                return "text";
            }

            if (nswType == "CARD") // Credit Card Number
            {
                return "number";
            }

            if (nswType == "DATE") // Date
            {
                return "date";
            }

            if (nswType == "MAIL") // eMail
            {
                return "email";
            }

            if (nswType == "EXPD") // Expiry Date
            {
                return "date";
            }

            if (nswType == "NAME") // Full Name
            {
                return "text";
            }

            if (nswType == "PINC") // PIN Code
            {
                return "pin";
            }

            if (nswType == "PASS") // Password
            {
                return "password";
            }

            if (nswType == "PHON") // Phone Number
            {
                return "phone";
            }

            if (nswType == "NOTE") // Protected Note
            {
                return "text";
            }

            if (nswType == "SANS") // Security Answer
            {
                return "password";
            }

            if (nswType == "SQUE") // Security Question
            {
                return "text";
            }

            if (nswType == "SNUM") // Serial Number
            {
                return "text";
            }

            if (nswType == "TIME") // Time
            {
                return "text";
            }

            if (nswType == "USER") // User Name
            {
                return "login";
            }

            if (nswType == "LINK") // Website
            {
                return "website";
            }

            return GuessFieldType(name);
        }
    }
}
