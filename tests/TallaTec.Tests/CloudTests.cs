using System;
using System.IO;
using System.Linq;
using System.Threading;
using TallaTec.Clouds;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Ui.Models;
using Xunit;
using static TallaTec.Tests.ProgramFixture;

namespace TallaTec.Tests
{
    /// <summary>
    /// The cloud jobs through SyncModel on real databases. Each cloud's class starts its server, points the
    /// program at it and signs in as the sign-in would end: its credentials stored where the driver reads them.
    /// Two computers sharing a cloud file are this program started over one Data folder and then over another.
    /// </summary>
    [Collection("Program")]
    public abstract class CloudTests : IDisposable
    {
        protected const string NAME = "Shared";
        protected static readonly string FILE = DatabaseUtils.GetDatabaseFileName(NAME);
        private static readonly string OTHER_DATA_DIR = DataDir + ".other";
        private static bool _onOtherComputer;

        protected CloudTests()
        {
            // Left by a run that was stopped midway.
            if (Directory.Exists(OTHER_DATA_DIR) && !_onOtherComputer)
            {
                Directory.Delete(OTHER_DATA_DIR, true);
            }
        }

        protected abstract string CloudName { get; }

        /// <summary>Stores credentials where the driver reads them: ones the server takes, or ones it refuses.</summary>
        protected abstract void StoreCredentials(DatabaseConfig config, bool refused);

        /// <summary>The server's copy of the cloud file, or null.</summary>
        protected abstract byte[] CloudCopy(string fileName);

        protected static DatabaseModel Db => DatabaseManager.Instance.GetDatabaseModel(NAME);

        protected static DatabaseModel NewDatabase(string password, params string[] cards)
        {
            DatabaseManager.Instance.CreateExtraDatabase(NAME, Password(password));
            var model = new Model(Db);
            model.ExecuteTransaction(m => cards.All(title => m.SaveCard(new XCard.Builder().SetTitle(title).Build()) != 0));
            Flush(NAME);
            return Db;
        }

        /// <summary>Chooses this cloud for the database and signs in.</summary>
        protected void ChooseCloud(DatabaseModel db, bool refused = false)
        {
            db.SetCloud(CloudName);
            StoreCredentials(db.Config, refused);
            db.Cloud.OnDriverAuthenticationCompleted(); // what the driver calls when its sign-in ends
        }

        protected static void Sync(DatabaseModel db, int expectedError = 0)
        {
            db.SyncDatabase();
            Flush(db.Name);
            Assert.True(db.LastSyncError == expectedError, $"sync error {db.LastSyncError}: {db.LastSyncErrorInfo}");
        }

        protected static string[] Cards(DatabaseModel db)
        {
            var model = new Model(db);
            return new XCardList(model, MLabelFactory.CreateLabel(model, MLabel.ALL_CARDS_ID)).Select(c => c.Title).OrderBy(t => t).ToArray();
        }

        /// <summary>The program on the other computer: it starts again over that computer's Data folder.</summary>
        protected static void SwitchComputer()
        {
            Flush(NAME);
            Directory.CreateDirectory(OTHER_DATA_DIR);
            Directory.Move(DataDir, DataDir + ".swap");
            Directory.Move(OTHER_DATA_DIR, DataDir);
            Directory.Move(DataDir + ".swap", OTHER_DATA_DIR);
            _onOtherComputer = !_onOtherComputer;
            DatabaseManager.Instance.Init();
        }

        protected void TwoComputersShareTheCloudFile()
        {
            var db = NewDatabase("secret", "One", "Doomed");
            ChooseCloud(db);
            Assert.Null(CloudCopy(FILE));
            Sync(db);
            Assert.Equal(File.ReadAllBytes(db.Path), CloudCopy(FILE));

            SwitchComputer();
            db = NewDatabase("secret", "Two");
            ChooseCloud(db);
            Sync(db);
            Assert.Equal(new[] {"Doomed", "One", "Two"}, Cards(db));
            // A file's revision is its time of change to the second: the next change comes a second later.
            Thread.Sleep(1000);
            var model = new Model(db);
            var doomed = new XCardList(model, MLabelFactory.CreateLabel(model, MLabel.ALL_CARDS_ID)).Single(c => c.Title == "Doomed").Id;
            model.ExecuteTransaction(m => m.DeleteCard(doomed) && m.DeleteCard(doomed));
            Sync(db);

            SwitchComputer();
            db = Db;
            Assert.True(db.LoadDatabase(Password("secret"), false));
            Sync(db);
            Assert.Equal(new[] {"One", "Two"}, Cards(db));
            Assert.Null(new Model(db).GetCard(doomed));
        }

        protected void RefusedCredentialsEndInTheAuthenticationErrorState()
        {
            var db = NewDatabase("secret", "One");
            ChooseCloud(db, true);
            Assert.True(db.CanSync);

            Sync(db, SyncException.AUTHENTICATION_ERROR);
            Assert.True(db.HasSyncError);
            Assert.Equal(Strings.StringModel.GetString("authentication_error_state"), db.SyncErrorText);
            Assert.Null(CloudCopy(FILE));
        }

        public virtual void Dispose()
        {
            if (Directory.Exists(OTHER_DATA_DIR))
            {
                if (_onOtherComputer)
                {
                    SwitchComputer();
                }
                Directory.Delete(OTHER_DATA_DIR, true);
            }
            if (Db != null)
            {
                Flush(NAME);
                DatabaseManager.Instance.DeleteExtraDatabase(NAME);
            }
            Environment.SetEnvironmentVariable("TALLATEC_CLOUD_ENDPOINT", null);
        }
    }
}
