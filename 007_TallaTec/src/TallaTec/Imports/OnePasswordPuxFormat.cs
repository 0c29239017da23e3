using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Newtonsoft.Json.Linq;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    /// <summary>
    /// 1Password 8's export: a ZIP holding export.data, JSON of accounts > vaults > items. Tags
    /// become labels; login fields, URLs and the fields of every section become card fields.
    /// </summary>
    public class OnePasswordPuxFormat : ImportFormatEx
    {
        private const string NAME = "1Password 8 (.1pux)";
        private const string DEFAULT_EXT = ".1pux";
        private const string DATA_ENTRY = "export.data";

        private const string EXPORT_INSTRUCTION =
@"- Start 1Password 8 app on your computer
- Enter your password and log in
- Open the menu (...) and select 'Export'
- Enter your password
- Choose '1PUX' format
- Save the resulting .1pux file";

        // Symbols by the category of an item (categoryUuid).
        private static readonly Dictionary<string, string> SYMBOLS = new Dictionary<string, string>
        {
            { "001", "web_site" }, { "002", "credit_card" }, { "003", "note" }, { "004", "user" },
            { "005", "key" }, { "100", "cd" }, { "101", "bank" }, { "103", "car" }, { "106", "user" },
            { "109", "wifi" }, { "110", "server" }, { "111", "email" },
        };

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            JObject root;
            using (var zip = ZipFile.Read(stream))
            using (var reader = new StreamReader(zip[DATA_ENTRY].OpenReader()))
            {
                root = JObject.Parse(reader.ReadToEnd());
            }

            foreach (var item in root.SelectTokens("accounts[*].vaults[*].items[*]"))
            {
                AddItem(database, item);
            }
        }

        private void AddItem(XDatabase database, JToken item)
        {
            D.Func();

            var overview = item["overview"];
            var details = item["details"];
            var category = (string) item["categoryUuid"];
            var builder = new XCard.Builder()
                .SetTitle((string) overview?["title"])
                .SetNotes((string) details?["notesPlain"])
                .SetSymbol(GetCardSymbol(category, SYMBOLS))
                .SetHasStar(((int?) item["favIndex"] ?? 0) > 0)
                .SetIsArchived((string) item["state"] == "archived")
                .ResetUseWebsiteIcon();
            if (category == "003")
            {
                builder.SetType("note");
            }

            var tags = overview?["tags"]?.Values<string>().ToList() ?? new List<string>();
            foreach (var tag in tags)
            {
                builder.AddLabel(AddLabel(database, tag));
            }
            builder.SetColor(GetCardColor(tags.FirstOrDefault()));

            foreach (var field in details?["loginFields"] ?? new JArray())
            {
                var designation = (string) field["designation"];
                if (designation == "username")
                    builder.AddField(StringModel.GetString("login_field"), (string) field["value"], "login");
                else if (designation == "password")
                    builder.AddField(StringModel.GetString("password_field"), (string) field["value"], "password");
                else
                    AddField(builder, (string) field["fieldType"] == "P" ? "concealed" : "string", (string) field["name"], field["value"]);
            }

            AddField(builder, "concealed", StringModel.GetString("password_field"), details?["password"]);

            var urls = overview?["urls"]?.Select(u => (string) u["url"]).ToList() ?? new List<string>();
            if (urls.Count == 0)
            {
                urls.Add((string) overview?["url"]);
            }
            foreach (var url in urls)
            {
                AddField(builder, "url", StringModel.GetString("url_field"), url);
            }

            foreach (var field in details?.SelectTokens("sections[*].fields[*]") ?? new JToken[0])
            {
                var value = field["value"] as JObject;
                var kind = value?.Properties().FirstOrDefault();
                if (kind != null)
                {
                    AddField(builder, kind.Name, (string) field["title"], kind.Value);
                }
            }

            AddToDatabase(database, builder.Build());
        }

        /// <summary>
        /// Adds a field of 1Password's kind ("concealed", "totp", "email", "date", "monthYear"...);
        /// empty values are left out. Also the 1pif format's fields come here.
        /// </summary>
        internal static void AddField(XCard.Builder builder, string kind, string title, JToken value)
        {
            if (value == null || value.Type == JTokenType.Null) return;

            var text = value is JObject obj
                ? string.Join(", ", obj.Properties().Where(p => p.Name != "provider").Select(p => p.Value.ToString()).Where(s => s.Length > 0))
                : value.ToString();
            if (text.Length == 0) return;

            string type;
            switch (kind.ToLowerInvariant())
            {
                case "concealed":
                    type = text.StartsWith("otpauth://") ? "one_time_password" : "password";
                    break;
                case "totp":
                    type = "one_time_password";
                    break;
                case "email":
                    type = "email";
                    break;
                case "url":
                    type = "website";
                    break;
                case "phone":
                    type = "phone";
                    break;
                case "creditcardnumber":
                    type = "number";
                    break;
                case "date":
                    type = "date";
                    text = DateTimeOffset.FromUnixTimeSeconds(value.Value<long>()).LocalDateTime.ToShortDateString();
                    break;
                case "monthyear":
                    type = "expiry";
                    text = string.Format("{0:00}/{1}", value.Value<int>() % 100, value.Value<int>() / 100);
                    break;
                default:
                    type = GuessFieldType(title);
                    break;
            }

            builder.AddField(title, text, type);
        }
    }
}
