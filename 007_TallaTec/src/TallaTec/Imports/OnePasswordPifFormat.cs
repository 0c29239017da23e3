using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    /// <summary>
    /// The 1Password Interchange Format of 1Password 4 to 7: one JSON record a line, the records
    /// separated by marker lines. Folders and trashed items are left out; tags become labels.
    /// </summary>
    public class OnePasswordPifFormat : ImportFormatEx
    {
        private const string NAME = "1Password (.1pif)";
        private const string DEFAULT_EXT = ".1pif";

        private const string EXPORT_INSTRUCTION =
@"- Start 1Password 7 app on your computer
- Enter your password and log in
- Select the items you want to export (select all by pressing Ctrl+A)
- Right-click the selected items and choose Export
- Choose '1Password Interchange File (.1pif)' format
- Save the resulting .1pif file";

        // Symbols by the type of a record (typeName).
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "webforms.WebForm", "web_site" }, { "wallet.financial.CreditCard", "credit_card" },
            { "securenotes.SecureNote", "note" }, { "identities.Identity", "user" }, { "passwords.Password", "key" },
            { "wallet.computer.License", "cd" }, { "wallet.financial.BankAccountUS", "bank" },
            { "wallet.computer.Router", "wifi" }, { "wallet.computer.UnixServer", "server" },
            { "wallet.onlineservices.Email.v2", "email" },
        };

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Records are JSON objects; the marker lines between them start with "***".
                    if (line.StartsWith("{"))
                    {
                        AddRecord(database, JObject.Parse(line));
                    }
                }
            }
        }

        private void AddRecord(XDatabase database, JObject record)
        {
            D.Func();

            var typeName = (string) record["typeName"];
            if (typeName == null || typeName.StartsWith("system.") || (bool?) record["trashed"] == true) return;

            var contents = record["secureContents"];
            var builder = new XCard.Builder()
                .SetTitle((string) record["title"])
                .SetNotes((string) contents?["notesPlain"])
                .SetSymbol(GetCardSymbol(typeName, SYMBOLS))
                .SetHasStar(record["openContents"]?["faveIndex"] != null)
                .ResetUseWebsiteIcon();
            if (typeName == "securenotes.SecureNote")
            {
                builder.SetType("note");
            }

            var tags = record["openContents"]?["tags"]?.Values<string>().ToList() ?? new List<string>();
            foreach (var tag in tags)
            {
                builder.AddLabel(AddLabel(database, tag));
            }
            builder.SetColor(GetCardColor(tags.FirstOrDefault()));

            foreach (var field in contents?["fields"] ?? new JArray())
            {
                var designation = (string) field["designation"];
                if (designation == "username")
                    builder.AddField(StringModel.GetString("login_field"), (string) field["value"], "login");
                else if (designation == "password")
                    builder.AddField(StringModel.GetString("password_field"), (string) field["value"], "password");
                else
                    OnePasswordPuxFormat.AddField(builder, (string) field["type"] == "P" ? "concealed" : "string", (string) field["name"], field["value"]);
            }

            OnePasswordPuxFormat.AddField(builder, "concealed", StringModel.GetString("password_field"), contents?["password"]);

            var urls = contents?["URLs"]?.Select(u => (string) u["url"]).ToList() ?? new List<string>();
            if (urls.Count == 0)
            {
                urls.Add((string) record["location"]);
            }
            foreach (var url in urls)
            {
                OnePasswordPuxFormat.AddField(builder, "url", StringModel.GetString("url_field"), url);
            }

            foreach (var field in contents?.SelectTokens("sections[*].fields[*]") ?? new JToken[0])
            {
                OnePasswordPuxFormat.AddField(builder, (string) field["k"] ?? "string", (string) field["t"], field["v"]);
            }

            AddToDatabase(database, builder.Build());
        }
    }
}
