using System.IO;
using System.Linq;
using System.Text;
using TallaTec.Database;
using TallaTec.Imports;
using Xunit;

namespace TallaTec.Tests
{
    /// <summary>
    /// The sources picked by name in the import wizard read an export of their vendor, written here,
    /// through the wizard's steps (ImportTests.Import) into a new main database.
    /// </summary>
    [Collection("Program")]
    public class ImportSourcesTests
    {
        /// <summary>The cards but templates, by title: "Title [labels] type=value, ... #notes *(star) (note)".</summary>
        private static string[] Cards(Model model) => model.Cards.Where(c => !c.IsTemplate).OrderBy(c => c.Title)
            .Select(c => string.Join(" ", new[]
            {
                c.Title, $"[{string.Join(",", model.GetLabelNames(c))}]", string.Join(", ", c.Fields.Select(f => $"{f.Type}={f.Value}")),
                string.IsNullOrEmpty(c.Notes) ? "" : "#" + c.Notes, c.HasStar ? "*" : "", c.Type == "note" ? "(note)" : "",
            }.Where(s => s.Length > 0)))
            .ToArray();

        [Theory]
        [InlineData("LastPass", "url,username,password,totp,extra,name,grouping,fav\n" +
            "https://bank.example.com,carl,pw3,JBSWY3DPEHPK3PXP,,Bank,Finance,1\nhttp://sn,,,,Door code 1234,Door,Home,0\n", new[]
        {
            "Bank [Finance] website=https://bank.example.com, login=carl, password=pw3, one_time_password=JBSWY3DPEHPK3PXP *",
            "Door [Home] #Door code 1234 (note)",
        })]
        [InlineData("Avast Passwords", "name,web,login,password\nMail,https://mail.example.com,ann,pw1\n", new[]
            {"Mail [] website=https://mail.example.com, login=ann, password=pw1"})]
        [InlineData("Avira Password Manager", "name,website,username,secondary_username,password,notes\n" +
            "Shop,https://shop.example.com,bob,,pw2,\"Gift card, in drawer\"\n", new[]
            {"Shop [] website=https://shop.example.com, login=bob, password=pw2 #Gift card, in drawer"})]
        [InlineData("True Key", "kind,autologin,protectedWithPassword,favorite,name,url,login,password,memo\n" +
            "login,true,false,true,Mail,https://mail.example.com,kim,pw12,\nnote,false,false,false,Safe,,,,Combination 12-34\n", new[]
            {"Mail [] website=https://mail.example.com, login=kim, password=pw12 *", "Safe [] #Combination 12-34 (note)"})]
        [InlineData("Universal Password Manager (UPM)", "Router,admin,pw13,http://router.example.com,Basement\n", new[]
            {"Router [] login=admin, password=pw13, website=http://router.example.com #Basement"})]
        [InlineData("Zoho Vault", "Password Name,Password URL,Notes,Favorite,SecretData,Folder Name\n" +
            "Wiki,https://wiki.example.com,,0,\"User Name: max\nPassword: pw15\",Work\n", new[]
            {"Wiki [Work] website=https://wiki.example.com, login=max, password=pw15"})]
        [InlineData("SplashID", "Type,Field 1,Field 2,Field 3,Field 4,Field 5,Field 6,Field 7,Field 8,Field 9,Date Modified,Notes,Category\n" +
            "Web Logins,Shop,fay,pw7,https://shop.example.com,,,,,,01/02/2020,,Personal\n" +
            "Credit Cards,Visa,4111111111111111,12/28,,,,,,,01/02/2020,Blue card,Finance\n", new[]
        {
            "Shop [Personal] login=fay, password=pw7, website=https://shop.example.com",
            "Visa [Finance] text=4111111111111111, text=12/28 #Blue card",
        })]
        [InlineData("Secrets", "Title,Username,Password,URL,Notes,Folder\nForum,dave,pw4,https://forum.example.com,,Hobby\n", new[]
            {"Forum [Hobby] login=dave, password=pw4, website=https://forum.example.com"})]
        [InlineData("SecureWord", "Name,Login,Password,Website,PIN\nPhone,,,,4321\n", new[] {"Phone [] pin=4321"})]
        [InlineData("SPB Wallet", "Folder,Title,User name,Password,Notes\nWork,VPN,gus,pw6,Token on desk\n", new[]
            {"VPN [Work] login=gus, password=pw6 #Token on desk"})]
        [InlineData("Steganos Password Manager", "Titel;Benutzername;Passwort;Internetadresse;Kommentar;Kategorie\n" +
            "Bank;erik;pw8;https://bank.example.de;PIN im Safe;Finanzen\n", new[]
            {"Bank [Finanzen] login=erik, password=pw8, website=https://bank.example.de #PIN im Safe"})]
        [InlineData("Subsembly Wallet", "Name\tBenutzername\tKennwort\tWebseite\nPost\tida\tpw9\thttps://post.example.de\n", new[]
            {"Post [] login=ida, password=pw9, website=https://post.example.de"})]
        [InlineData("Trend Micro Password Manager", "Name,URL,Username,Password,Note\nCloud,https://cloud.example.com,jan,pw10,\n", new[]
            {"Cloud [] website=https://cloud.example.com, login=jan, password=pw10"})]
        [InlineData("The Vault", "\"Visible,Wifi\",\"Key: abc\",Home\n", new[] {"Wifi [Home] #Key: abc (note)"})]
        [InlineData("eWallet", "Category: Web\nCard Bank\nUser Name: ann\n\nCard Mail\nUser Name: bob", new[]
            {"Bank [Web] login=ann", "Mail [Web] login=bob"})]
        [InlineData("S10 Password Vault", "Home\\Router\tadmin\tpw13\t\t\tBasement\n", new[]
            {"Router [Home] login=admin, password=pw13, website= #Basement"})]
        [InlineData("WinAuth", "otpauth://totp/GitHub:lea%40example.com?secret=JBSWY3DPEHPK3PXP&issuer=GitHub\n", new[]
            {"GitHub [] login=lea@example.com, one_time_password=otpauth://totp/GitHub:lea%40example.com?secret=JBSWY3DPEHPK3PXP&issuer=GitHub"})]
        public void EachSourceGivesTheCardsAndLabelsOfItsExport(string source, string export, string[] cards)
        {
            var format = ImportFormatFactory.Instance.GetFormat(source);
            Assert.Equal(cards, Cards(ImportTests.Import(format, ("export.csv", Encoding.UTF8.GetBytes(export)))));
        }

        [Fact]
        public void AFileWhoseFirstLineNamesNoneOfTheSourcesColumnsFailsTheImport()
        {
            var keePassXml = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<KeePassFile><Root><Group><Entry/></Group></Root></KeePassFile>\n";
            Assert.Throws<InvalidDataException>(() => ImportTests.Import(ImportFormatFactory.Instance.GetFormat("LastPass"),
                ("export.csv", Encoding.UTF8.GetBytes(keePassXml))));
        }
    }
}
