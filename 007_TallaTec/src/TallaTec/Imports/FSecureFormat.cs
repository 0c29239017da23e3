/*
 * Imports a JSON export into an XDatabase. Convert reads the whole stream as text, deserializes it
 * with Newtonsoft.Json into FSecureKeyRoot, and walks the values of its data dictionary. Entries
 * of type 1 become login cards through AddPassword, and entries of type 2 become credit-card cards
 * through AddCreditCard. Other types and null entries are skipped. There is no per-record try
 * here, so a deserialization exception ends the whole import.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public class FSecureFormat : ImportFormatEx
    {
        /// <summary>
        /// Top-level JSON object. Only the values of data are read; its keys are ignored.
        /// </summary>
        public class FSecureKeyRoot
        {
            public Dictionary<string, FSecureKeyCard> data { get; set; }
        }

        /// <summary>
        /// One entry of data. Its type value decides which Add method, if any, handles it.
        /// </summary>
        public class FSecureKeyCard
        {
            public int rev { get; set; }
            public string service { get; set; }
            public string url { get; set; }
            public string username { get; set; }
            public string password { get; set; }
            public string notes { get; set; }
            public string color { get; set; }
            public string style { get; set; }
            public string creditNumber { get; set; }
            public string creditCvv { get; set; }
            public string creditExpiry { get; set; }
            public int type { get; set; }
            public List<string> passwordList { get; set; }
        }

        private const string NAME = "F-Secure ID PROTECTION (F-Secure Key)";
        private const string DEFAULT_EXT = ".fsk";
        private const int PASSWORD_TYPE = 1;
        private const int CREDIT_CARDE_TYPE = 2;

        private static readonly string EXPORT_INSTRUCTION = "- Start F-Secure ID PROTECTION app on your computer\r\n" +
                                                            "- Enter your password and login\r\n" +
                                                            "- Open 'Settings'\r\n" +
                                                            "- Select 'Export passwords'\r\n" +
                                                            "- Press 'Export' button\r\n" +
                                                            "- Save the resulting FSK file";

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            // Closing the reader also closes the stream passed in.
            var reader = new StreamReader(stream, System.Text.Encoding.UTF8);
            string json = reader.ReadToEnd();
            reader.Close();

            // A JSON null document gives a null root, and an object without data gives null data;
            // both import nothing.
            FSecureKeyRoot root = JsonConvert.DeserializeObject<FSecureKeyRoot>(json);

            if (root != null && root.data != null)
            {
                foreach (FSecureKeyCard card in root.data.Values)
                {
                    if (card != null)
                    {
                        if (card.type == PASSWORD_TYPE)
                        {
                            AddPassword(database, card);
                        }
                        else if (card.type == CREDIT_CARDE_TYPE)
                        {
                            AddCreditCard(database, card);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The stored colour string goes to SetColor as is. Login, password and website fields are
        /// added even when their values are null.
        /// </summary>
        private void AddPassword(XDatabase database, FSecureKeyCard fskCard)
        {
            D.Func();

            var builder = new XCard.Builder()
                .SetTitle(fskCard.service)
                .SetColor(fskCard.color)
                .ResetUseWebsiteIcon()
                .SetNotes(fskCard.notes);

            builder.AddField(StringModel.GetString("login_field"), fskCard.username, "login");
            builder.AddField(StringModel.GetString("password_field"), fskCard.password, "password");
            builder.AddField(StringModel.GetString("url_field"), fskCard.url, "website");

            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// Credit-card entries reuse the login properties: username becomes the owner field and
        /// password the PIN. The PIN and CVV fields both get the "pin" field type.
        /// </summary>
        private void AddCreditCard(XDatabase database, FSecureKeyCard fskCard)
        {
            D.Func();

            var builder = new XCard.Builder()
                .SetTitle(fskCard.service)
                .SetColor(fskCard.color)
                .SetSymbol("credit_card")
                .ResetUseWebsiteIcon()
                .SetNotes(fskCard.notes);

            builder.AddField(StringModel.GetString("number_field"), fskCard.creditNumber, "number");
            builder.AddField(StringModel.GetString("owner_field"), fskCard.username, "text");
            builder.AddField(StringModel.GetString("pin_field"), fskCard.password, "pin");
            builder.AddField(StringModel.GetString("cvv_field"), fskCard.creditCvv, "pin");
            builder.AddField(StringModel.GetString("expires_field"), fskCard.creditExpiry, "expiry");
            builder.AddField(StringModel.GetString("url_field"), fskCard.url, "website");

            AddToDatabase(database, builder.Build());
        }
    }
}
