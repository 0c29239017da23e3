/*
 * Imports a SafeWallet 2.x XML export into an XDatabase. Convert deserializes the root folder, and
 * AddFolder walks the folder tree depth-first, creating one label per non-root folder. Each card
 * goes to AddCard together with the labels of its folder path and a color shared by its folder.
 * AddCard turns properties into typed fields through GetFieldType. Note properties are the
 * exception: they are joined into the card's notes.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class SafeWallet2Format : ImportFormat
    {
        private const string NAME = "SafeWallet 2.x";
        private const string DEFAULT_EXT = ".xml";

        private const string EXPORT_INSTRUCTION =
            "- Start SafeWallet 2.x on your computer\r\n"
            + "- Enter your password and log in\r\n"
            + "- Select 'File' > 'Export Wallet' in the menu\r\n"
            + "- Choose 'Export to XML file' and press 'Next'\r\n"
            + "- Save the resulting XML file";

        /// <summary>
        /// Passed with each card's numeric Icon attribute to the base GetCardSymbol.
        /// </summary>
        private static readonly string[] SYMBOLS =
        {
            // 00
            "", "user", "", "money", "computer", "bank", "safe", "", "", "credit_card",
            // 10
            "credit_card", "credit_card", "mastercard", "mastercard", "", "mastercard", "visa", "", "", "house",
            // 20
            "safe", "money", "money", "", "suitcase", "suitcase", "", "safe", "piggy_bank", "money",
            // 30
            "money", "euro", "pound", "money", "", "safe", "", "", "", "",
            // 40
            "", "", "dental_insurance", "dental_insurance", "", "eye", "health_insurance", "", "health_insurance", "health_insurance",
            // 50
            "health_insurance", "health_insurance", "", "", "", "", "health_insurance", "", "", "health_insurance",
            // 60
            "user", "user", "user", "user", "user", "", "wifi", "safe", "", "phone",
            // 70
            "", "", "", "network", "", "", "", "", "", "",
            // 80
            "", "email", "email", "email", "email", "email", "", "", "web_site", "user",
            // 90
            "web_site", "", "user", "user", "key", "key", "lock", "", "email", "network",
            // 100
            "network", "", "", "", "network", "", "", "eye", "key", "",
            // 110
            "", "", "shield", "wifi", "", "", "", "", "", "user",
            // 120
            "user", "user", "user", "user", "user", "user", "user", "", "web_site", "web_site",
            // 130
            "key", "", "", "", "cd", "", "", "", "", "",
            // 140
            "", "", "cd", "", "", "", "", "", "", "",
            // 150
            "", "", "", "", "cd", "", "", "", "blog", "",
            // 160
            "", "", "", "cd", "cd", "", "web_site", "", "", "",
            // 170
            "network", "computer", "computer", "f", "", "", "web_site", "", "", "",
            // 180
            "", "house", "", "", "computer", "web_site", "", "network", "", "computer",
            // 190
            "smartphone", "computer", "", "", "", "s", "", "", "", "user",
            // 200
            "user", "user", "user", "", "web_site", "", "", "membership", "airplane", "",
            // 210
            "", "", "", "car", "car", "", "user", "", "user", "",
            // 220
            "car", "car", "user", "", "", "", "user", "user", "", "",
            // 230
            "", "", "house", "phone", "house", "shield", "", "user", "user", "user",
            // 240
            "", "door", "user", "box", "", "web_site", "", "", "", "",
            // 250
            "", "car", "car", "user", "", "suitcase", "insurance"
        };


        public override string Name => NAME;

        public override string DefaultExt => DEFAULT_EXT;

        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();


            var serializer = new XmlSerializer(typeof(SafeWallet2Folder));
            var data = (SafeWallet2Folder) serializer.Deserialize(stream);

            // The root folder starts with an empty list and adds no label of its own, so top-level
            // cards stay unlabelled.
            var labelIds = new List<int>();

            AddFolder(database, data, true, labelIds);
        }

        /// <summary>
        /// The labelIds list holds the ancestors' labels and is extended with this folder's label
        /// before subfolders and cards are handled.
        /// </summary>
        private void AddFolder(XDatabase database, SafeWallet2Folder swFolder, bool isRoot, List<int> labelIds)
        {
            D.Func();


            if (swFolder != null)
            {
                if (!isRoot)
                {
                    var label = new XLabel.Builder().SetName(swFolder.Caption).Build();

                    var id = AddToDatabase(database, label);

                    labelIds.Add(id);
                }

                // Subfolders run before this folder's cards, so each one gets a copy; sharing the
                // list would put descendants' labels on this folder's cards.
                if (swFolder.Folders != null)
                    foreach (var subFolder in swFolder.Folders)
                        AddFolder(database, subFolder, false, new List<int>(labelIds));


                if (swFolder.Cards != null)
                {
                    // Drawn once per folder that has cards, so they all share it.
                    var color = GetNextColor();

                    foreach (var card in swFolder.Cards)
                        AddCard(database, card, color, labelIds);
                }
            }
        }

        private void AddCard(XDatabase database, SafeWallet2Card swCard, string color, List<int> labelIds)
        {
            D.Func();


            if (swCard != null)
            {
                var builder = new XCard.Builder()
                    .SetTitle(swCard.Caption)
                    .SetSymbol(GetCardSymbol(swCard.Icon, SYMBOLS))
                    .SetColor(color)
                    .ResetUseWebsiteIcon()
                    .SetHasStar(swCard.IsFavorite);

                if (swCard.Properties != null)
                {
                    // Notes stays null without Note properties; SetNotes is not called at all when
                    // Properties is null.
                    string notes = null;

                    foreach (var swProperty in swCard.Properties)
                        if (swProperty != null)
                        {
                            if (swProperty.Type == "Note")
                            {
                                // Notes "a" and "b" become "a\n--------------------\nb". An empty
                                // first note is replaced by the next one, so no separator leads.
                                if (string.IsNullOrEmpty(notes))
                                    notes = swProperty.Value;
                                else
                                    notes += "\n--------------------\n" + swProperty.Value;
                            }
                            else
                            {
                                builder.AddField(swProperty.Caption, swProperty.Value, GetFieldType(swProperty.Caption, swProperty.Type));
                            }
                        }

                    builder.SetNotes(notes);
                }


                // Every folder label on the path is attached; a card in Bank inside Finance gets
                // both labels.
                foreach (var labelId in labelIds)
                    builder.AddLabel(labelId);

                AddToDatabase(database, builder.Build());
            }
        }

        /// <summary>
        /// Both date variants map to date. Text and any unlisted type fall back to guessing from
        /// the property caption.
        /// </summary>
        private static string GetFieldType(string name, string swType)
        {
            if (swType == "Numeric")
                return "number";
            if (swType == "Date" || swType == "Date and Time")
                return "date";
            if (swType == "Password")
                return "password";
            if (swType == "Web Address")
                return "website";
            if (swType == "Email")
                return "email";
            if (swType == "Phone Number")
                return "phone";

            return GuessFieldType(name);
        }
    }
}
