using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    /// <summary>
    /// Sticky Password's XML export (data classes in StickyImporter.cs): groups become labels, each
    /// web account a card with the logins it links to.
    /// </summary>
    public class StickyPasswordFormat : ImportFormat
    {
        private const string NAME = "Sticky Password";
        private const string DEFAULT_EXT = ".xml";

        private const string EXPORT_INSTRUCTION =
            "- Start Sticky Password app on your computer\r\n" +
            "- Enter your password and log in\r\n" +
            "- Select 'Menu' > 'Export' in the menu\r\n" +
            "- Choose 'Export all data' and 'Sticky Password XML' format\r\n" +
            "- Save the resulting XML file";

        private readonly Dictionary<int, int> _labelIds = new Dictionary<int, int>();
        private readonly Dictionary<int, string> _colors = new Dictionary<int, string>();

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

            var root = (StickyRoot) new XmlSerializer(typeof(StickyRoot)).Deserialize(stream);
            var spDatabase = root.Database;
            if (spDatabase == null) return;

            foreach (var group in spDatabase.Groups?.Groups ?? new StickyGroup[0])
            {
                _labelIds[group.ID] = AddToDatabase(database, new XLabel.Builder().SetName(group.Name).Build());
                _colors[group.ID] = GetNextColor();
            }

            var logins = new Dictionary<int, StickyLogin>();
            foreach (var login in spDatabase.Logins?.Logins ?? new StickyLogin[0])
            {
                logins[login.ID] = login;
            }

            foreach (var account in spDatabase.Accounts?.Accounts ?? new StickyAccount[0])
            {
                AddCard(database, account, logins);
            }
        }

        private void AddCard(XDatabase database, StickyAccount account, Dictionary<int, StickyLogin> logins)
        {
            D.Func();

            var builder = new XCard.Builder()
                .SetTitle(account.Name)
                .SetNotes(account.Comments)
                .SetSymbol("web_site")
                .SetColor(_colors.ContainsKey(account.ParentID) ? _colors[account.ParentID] : "dark_green")
                .ResetUseWebsiteIcon();

            foreach (var link in account.LoginLinks?.LoginLinks ?? new StickyLoginLink[0])
            {
                if (logins.TryGetValue(link.SourceLoginID, out var login))
                {
                    builder.AddField(StringModel.GetString("login_field"), login.Name, "login");
                    builder.AddField(StringModel.GetString("password_field"), login.Password, "password");
                }
            }

            if (!string.IsNullOrEmpty(account.Link))
            {
                builder.AddField(StringModel.GetString("url_field"), account.Link, "website");
            }

            if (_labelIds.ContainsKey(account.ParentID))
            {
                builder.AddLabel(_labelIds[account.ParentID]);
            }

            AddToDatabase(database, builder.Build());
        }
    }
}
