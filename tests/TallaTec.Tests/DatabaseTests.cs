using System.IO;
using System.Linq;
using System.Text;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Ui.Models;
using Xunit;
using static TallaTec.Tests.ProgramFixture;

namespace TallaTec.Tests
{
    [Collection("Program")]
    public class DatabaseTests
    {

        private static void Reopen(DatabaseModel db, string password)
        {
            Flush(db.Name);
            db.UnloadDatabase();
            Assert.True(db.LoadDatabase(Password(password), false));
        }

        [Fact]
        public void ANewDatabaseIsWrittenEncryptedAndOpensOnlyWithItsPassword()
        {
            var db = NewMainDatabase("first secret");

            var file = File.ReadAllBytes(db.Path);
            Assert.Equal(new byte[] {5, 5, 1}, file.Take(3));
            Assert.DoesNotContain("<database", Encoding.UTF8.GetString(file));
            Assert.DoesNotContain("card", Encoding.UTF8.GetString(file));

            db.UnloadDatabase();
            Assert.False(db.LoadDatabase(Password("wrong secret"), false));
            Assert.True(db.IsUnloaded);
            Assert.True(db.LoadDatabase(Password("first secret"), false));

            // The new database holds the templates the program adds cards from.
            var templates = new XCardList(new Model(db), MLabelFactory.CreateLabel(db.Model, -2));
            Assert.Equal(new[] {101, 102, 105, 120}, templates.Select(c => c.Id).OrderBy(id => id));
            Assert.Equal("Web account", templates.Single(c => c.Id == 102).Title);
        }

        [Fact]
        public void CardAndLabelEditsAreKeptAfterReopening()
        {
            var db = NewMainDatabase("secret");
            int work = 0, home = 0, kept = 0, trashed = 0, archived = 0, removed = 0;
            db.Model.ExecuteTransaction(model =>
            {
                work = model.AddLabel("Work", "0xff00acc1", false);
                home = model.AddLabel("Home", "gray", false);
                kept = model.SaveCard(new XCard.Builder().SetTitle("Mail").AddField("Login", "ann", "login").AddLabel(work).Build());
                trashed = model.SaveCard(new XCard.Builder().SetTitle("Old bank").Build());
                archived = model.SaveCard(new XCard.Builder().SetTitle("Forum").Build());
                removed = model.SaveCard(new XCard.Builder().SetTitle("Spam").Build());
                return true;
            });
            db.Model.ExecuteTransaction(model =>
            {
                model.RenameLabel(work, "Office");
                model.SetLabelColor(work, "0xffe63b2e");
                model.PinLabelToTop(work, true);
                model.DeleteLabel(home);
                model.SetCardStar(kept, true);
                model.DeleteCard(trashed);
                model.ArchiveCard(archived);
                model.DeleteCard(removed);
                model.DeleteCard(removed);
                return true;
            });

            Reopen(db, "secret");
            var reopened = new Model(db);

            var label = reopened.GetLabel(work);
            Assert.Equal("Office", label.Name);
            Assert.Equal("0xffe63b2e", label.Color);
            Assert.True(label.IsPinToTop);
            Assert.Null(reopened.GetLabel(home));
            var card = reopened.GetCard(kept);
            Assert.True(card.HasStar);
            Assert.Equal(new[] {work}, card.LabelIds);
            Assert.Equal("ann", card.Fields.Single().Value);
            Assert.True(reopened.GetCard(trashed).IsDeleted);
            Assert.True(reopened.GetCard(archived).IsArchived);
            Assert.Null(reopened.GetCard(removed));

            reopened.ExecuteTransaction(model =>
            {
                model.RestoreCard(trashed);
                model.UnarchiveCard(archived);
                return true;
            });
            Reopen(db, "secret");
            reopened = new Model(db);
            Assert.False(reopened.GetCard(trashed).IsDeleted);
            Assert.False(reopened.GetCard(archived).IsArchived);
        }

        [Fact]
        public void CardsAreFoundByLabelAndByText()
        {
            var db = NewMainDatabase("secret");
            int family = 0;
            db.Model.ExecuteTransaction(model =>
            {
                family = model.AddLabel("Family", "gray", false);
                model.SaveCard(new XCard.Builder().SetTitle("Café Rosé").SetNotes("table for two").AddLabel(family).Build());
                model.SaveCard(new XCard.Builder().SetTitle("Bank").AddField("Login", "rose.smith", "login").Build());
                model.SaveCard(new XCard.Builder().SetTitle("Hidden").AddField("Password", "rose", "password").Build());
                model.SaveCard(new XCard.Builder().SetTitle("Deleted rose").SetIsDeleted(true).Build());
                return true;
            });
            var all = MLabelFactory.CreateLabel(db.Model, -1);

            Assert.Equal(new[] {"Café Rosé"}, new XCardList(db.Model, MLabelFactory.CreateLabel(db.Model, family)).Select(c => c.Title));
            // Accents are ignored, hidden fields and cards in trash are not searched.
            Assert.Equal(new[] {"Bank", "Café Rosé"}, new XCardList(db.Model, all, "rose").Select(c => c.Title).OrderBy(t => t));
            Assert.Equal(new[] {"Café Rosé"}, new XCardList(db.Model, all, "two rose").Select(c => c.Title));
            Assert.Empty(new XCardList(db.Model, all, "rose three"));
        }

        [Fact]
        public void AfterAPasswordChangeOnlyTheNewPasswordOpensTheDatabase()
        {
            var db = NewMainDatabase("old password");
            db.ChangePassword(Password("new password"));
            Flush(db.Name);

            db.UnloadDatabase();
            Assert.False(db.LoadDatabase(Password("old password"), false));
            Assert.True(db.LoadDatabase(Password("new password"), false));
            Assert.True(db.ValidatePassword(Password("new password")));
        }
    }
}
