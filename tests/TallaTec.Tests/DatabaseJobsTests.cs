using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Properties;
using TallaTec.Support;
using Xunit;
using static TallaTec.Tests.ProgramFixture;

namespace TallaTec.Tests
{
    [Collection("Program")]
    public class DatabaseJobsTests
    {
        private static XCard Mail => new XCard.Builder().SetTitle("Mail").SetNotes("hi")
            .AddField("Login", "ann", XTypeUtils.LOGIN_TYPE, XTypeUtils.USERNAME_AUTOFILL)
            .AddField("Password", "p\"w", XTypeUtils.PASSWORD_TYPE, XTypeUtils.CURRENT_PASSWORD_AUTOFILL)
            .AddField("Website", "https://mail.example.com", XTypeUtils.WEBSITE_TYPE, XTypeUtils.URL_AUTOFILL).Build();

        private static int Add(DatabaseModel db, XCard card)
        {
            var id = 0;
            db.Model.ExecuteTransaction(model => (id = model.SaveCard(card)) != 0);
            Flush(db.Name);
            return id;
        }

        [Fact]
        public void ExtraDatabasesAreListedSwitchedOpenedWithTheirStoredPasswordsAndDeleted()
        {
            var manager = DatabaseManager.Instance;
            DatabaseManager.MainDatabaseModel.DeleteDatabase();
            DatabaseManager.MainDatabaseModel.CreateDatabase(Password("main secret"));
            NewExtraDatabase("Work", "work secret");
            ExtraPasswordUtils.SavePassword("Work", Password("work secret"));
            Flush("");

            Assert.Contains("TallaTecWork.db", DatabaseUtils.ListDatabases());
            Assert.True(manager.SetCurrentDatabaseModel("Work"));
            Assert.Equal("Work", DatabaseManager.CurrentDatabaseModel.Name);

            // The program starts again: it finds the extra database beside the main one and, once the
            // main one is unlocked, opens it with the password it stored.
            manager.Init();
            var work = manager.GetDatabaseModel("Work");
            Assert.True(work.IsUnloaded);
            Assert.Equal("", DatabaseManager.CurrentDatabaseModel.Name);
            Assert.True(DatabaseManager.MainDatabaseModel.LoadDatabase(Password("main secret"), false));
            manager.LoadExtraDatabases(false);
            Assert.True(work.IsLoaded);
            Assert.True(work.ValidatePassword(Password("work secret")));

            // The main database keeps that password on a card.
            var card = new Model(DatabaseManager.MainDatabaseModel).Cards.Single(c => c.Title.EndsWith(": Work"));
            Assert.Equal("work secret", card.Fields.Single(f => f.IsPassword).Value);
            Assert.Contains(card.Fields, f => f.Value == "TallaTecWork.db");

            Assert.True(manager.SetCurrentDatabaseModel("Work"));
            manager.DeleteExtraDatabase("Work");
            Assert.Equal("", DatabaseManager.CurrentDatabaseModel.Name);
            Assert.Null(manager.GetDatabaseModel("Work"));
            Assert.DoesNotContain("TallaTecWork.db", DatabaseUtils.ListDatabases());
            Assert.False(PasswordStore.HasPassword("Work"));
        }

        [Fact]
        public void ARenamedDatabaseTakesItsConfigAndStoredPasswordToTheNewName()
        {
            var db = NewExtraDatabase("Old", "old secret");
            db.Config.SetValue("marker", "kept");

            db.RenameDatabase("New");
            Flush("Old");

            Assert.Equal("New", db.Name);
            Assert.Same(db, DatabaseManager.Instance.GetDatabaseModel("New"));
            Assert.Equal(new[] {"TallaTecNew.cfg", "TallaTecNew.db", "TallaTecNew.key"},
                Directory.GetFiles(DataDir, "TallaTec*").Select(Path.GetFileName).Where(f => f.Contains("New") || f.Contains("Old")).OrderBy(f => f));
            Assert.Equal("kept", new DatabaseConfig("New").GetValue<string>("marker"));
            Assert.Equal("old secret", PasswordStore.LoadPassword(db.GetPasswordStoreKey(), "New").GetString());
            DatabaseManager.Instance.DeleteExtraDatabase("New");
        }

        [Fact]
        public void ARestoredBackupBringsBackTheCardsOfItsTimeAndOnlyDatabaseFilesAreTakenForOne()
        {
            var db = NewExtraDatabase("Safe");
            var before = Add(db, Mail);
            var backup = Path.Combine(DataDir, "backup.db");
            db.BackupDatabase(backup);
            Flush(db.Name);
            var after = Add(db, new XCard.Builder().SetTitle("Later").Build());

            Assert.True(DatabaseCipher.CheckFileMagic(backup));
            db.RestoreDatabase(backup, false);
            Assert.True(db.IsUnloaded);
            Assert.True(db.LoadDatabase(Password("secret"), false));
            var model = new Model(db);
            Assert.Equal("Mail", model.GetCard(before).Title);
            Assert.Null(model.GetCard(after));

            File.WriteAllText(backup, "not a database");
            Assert.False(DatabaseCipher.CheckFileMagic(backup));
            DatabaseManager.Instance.DeleteExtraDatabase("Safe");
        }

        [Fact]
        public void TheDatabaseOrChosenCardsAreExportedAsXmlTextAndCsv()
        {
            var db = NewExtraDatabase("Export");
            var mail = db.Model.GetCard(Add(db, Mail));
            Add(db, new XCard.Builder().SetTitle("Idea").SetType("note").SetNotes("secret plan").Build());
            var file = Path.Combine(DataDir, "export");
            // One at a time: a task waiting for its database replaces an earlier one of its kind.
            foreach (var ext in new[] {".xml", ".txt", ".csv"})
            {
                db.ExportCards(file + ext, ext, ext == ".txt" ? new[] {mail} : null);
                Flush(db.Name);
            }

            var titles = XDocument.Load(file + ".xml").Root.Elements("card").Select(c => (string) c.Attribute("title")).ToList();
            Assert.Contains("Mail", titles);
            Assert.Contains("Idea", titles);
            Assert.Contains("Web account", titles);
            Assert.Equal("--------------------------------\nMail\n--------------------------------\nLogin: ann\nPassword: p\"w\n" +
                         "Website: https://mail.example.com\nNOTES\nhi\n\n", File.ReadAllText(file + ".txt"));
            // Only cards with a password go to .csv.
            Assert.Equal("\"Title\",\"Login\",\"Password\",\"URL\",\"Notes\",\"OTP\"\n\"Mail\",\"ann\",\"p\"\"w\",\"https://mail.example.com\",\"hi\",\"\"\n",
                File.ReadAllText(file + ".csv"));
            DatabaseManager.Instance.DeleteExtraDatabase("Export");
        }

        [Fact]
        public void DatabaseConfigAndAppSettingsAreSavedAndReadBack()
        {
            var config = new DatabaseConfig("Config");
            config.SetValue("CloudName", "webdav");
            Assert.DoesNotContain("webdav", Encoding.UTF8.GetString(File.ReadAllBytes(Path.Combine(DataDir, "TallaTecConfig.cfg"))));
            Assert.Equal("webdav", new DatabaseConfig("Config").GetValue<string>("CloudName"));
            config.DeleteConfig();

            Settings.Default.Init();
            var backupTime = new DateTime(2026, 5, 4, 3, 2, 1);
            Settings.Default.PasswordLength = 23;
            Settings.Default.LastBackupTime = backupTime;
            Settings.Default.BackupLocation = "D:\\Backups";
            var file = Path.Combine(DataDir, "TallaTec.config");
            var written = File.GetLastWriteTimeUtc(file);
            Settings.Default.Save();
            // Save writes the file on a worker thread. The test only looks at the file's time until a write
            // is done (Mono fails a write while the file is open for reading), then reads it.
            Assert.True(SpinWait.SpinUntil(() =>
            {
                if (File.GetLastWriteTimeUtc(file) == written)
                {
                    Thread.Sleep(50);
                    return false;
                }
                written = File.GetLastWriteTimeUtc(file);
                Thread.Sleep(200);
                return SettingsUtils.LoadSettings()?.TryGetValue("BackupLocation", out var saved) == true && (string) saved == "D:\\Backups";
            }, 60000));

            var settings = new Settings();
            settings.Init();
            Assert.Equal(23, settings.PasswordLength);
            Assert.Equal(backupTime, settings.LastBackupTime);
            Assert.Equal("D:\\Backups", settings.BackupLocation);
        }
    }
}
