/*
 * Imports a JSON export into an XDatabase. The nested classes mirror the JSON for Json.NET.
 * Convert deserializes the root, walks the cards in its data dictionary, and uses the numeric type
 * to build either a login card or a credit card card; other types are ignored. Unlike the per-row
 * catches in the CSV importers, a failure here is passed to D.Error and rethrown, so the whole
 * import reports failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using TallaTec.Database.Xml;
using TallaTec.Strings;

namespace TallaTec.Imports
{
    public class FSecureKeyFormat : ImportFormatEx
    {
        private const string NAME = "F-Secure Key";
        private const string DEFAULT_EXT = ".fsk";

        #region JSON classes

        public class FSecureKeyRoot
        {
            /// <summary>
            /// Keyed by an id from the file; only the values are read.
            /// </summary>
            public Dictionary<string, FSecureKeyCard> data { get; set; }
        }

        public class FSecureKeyCard
        {
            public int rev { get; set; }
            public String service { get; set; }
            public String url { get; set; }
            public String username { get; set; }
            public String password { get; set; }
            public String notes { get; set; }
            public String color { get; set; }
            public String style { get; set; }
            public String creditNumber { get; set; }
            public String creditCvv { get; set; }
            public String creditExpiry { get; set; }
            /// <summary>
            /// The numeric card kind, compared with PASSWORD_TYPE and CREDIT_CARDE_TYPE to choose
            /// the builder.
            /// </summary>
            public int type { get; set; }
            public List<string> passwordList { get; set; }
        }

        #endregion

        /// <summary>
        /// The two values of FSecureKeyCard.type that Convert handles; a card with any other value
        /// is skipped.
        /// </summary>
        private const int PASSWORD_TYPE = 1;
        private const int CREDIT_CARDE_TYPE = 2;

        private static readonly string EXPORT_INSTRUCTION = 
            "- Start F-Secure Key app on your computer\n" +
            "- Enter your password and login\n" +
            "- Open 'Settings'\n" +
            "- Select 'Export passwords'\n" +
            "- Press 'Export' button\n" +
            "- Save the resulting FSK file";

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
            get
            {
                return EXPORT_INSTRUCTION;
            }
        }

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();
            var sr = new StreamReader(stream, Encoding.UTF8);
            var json = sr.ReadToEnd();
            sr.Close();

            try
            {
                var root = JsonConvert.DeserializeObject<FSecureKeyRoot>(json);
                // A null root or a root without a data section imports nothing and raises no
                // error.
                if (root != null && root.data != null)
                {
                    foreach (var fskCard in root.data.Values)
                    {
                        if (fskCard != null)
                        {
                            if (fskCard.type == PASSWORD_TYPE)
                            {
                                AddPassword(database, fskCard);
                            }
                            else if (fskCard.type == CREDIT_CARDE_TYPE)
                            {
                                AddCreditCard(database, fskCard);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                D.Error(ex);
                // Rethrown after D.Error so the caller learns the import failed; cards already
                // passed to AddToDatabase are not undone here.
                throw;
            }
        }

        private void AddPassword(XDatabase database, FSecureKeyCard fskCard)
        {
            D.Func();
            // The color string from the file is used unchanged, and all three fields are added
            // even when their values are empty.
            var card = new XCard.Builder()
                .SetTitle(fskCard.service)
                .SetColor(fskCard.color)
                .ResetUseWebsiteIcon()
                .SetNotes(fskCard.notes);

            card.AddField(StringModel.GetString("login_field"), fskCard.username, "login");
            card.AddField(StringModel.GetString("password_field"), fskCard.password, "password");
            card.AddField(StringModel.GetString("url_field"), fskCard.url, "website");

            AddToDatabase(database, card.Build());
        }

        private void AddCreditCard(XDatabase database, FSecureKeyCard fskCard)
        {
            D.Func();
            var card = new XCard.Builder()
                .SetTitle(fskCard.service)
                .SetColor(fskCard.color)
                .SetSymbol("credit_card")
                .ResetUseWebsiteIcon()
                .SetNotes(fskCard.notes);

            // The credit card mapping reuses generic columns: username becomes the owner and
            // password the PIN. The CVV is also stored as a pin field and the expiry as a date
            // field.
            card.AddField(StringModel.GetString("number_field"), fskCard.creditNumber, "number");
            card.AddField(StringModel.GetString("owner_field"), fskCard.username, "text");
            card.AddField(StringModel.GetString("pin_field"), fskCard.password, "pin");
            card.AddField(StringModel.GetString("cvv_field"), fskCard.creditCvv, "pin");
            card.AddField(StringModel.GetString("expires_field"), fskCard.creditExpiry, "date");
            card.AddField(StringModel.GetString("url_field"), fskCard.url, "website");

            AddToDatabase(database, card.Build());
        }
    }
}
