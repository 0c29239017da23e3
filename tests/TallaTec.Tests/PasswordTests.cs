using System;
using System.IO;
using System.Linq;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Ui.Models;
using Xunit;
using static TallaTec.Tests.ProgramFixture;

namespace TallaTec.Tests
{
    [Collection("Program")]
    public class PasswordTests
    {
        private static int[] Save(DatabaseModel db, params XCard[] cards)
        {
            var ids = new int[cards.Length];
            db.Model.ExecuteTransaction(model =>
            {
                for (var i = 0; i < cards.Length; i++)
                {
                    ids[i] = model.SaveCard(cards[i]);
                }
                return true;
            });
            Flush(db.Name);
            return ids;
        }

        private static XCard.Builder Card(string title, string type, string value, string website = null)
        {
            var builder = new XCard.Builder().SetTitle(title).AddField("Field", value, type);
            return website != null ? builder.AddField("Website", website, XTypeUtils.WEBSITE_TYPE, XTypeUtils.URL_AUTOFILL) : builder;
        }

        private static string AnyOf(string chars) => "[" + string.Concat(chars.Select(c => $"\\u{(int) c:x4}")) + "]";

        private static int[] LabelCards(Model model, int labelId) =>
            new XCardList(model, MLabelFactory.CreateLabel(model, labelId)).Select(c => c.Id).OrderBy(id => id).ToArray();

        [Fact]
        public void EachKindOfPasswordKeepsItsLengthAndCharactersAndTheTakenOneGoesToTheHistory()
        {
            var generator = PasswordGenerator.Instance;
            // A word of the shipped list, a number, then the separator between further words.
            var memorable = generator.GetPassword(16, PasswordGenerator.MEMORABLE_TYPE);
            Assert.Equal(16, memorable.Length);
            Assert.Matches($"^[A-Za-z]{{4,8}}[1-9][0-9]{{0,3}}({AnyOf(Settings.Default.SeparatorAlphabet)}[A-Za-z]*)+$", memorable);
            // The longest is mostly words too, not padding.
            Assert.InRange(generator.GetPassword(64, PasswordGenerator.MEMORABLE_TYPE).Count(char.IsLetter), 48, 64);
            Assert.Matches("^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])[A-Za-z0-9]{12}$", generator.GetPassword(12, PasswordGenerator.LETTERS_AND_NUMBERS_TYPE));
            var random = generator.GetPassword(8, PasswordGenerator.RANDOM_TYPE);
            Assert.Matches($"^(?=.*[a-z])(?=.*[A-Z])(?=.*[0-9])(?=.*{AnyOf(Settings.Default.SymbolsAlphabet)}).{{8}}$", random);
            Assert.Matches("^[0-9]{6}$", generator.GetPassword(6, PasswordGenerator.NUMBERS_ONLY_TYPE));
            Settings.Default.ExcludeSimilarCharacters = true;
            Assert.DoesNotMatch("[1lI0O]", generator.GetPassword(64, PasswordGenerator.LETTERS_AND_NUMBERS_TYPE));
            Settings.Default.ExcludeSimilarCharacters = false;

            generator.AddToHistory("older");
            generator.AddToHistory(random);
            Assert.Equal(new[] {random, "older"}, generator.History.Take(2));
            var file = Path.Combine(DataDir, "TallaTecHistory.dat");
            Assert.DoesNotContain("older", File.ReadAllText(file));
            generator.ClearHistory();
            Assert.Empty(generator.History);
            generator.EraseData();
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void AWeakPasswordScoresLowAStrongOneHighAndTheWeakLabelListsItsCard()
        {
            var weak = PasswordStrengthModel.Instance.GetPasswordStrength("password1");
            var strong = PasswordStrengthModel.Instance.GetPasswordStrength("kT9#vQ2!mZx7&Lp4wR");
            Assert.True(weak.Score <= 1);
            Assert.Equal(4, strong.Score);
            Assert.Equal("less than a minute", StrengthIndicator.GetCrackTime(weak.Seconds));
            Assert.Equal("centuries", StrengthIndicator.GetCrackTime(strong.Seconds));

            // Cards saved unscored are scored when their database is opened.
            var db = NewExtraDatabase("Strength");
            var ids = Save(db, Card("Forum", XTypeUtils.PASSWORD_TYPE, "password1").Build(),
                Card("Bank", XTypeUtils.PASSWORD_TYPE, "kT9#vQ2!mZx7&Lp4wR").Build());
            db.UnloadDatabase();
            Assert.True(db.LoadDatabase(Password("secret"), false));
            Assert.Equal(new[] {ids[0]}, LabelCards(new Model(db), -6));
            DatabaseManager.Instance.DeleteExtraDatabase("Strength");
        }

        [Fact]
        public void CardsSharingAPasswordAreUnderTheSamePasswordLabel()
        {
            var db = NewExtraDatabase("Same");
            var ids = Save(db, Card("Mail", XTypeUtils.PASSWORD_TYPE, "shared-Pass-77", "https://mail.example.com").Build(),
                Card("Shop", XTypeUtils.PASSWORD_TYPE, "shared-Pass-77", "https://shop.example.org").Build(),
                Card("Bank", XTypeUtils.PASSWORD_TYPE, "own-Pass-42", "https://bank.example.net").Build());

            Assert.Equal(ids.Take(2).OrderBy(id => id), LabelCards(db.Model, -7));
            Assert.Equal(new[] {"example.org"}, SamePasswordsModel.Instance.GetDomains(db.Model.GetCard(ids[0])));
            DatabaseManager.Instance.DeleteExtraDatabase("Same");
        }

        [Fact]
        public void CardsPastOrNearTheirExpiryAreUnderExpiredOrExpiringAndWarnedAboutOnce()
        {
            var db = NewExtraDatabase("Expiry");
            var soon = DateTime.Today.AddDays(10).ToString("yyyy-MM-dd");
            var ids = Save(db, Card("Old card", XTypeUtils.EXPIRY_TYPE, "01/20").ScoreAndBuild(),
                Card("Passport", XTypeUtils.EXPIRY_TYPE, soon).ScoreAndBuild(),
                Card("New card", XTypeUtils.EXPIRY_TYPE, "12/" + (DateTime.Today.Year + 5)).ScoreAndBuild());

            Assert.Equal(new[] {ids[0]}, LabelCards(db.Model, -9));
            Assert.Equal(new[] {ids[1]}, LabelCards(db.Model, -8));
            DatabaseManager.Instance.SetCurrentDatabaseModel("Expiry");
            Assert.True(ExpiringCardsModel.ShouldWarnExpiringCards());
            Assert.False(ExpiringCardsModel.ShouldWarnExpiringCards());
            DatabaseManager.Instance.DeleteExtraDatabase("Expiry");
        }
    }
}
