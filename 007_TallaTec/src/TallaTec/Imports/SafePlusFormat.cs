/*
 * Imports an XML export built from nested folders of cards, where each card holds a description
 * and a list of typed fields. AddFolder walks the folders depth-first from the root, which gets no
 * label. It creates a label for each nested folder and passes a copy of the ancestor labels down,
 * so each card carries the labels of every folder above it. All cards in one folder share one
 * color. AddCard sends note fields to the card notes and converts the remaining fields through
 * GetFieldValue and GetFieldType.
 */
using TallaTec.Database.Xml;
using TallaTec.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class SafePlusFormat : ImportFormat
    {
        private const string NAME = "Safe+";
        private const string DEFAULT_EXT = ".xml";
        private const string EXPORT_INSTRUCTION = "- Start Safe+ app on your phone" + "\r\n" +
                                                  "- Enter your password and log in" + "\r\n" +
                                                  "- Select 'Options' in the menu" + "\r\n" +
                                                  "- Select 'Export' from the list" + "\r\n" +
                                                  "- Copy the resulting XML file to your computer";

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            Log.Func();

            var xmlRoot = new XmlSerializer(typeof(SafePlusFolder));
            var spFolder = (SafePlusFolder) xmlRoot.Deserialize(stream);

            var labelIds = new List<int>();

            AddFolder(database, spFolder, true, labelIds);
        }

        private void AddFolder(XDatabase database, SafePlusFolder spFolder, bool isRoot, List<int> labelIds)
        {
            Log.Func();

            if (spFolder != null)
            {
                if (!isRoot)
                {
                    var label = new XLabel.Builder().SetName(spFolder.Title).Build();
                    var labelId = AddToDatabase(database, label);

                    labelIds.Add(labelId);
                }

                if (spFolder.Folders != null)
                {
                    foreach (var subFolder in spFolder.Folders)
                    {
                        // Copying the list keeps labels added inside one subfolder away from its
                        // siblings and from this folder's own cards.
                        AddFolder(database, subFolder, false, new List<int>(labelIds));
                    }
                }

                if (spFolder.Cards != null)
                {
                    // A color is taken once for each folder that has cards, after its subfolders
                    // have been processed.
                    var color = GetNextColor();
                    foreach (var card in spFolder.Cards)
                    {
                        AddCard(database, card, color, labelIds);
                    }
                }
            }
        }

        private void AddCard(XDatabase database, SafePlusCard spCard, string color, List<int> labelIds)
        {
            Log.Func();

            if (spCard != null)
            {
                var cardBuilder = new XCard.Builder().
                        SetTitle(spCard.Title).
                        SetColor(color).
                        ResetUseWebsiteIcon();

                cardBuilder.AddField("Description", spCard.Description, "text");

                if (spCard.Fields != null)
                {
                    foreach (var field in spCard.Fields)
                    {
                        if (field != null)
                        {
                            // Fields titled as notes in English or Russian become the card notes
                            // instead of a field; every other non-null field becomes a card field.
                            if (field.Title == "Notes" || field.Title == "Примечания" || field.Title == "Note text" || field.Title == "Текст заметки")
                            {
                                cardBuilder.SetNotes(field.Value);
                            }
                            else
                            {
                                cardBuilder.AddField(field.Title, GetFieldValue(field), GetFieldType(field));
                            }
                        }
                    }
                }

                cardBuilder.SetLabels(labelIds);
                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Chooses the card field type. A datetime field becomes "date". A hidden field becomes
        /// "pin" if numeric and "password" otherwise. A visible numeric field becomes "number". Any
        /// other field is guessed from its title.
        /// </summary>
        private static string GetFieldType(SafePlusField spField)
        {
            if (spField.Type == "datetime")
            {
                return "date";
            }

            if (spField.IsHidden)
            {
                return spField.Type == "numeric" ? "pin" : "password";
            }

            return spField.Type == "numeric" ? "number" : GuessFieldType(spField.Title);
        }

        /// <summary>
        /// A datetime value holds milliseconds since the Unix epoch in UTC; 86400000 gives the
        /// epoch plus one day, printed as a short date in the current culture with no conversion to
        /// local time. Non-numeric datetime values, and values of every other type, come back
        /// unchanged.
        /// </summary>
        private static string GetFieldValue(SafePlusField spField)
        {
            if (spField.Type == "datetime")
            {
                var time = 0.0;
                if (double.TryParse(spField.Value, out time))
                {
                    var date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc) + TimeSpan.FromMilliseconds(time);
                    return date.ToShortDateString();
                }
            }

            return spField.Value;
        }
    }
}
