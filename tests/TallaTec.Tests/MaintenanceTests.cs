using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using Stubs;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Properties;
using TallaTec.Ui.Models;
using Xunit;
using static TallaTec.Tests.ProgramFixture;

namespace TallaTec.Tests
{
    /// <summary>The jobs that keep a database safe: auto-backup, the update check, the compromised-password check and the premium check.</summary>
    [Collection("Program")]
    public class MaintenanceTests
    {

        private static void WaitWhile(Func<bool> busy)
        {
            for (var i = 0; busy() && i < 600; i++)
            {
                Thread.Sleep(100);
            }
            Assert.False(busy(), "still busy");
        }

        [Fact]
        public void AnAutoBackupIsMadeOnceTheIntervalHasPassedAndNotBefore()
        {
            var db = NewMainDatabase();
            var dir = Path.Combine(DataDir, "backups");
            Directory.CreateDirectory(dir);
            Settings.Default.BackupLocation = dir;
            Settings.Default.BackupInterval = 7;

            Settings.Default.LastBackupTime = DateTime.Now.AddDays(-6);
            AutoBackupModel.Instance.BackupIfDue();
            Flush(db.Name);
            Assert.Empty(Directory.GetFiles(dir));

            Settings.Default.LastBackupTime = DateTime.Now.AddDays(-7).AddMinutes(-1);
            AutoBackupModel.Instance.BackupIfDue();
            Flush(db.Name);
            var backup = Assert.Single(Directory.GetFiles(dir));
            Assert.Equal(File.ReadAllBytes(db.Path), File.ReadAllBytes(backup));
            Assert.False(Settings.Default.LastBackupFailed);
            Assert.InRange(AutoBackupModel.Instance.GetNextBackupTime(), DateTime.Now.AddDays(7).AddMinutes(-1), DateTime.Now.AddDays(7));
        }

        [Fact]
        public void PremiumIsRevokedWhenTheStoreHoldsNoLicenceAndAPurchaseIsNotMade()
        {
            // Paid beforehand, as a stored setting would say; the Store (its stand-in) holds no licence.
            typeof(PremiumModel).GetProperty("IsPurchased").SetValue(PremiumModel.Instance, true);
            Settings.Default.Premium = true;

            PremiumModel.Instance.Check();
            WaitWhile(() => PremiumModel.Instance.IsPurchased || Settings.Default.Premium);

            Assert.False(PremiumModel.Instance.Purchase(out var error));
            Assert.Null(error);
            Assert.False(PremiumModel.Instance.IsPremium);
        }

        [Fact]
        public void TheUpdateCheckTakesANewerVersionOnlyFromAFeedSignedWithTheProgramsKey()
        {
            using (var forged = new UpdateFeedServer(new RSACryptoServiceProvider(2048)))
            using (var feed = new UpdateFeedServer())
            {
                var running = typeof(UpdateModel).Assembly.GetName().Version;
                forged.Publish("https://forged.example/", new Version(running.Major + 1, 0));
                feed.Publish("https://download.example/", new Version(running.Major + 1, 1), new Version(running.Major, running.Minor));

                Settings.Default.UpdatesUrl = forged.Url;
                UpdateModel.Instance.CheckForUpdates(true);
                WaitWhile(() => UpdateModel.Instance.IsChecking);
                Assert.False(UpdateModel.Instance.IsUpdateAvailable);

                Settings.Default.UpdatesUrl = feed.Url;
                UpdateModel.Instance.CheckForUpdates(true);
                WaitWhile(() => UpdateModel.Instance.IsChecking);
                Assert.True(UpdateModel.Instance.IsUpdateAvailable);
                Assert.Equal(new[] {running.Major + 1}, UpdateModel.Instance.Versions.Select(v => v.Major));
                Assert.Equal("https://download.example/", UpdateModel.Instance.DownloadLink);
            }
        }

        [Fact]
        public void TheCompromisedCheckMarksTheCardWhosePasswordTheServiceListsAndNoOther()
        {
            using (var server = new PasswordRangeServer())
            {
                server.Add("letmein");
                server.Add("123456");
                var db = NewMainDatabase();
                int leaked = 0, safe = 0;
                db.Model.ExecuteTransaction(model =>
                {
                    leaked = model.SaveCard(new XCard.Builder().SetTitle("Forum").AddField("Password", "letmein", "password").Build());
                    safe = model.SaveCard(new XCard.Builder().SetTitle("Bank").AddField("Password", "x7#Qv!pL0r-9", "password").Build());
                    return true;
                });
                Flush(db.Name);
                // After a save the program's dispatcher refreshes db.Model (DatabaseUpdated); there is none under tests.
                typeof(Model).GetMethod("UpdateModel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(db.Model, null);

                Settings.Default.CompromisedPasswordsUrl = server.Url + "range/";
                CompromisedPasswordsModel.Instance.CheckPasswords();
                WaitWhile(() => CompromisedPasswordsModel.Instance.IsChecking);

                var label = MLabelFactory.CreateLabel(db.Model, -13);
                Assert.True(label.ContainsCard(db.Model.GetCard(leaked)));
                Assert.False(label.ContainsCard(db.Model.GetCard(safe)));
                Assert.NotEqual(default, CompromisedPasswordsModel.Instance.LastCheckTime);
                // The hashes found are kept protected: the breached password's SHA-1 is not in the file.
                Assert.DoesNotContain("B7A875FC1EA228B9061041B7CEC4BD3C52AB3CE3", File.ReadAllText(Path.Combine(DataDir, "TallaTecCompromised.dat")));
            }
        }
    }
}
