/*
 * Imports an exported XML file into the database by deserializing it whole into a root folder and
 * walking the folder tree depth-first. Each non-root folder becomes a label, and every card gets
 * the labels of its own folder and all folders above it, so nesting is flattened into a set of
 * labels. Subfolders are handled before a folder's own cards. Each folder that has cards draws one
 * color from GetNextColor, and all of its cards share it. Cards directly in the folder whose id
 * equals the templates constant are saved as templates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class HandySafeFormat : ImportFormat
    {
        /// <summary>
        /// Card symbol names indexed by the exported icon number; AddCard passes the table and the
        /// icon to GetCardSymbol together.
        /// </summary>
        private static readonly string[] SYMBOLS = new[]
        {
            "", "bank", "phone", "car", "", "lock", "user", "credit_card", "user", "phone", "", "phone", 
            "user", "insurance", "eye", "", "membership", "", "user", "key", "", "cd", "", "cd", "voicemail", 
            "web_site", "house", "credit_card", "credit_card", "credit_card", "email", "web_site", "mastercard", 
            "visa", "credit_card", "y", "wifi", "g", "user", "web_site", "f", "windows", "web_site", "windows", 
            "web_site", "web_site", "web_site", "web_site", "web_site", "web_site", "web_site", "web_site", 
            "web_site", "web_site", "g", "s", "blog", "web_site", "windows", "t", "computer", "computer", "key", 
            "laptop", "safe", "phone", "phone"
        };
        
        private const string NAME = "Handy Safe Pro";
        private const string DEFAULT_EXT = ".xml";
        private const string EXPORT_INSTRUCTION = 
            "- Start Handy Safe Desktop app on your computer\r\n"
            + "- Enter your password and log in\r\n"
            + "- Select 'File' > 'Export...' in the menu\r\n"
            + "- Save the resulting XML file";

        /// <summary>
        /// Folder id that marks the templates folder; only cards directly in it get the template
        /// flag, because each subfolder compares its own Id.
        /// </summary>
        private const int TEMPLATES_FOLDER_ID = 100;

        public override string Name
        {
            get { return NAME; }
        }

        public override string DefaultExt
        {
            get { return DEFAULT_EXT; }
        }

        public override string ExportInstruction
        {
            get { return EXPORT_INSTRUCTION; }
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            // XmlSerializer throws InvalidOperationException if the stream is not XML it can map
            // onto the folder type.
            var serializer = new XmlSerializer(typeof(HandySafeFolder));
            var folder = (HandySafeFolder) serializer.Deserialize(stream);
            var labelIds = new List<int>();
            // The root is walked with isRoot true, so it adds no label and its own cards get an
            // empty label list.
            AddFolder(database, folder, true, labelIds);
        }

        /// <summary>
        /// Recursive step. On entry labelIds holds the ancestors' label ids, and this folder's own
        /// label is appended to that same list in place. A null folder is skipped.
        /// </summary>
        private void AddFolder(XDatabase database, HandySafeFolder hsFolder, bool isRoot, List<int> labelIds)
        {
            D.Func();
            if (hsFolder != null)
            {
                // The root folder is only a container; labelling it would tag every imported card
                // with the same label.
                if (!isRoot)
                {
                    var label = new XLabel.Builder().SetName(hsFolder.Name).Build();
                    var labelId = AddToDatabase(database, label);
                    labelIds.Add(labelId);
                }

                if (hsFolder.Folders != null)
                {
                    foreach (var subFolder in hsFolder.Folders)
                    {
                        // Each child gets its own copy of the list, so labels added in one branch
                        // never reach its siblings; for root > A > B, a card in B gets [A, B],
                        // while a card in B's sibling C gets [A, C].
                        AddFolder(database, subFolder, false, new List<int>(labelIds));
                    }
                }

                if (hsFolder.Cards != null)
                {
                    // Drawn only when Cards is non-null and once per folder, so all cards of a
                    // folder share one color.
                    var color = GetNextColor();
                    foreach (var card in hsFolder.Cards)
                    {
                        AddCard(database, card, color, hsFolder.Id == TEMPLATES_FOLDER_ID, labelIds);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one card from an exported card and stores it; a null card is skipped and the
        /// folder's label list is applied to it.
        /// </summary>
        private void AddCard(XDatabase database, HandySafeCard hsCard, string color, bool isTemplate,
            List<int> labelIds)
        {
            D.Func();
            if (hsCard != null)
            {
                var cardBuilder = new XCard.Builder()
                    .SetTitle(hsCard.Name)
                    .SetNotes(hsCard.Note)
                    .SetSymbol(GetCardSymbol(hsCard.Icon, SYMBOLS))
                    .SetColor(color)
                    .ResetUseWebsiteIcon()
                    .SetIsTemplate(isTemplate);
                
                if (hsCard.Fields != null)
                {
                    foreach (var hsField in hsCard.Fields)
                    {
                        if (hsField != null)
                        {
                            // Fields keep their exported order and name; null entries are skipped
                            // and the type comes from GetFieldType.
                            cardBuilder.AddField(hsField.Name, hsField.Value, GetFieldType(hsField.Name, hsField.Type));
                        }
                    }
                }

                // Labels are set after the fields; the list holds the ids of this folder and all
                // its non-root ancestors.
                cardBuilder.SetLabels(labelIds);

                AddToDatabase(database, cardBuilder.Build());
            }
        }

        /// <summary>
        /// Converts the numeric type into a field type name. Number, date, phone and password codes
        /// map directly; any other code, including text 0, goes to GuessFieldType with the field
        /// name.
        /// </summary>
        private static string GetFieldType(string name, int hsType)
        {
            switch (hsType)
            {
                case HandySafeField.NumberType:
                    return "number";
                case HandySafeField.DateType:
                    return "date";
                case HandySafeField.PhoneType:
                    return "phone";
                case HandySafeField.PasswordType:
                    return "password";
                default:
                    return GuessFieldType(name);
            }
        }
    }
}
