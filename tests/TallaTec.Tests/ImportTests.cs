using System;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Imports;
using Xunit;
using static TallaTec.Tests.ProgramFixture;

namespace TallaTec.Tests
{
    /// <summary>
    /// Export files of other password managers, written here, go through an import format and
    /// ExportImportModel.ImportDatabase into a new main database, as the import wizard takes them.
    /// </summary>
    [Collection("Program")]
    public class ImportTests
    {

        /// <summary>
        /// The format of that class (TallaTec.Imports.&lt;class&gt;; some are internal). Once
        /// ImportFormatFactory is in the build this becomes ImportFormatFactory.Instance.GetFormat(name).
        /// </summary>
        public static ImportFormat Format(string className) =>
            (ImportFormat) Activator.CreateInstance(typeof(ImportFormat).Assembly.GetType("TallaTec.Imports." + className, true), true);

        /// <summary>
        /// Runs the wizard's steps: Reset, Convert of each file (name without extension) into a scratch
        /// database, then the Finish, which merges it into a new main database; returns that database.
        /// </summary>
        public static Model Import(ImportFormat format, params (string name, byte[] data)[] files)
        {
            var db = NewMainDatabase();
            format.Reset();
            var scratch = new XDatabase();
            foreach (var (name, data) in files)
            {
                format.Convert(scratch, new MemoryStream(data), Path.GetFileNameWithoutExtension(name));
            }
            db.ImportDatabase(scratch);
            Flush(db.Name);
            return new Model(db);
        }

        public static Model Import(string className, string fileName, string text, Encoding encoding = null) =>
            Import(Format(className), (fileName, (encoding ?? Encoding.UTF8).GetBytes(text)));

        /// <summary>The cards but templates, by title: "Title [labels] Name=value(type), ...".</summary>
        public static string[] Cards(Model model) => model.Cards.Where(c => !c.IsTemplate).OrderBy(c => c.Title)
            .Select(c => $"{c.Title} [{string.Join(",", model.GetLabelNames(c))}] " +
                         string.Join(", ", c.Fields.Select(f => $"{f.Name}={f.Value}({f.Type})")))
            .ToArray();

        private static XCard Card(Model model, string title) => model.Cards.Single(c => c.Title == title);

        [Fact]
        public void DashlaneCsvFilesGiveALabelEachAndNotes()
        {
            var model = Import(Format("DashlaneCsvFormat"),
                ("credentials.csv", Encoding.UTF8.GetBytes("username,title,password,note,url,category\r\nann,Mail,pw,,https://mail.example,Private\r\n")),
                ("securenotes.csv", Encoding.UTF8.GetBytes("title,note\r\nDoor,1234\r\n")));

            Assert.Equal(new[]
            {
                "Door [Securenotes] ",
                "Mail [Credentials,Private] Username=ann(login), Password=pw(password), Url=https://mail.example(website)",
            }, Cards(model));
            Assert.Equal("note", Card(model, "Door").Type);
            Assert.Equal("1234", Card(model, "Door").Notes);
            Assert.Equal("web_site", Card(model, "Mail").Symbol);
        }

        [Theory]
        [InlineData("ChromeFormat", "Google Chrome")]
        [InlineData("OperaFormat", "Opera")]
        public void ChromiumPasswordsGetTheBrowsersLabel(string className, string label)
        {
            var model = Import(className, "Chrome Passwords.csv", "name,url,username,password\nMail,https://mail.example,ann,pw\n");

            Assert.Equal(new[] {$"Mail [{label}] Login=ann(login), Password=pw(password), Website=https://mail.example(website)"}, Cards(model));
        }

        private const string KEEPASS_XML =
            "<KeePassFile><Meta><EntryTemplatesGroup>T</EntryTemplatesGroup></Meta><Root><Group><UUID>R</UUID><Name>Root</Name>" +
            "<Group><UUID>G</UUID><Name>Email</Name><Entry><IconID>19</IconID>" +
            "<String><Key>Title</Key><Value>Mail</Value></String><String><Key>UserName</Key><Value>ann</Value></String>" +
            "<String><Key>Password</Key><Value ProtectInMemory=\"True\">pw</Value></String><String><Key>URL</Key><Value /></String>" +
            "<String><Key>Notes</Key><Value>note</Value></String></Entry></Group>" +
            "<Group><UUID>T</UUID><Name>Templates</Name><Entry><String><Key>Title</Key><Value>Bank</Value></String></Entry></Group>" +
            "</Group></Root></KeePassFile>";

        [Theory]
        [InlineData("KeePassFormat", "Mail [Email] UserName=ann(login), Password=pw(password), URL=(website)")]
        [InlineData("Keepass2AndroidFormat", "Mail [Email] UserName=ann(login), Password=pw(password)")]
        public void KeePassGroupsBecomeLabelsAndItsTemplatesTemplates(string className, string card)
        {
            var model = Import(className, "Database.xml", KEEPASS_XML);

            Assert.Equal(new[] {card}, Cards(model));
            Assert.Equal("note", Card(model, "Mail").Notes);
            Assert.Equal("email", Card(model, "Mail").Symbol);
            Assert.True(Card(model, "Bank").IsTemplate);
        }

        [Fact]
        public void BitwardenFoldersBecomeLabelsThatColourTheirCards()
        {
            var model = Import("BitwardenJsonFormat", "bitwarden_export.json",
                "{\"folders\":[{\"id\":\"f1\",\"name\":\"Work\"},{\"id\":\"f2\",\"name\":\"Home\"}],\"items\":[" +
                "{\"folderId\":\"f2\",\"name\":\"Mail\",\"favorite\":true,\"login\":{\"username\":\"ann\",\"password\":\"pw\",\"totp\":null," +
                "\"uris\":[{\"uri\":\"https://mail.example\"}]},\"fields\":[{\"name\":\"PIN\",\"value\":\"1234\",\"type\":1}]}," +
                "{\"folderId\":\"f1\",\"name\":\"Desk\",\"notes\":\"room 4\"}]}");

            Assert.Equal(new[]
            {
                "Desk [Work] ",
                "Mail [Home] Login=ann(login), Password=pw(password), One-time password=(one_time_password), " +
                "Website=https://mail.example(website), PIN=1234(password)",
            }, Cards(model));
            Assert.True(Card(model, "Mail").HasStar);
            Assert.NotEqual("dark_green", Card(model, "Mail").Color);
            Assert.NotEqual(Card(model, "Desk").Color, Card(model, "Mail").Color);
        }

        [Fact]
        public void CodeWalletCardsTakeTheirFolders()
        {
            const string line = "---------------------------------------------------";
            var model = Import("CodeWalletFormat", "export.txt",
                $"CodeWallet Pro\r\nexport\r\nof\r\nwallet\r\nFolder: Private > Web\r\n*{line}\r\nMail\r\n{line}\r\n" +
                $"Login: ann\r\nPassword: pw\r\nNotes: first\r\nsecond\r\n*{line}\r\n", Encoding.Unicode);

            Assert.Equal(new[] {"Mail [Private,Web] Login=ann(login), Password=pw(password)"}, Cards(model));
            Assert.Equal("first\nsecond", Card(model, "Mail").Notes);
        }

        [Fact]
        public void PasswordCommanderHtmlGroupsBecomeLabels()
        {
            var model = Import("PasswordCommanderFormat", "master.html",
                "<html><body><font class=\"GroupText\">Master</font><font class=\"GroupText\">Banking</font>" +
                "<font class=\"RecordText\"><b>Bank</b></font><font class=\"RecordText\">User name: ann</font>" +
                "<font class=\"RecordText\">Password: pw</font>" +
                "<table class=\"RecordText\"><tr><td>Notes</td><td>one<br>two</td></tr></table></body></html>");

            Assert.Equal(new[] {"Bank [Banking] User name=ann(login), Password=pw(password)"}, Cards(model));
            Assert.Equal("one\ntwo", Card(model, "Bank").Notes);
        }

        [Fact]
        public void NortonIdentitySafeSitesAndSecureNotes()
        {
            var model = Import("NortonIdentitySafeFormat", "export.csv",
                "url,username,password,name,grouping,extra\r\nhttps://bank.example,ann,pw,Bank,Money,\r\nhttp://sn,,,Door,Home,1234\r\n");

            Assert.Equal(new[]
            {
                "Bank [Money] URL=https://bank.example(website), Username=ann(login), Password=pw(password)",
                "Door [Home] ",
            }, Cards(model));
            Assert.Equal("1234", Card(model, "Door").Notes);
        }

        [Fact]
        public void StickyPasswordAccountsGetTheirLinkedLogins()
        {
            var model = Import("StickyPasswordFormat", "sticky.xml",
                "<root><Database><Groups><Group ID=\"1\" ParentID=\"0\" Name=\"Shopping\" /></Groups><Accounts>" +
                "<Account ID=\"10\" ParentID=\"1\" Name=\"Shop\" Link=\"https://shop.example\" Comments=\"gift cards\">" +
                "<LoginLinks><Login ID=\"11\" ParentID=\"10\" SourceLoginID=\"30\" /></LoginLinks></Account></Accounts>" +
                "<Logins><Login ID=\"30\" Name=\"ann\" Password=\"pw\" /><Login ID=\"31\" Name=\"bob\" Password=\"x\" /></Logins></Database></root>");

            Assert.Equal(new[] {"Shop [Shopping] Login=ann(login), Password=pw(password), Website=https://shop.example(website)"}, Cards(model));
            Assert.Equal("gift cards", Card(model, "Shop").Notes);
        }

        [Fact]
        public void TheProgramsOwnXmlExportImportsIntoAnotherDatabase()
        {
            var db = NewMainDatabase();
            var file = Path.Combine(Path.GetTempPath(), "tallatec-export.xml");
            int card = 0;
            db.Model.ExecuteTransaction(model =>
            {
                var label = model.AddLabel("Work", "gray", false);
                card = model.SaveCard(new XCard.Builder().SetTitle("Mail").AddField("Login", "ann", "login").AddLabel(label).Build());
                return true;
            });
            db.ExportCards(file, ".xml", null);
            Flush(db.Name);

            var imported = Import(Format("TallaTecFormat"), ("export.xml", File.ReadAllBytes(file)));

            Assert.Equal(new[] {"Mail [Work] Login=ann(login)"}, Cards(imported));
            Assert.Equal(card, Card(imported, "Mail").Id);
            Assert.Equal(4, imported.Cards.Count(c => c.IsTemplate));
        }

        [Fact]
        public void OnePassword1puxItemsWithTagsAndSections()
        {
            const string json = "{\"accounts\":[{\"vaults\":[{\"attrs\":{\"name\":\"Personal\"},\"items\":[" +
                "{\"favIndex\":1,\"state\":\"active\",\"categoryUuid\":\"001\",\"overview\":{\"title\":\"Mail\",\"tags\":[\"Work\"]," +
                "\"urls\":[{\"url\":\"https://mail.example\"}]},\"details\":{\"notesPlain\":\"note\",\"loginFields\":[" +
                "{\"value\":\"ann\",\"designation\":\"username\"},{\"value\":\"pw\",\"designation\":\"password\"}]," +
                "\"sections\":[{\"fields\":[{\"title\":\"code\",\"value\":{\"totp\":\"otpauth://totp/x?secret=ABC\"}}," +
                "{\"title\":\"empty\",\"value\":{\"string\":\"\"}}]}]}}," +
                "{\"state\":\"archived\",\"categoryUuid\":\"002\",\"overview\":{\"title\":\"Visa\"},\"details\":{\"sections\":[{\"fields\":[" +
                "{\"title\":\"number\",\"value\":{\"creditCardNumber\":\"4111\"}},{\"title\":\"expiry date\",\"value\":{\"monthYear\":202712}}]}]}}]}]}]}";
            var zip = new MemoryStream();
            using (var file = new ZipFile())
            {
                file.AddEntry("export.data", json);
                file.Save(zip);
            }

            var model = Import(Format("OnePasswordPuxFormat"), ("export.1pux", zip.ToArray()));

            Assert.Equal(new[]
            {
                "Mail [Work] Login=ann(login), Password=pw(password), Website=https://mail.example(website), " +
                "code=otpauth://totp/x?secret=ABC(one_time_password)",
                "Visa [] number=4111(number), expiry date=12/2027(expiry)",
            }, Cards(model));
            Assert.True(Card(model, "Mail").HasStar);
            Assert.True(Card(model, "Visa").IsArchived);
            Assert.Equal("credit_card", Card(model, "Visa").Symbol);
        }

        [Fact]
        public void OnePassword1pifRecordsButFoldersAndTrash()
        {
            const string marker = "***5642bee8-a5ff-11dc-8314-0800200c9a66***\n";
            var model = Import("OnePasswordPifFormat", "data.1pif",
                "{\"typeName\":\"system.folder.Regular\",\"title\":\"Folder\"}\n" + marker +
                "{\"typeName\":\"webforms.WebForm\",\"title\":\"Mail\",\"location\":\"https://mail.example\",\"openContents\":{\"tags\":[\"Work\"]}," +
                "\"secureContents\":{\"fields\":[{\"value\":\"ann\",\"designation\":\"username\"},{\"value\":\"pw\",\"designation\":\"password\"}]," +
                "\"sections\":[{\"fields\":[{\"k\":\"concealed\",\"t\":\"PIN\",\"v\":\"1234\"}]}]}}\n" + marker +
                "{\"typeName\":\"securenotes.SecureNote\",\"title\":\"Door\",\"secureContents\":{\"notesPlain\":\"1234\"}}\n" + marker +
                "{\"typeName\":\"webforms.WebForm\",\"title\":\"Old\",\"trashed\":true}\n" + marker);

            Assert.Equal(new[]
            {
                "Door [] ",
                "Mail [Work] Login=ann(login), Password=pw(password), Website=https://mail.example(website), PIN=1234(password)",
            }, Cards(model));
            Assert.Equal("note", Card(model, "Door").Type);
        }
    }
}
