using System;
using System.IO;
using Newtonsoft.Json;
using TallaTec.Clouds;
using TallaTec.Clouds.WebDAV;
using TallaTec.Database;
using Xunit;
using static TallaTec.Tests.ProgramFixture;

namespace TallaTec.Tests
{
    public class WebDavCloudTests : CloudTests
    {
        private readonly WebDavServer _server = new WebDavServer();

        protected override string CloudName => CloudFactory.WEBDAV_NAME;

        private WebDavSettings Settings(bool refused) => new WebDavSettings
        {
            Protocol = "http", Host = "127.0.0.1", Port = new Uri(_server.Url).Port.ToString(), LocalPath = "TallaTec",
            UserName = _server.User, Password = refused ? "wrong" : _server.Password,
        };

        // What WebDavDialog hands the driver once the user presses OK.
        protected override void StoreCredentials(DatabaseConfig config, bool refused) =>
            config.SetValue("webdav_settings", JsonConvert.SerializeObject(Settings(refused)));

        protected override byte[] CloudCopy(string fileName) => _server.GetFile("TallaTec/" + fileName);

        [Fact]
        public void TheChosenCloudIsKeptWithTheDatabaseAndSyncsOnceSignedIn()
        {
            var db = NewDatabase("secret");
            db.SetCloud(CloudName);
            Assert.Equal("WebDAV", db.Cloud.Title);
            Assert.False(db.CanSync);
            Assert.True(db.HasSyncError);

            StoreCredentials(db.Config, false);
            db.Cloud.OnDriverAuthenticationCompleted();
            Assert.True(db.CanSync);
            Assert.False(db.HasSyncError);
            Assert.Equal(_server.User, db.Cloud.StateText);

            DatabaseManager.Instance.Init();
            Assert.Equal(CloudName, Db.Cloud.Name);
            Assert.True(Db.Cloud.CanSync);
        }

        [Fact]
        public void TwoComputersSyncThroughWebDav() => TwoComputersShareTheCloudFile();

        [Fact]
        public void ADatabaseIsRestoredFromTheCloudOnAnotherComputer()
        {
            var db = NewDatabase("secret", "One");
            ChooseCloud(db);
            Sync(db);

            SwitchComputer();
            DatabaseManager.Instance.CreateExtraDatabase(NAME, null);
            ChooseCloud(Db);
            Db.RestoreFromCloud();
            Flush(NAME);
            Assert.True(Db.LastSyncError == 0, Db.LastSyncErrorInfo);
            Assert.True(Db.LoadDatabase(Password("secret"), false));
            Assert.Equal(new[] {"One"}, Cards(Db));
        }

        [Fact]
        public void OverwritingTheCloudCopyEndsAPasswordsMismatch()
        {
            ChooseCloud(NewDatabase("first", "One"));
            Sync(Db);

            SwitchComputer();
            var db = NewDatabase("second", "Two");
            ChooseCloud(db);
            Sync(db, SyncException.PASSWORDS_MISMATCH_ERROR);

            db.OverwriteCloudDatabase();
            Flush(NAME);
            Assert.Equal(File.ReadAllBytes(db.Path), CloudCopy(FILE));
            Sync(db);
        }

        [Fact]
        public void TheCloudCopyIsDeleted()
        {
            var db = NewDatabase("secret", "One");
            ChooseCloud(db);
            Sync(db);

            db.DeleteCloudDatabase();
            Flush(NAME);
            Assert.Null(CloudCopy(FILE));
            Assert.Null(db.Cloud.CloudFileRevision);
        }

        [Fact]
        public void AWrongPasswordEndsInTheAuthenticationErrorState() => RefusedCredentialsEndInTheAuthenticationErrorState();

        [Fact]
        public void TheTestButtonTellsAWrongPassword()
        {
            Assert.True(new WebDavDriver(Settings(false)).Test(out var error));
            Assert.False(new WebDavDriver(Settings(true)).Test(out error));
            Assert.Equal(Strings.StringModel.GetString("webdav_401_error"), error);
        }

        [Fact]
        public void SigningOutForgetsTheServerAndTheSyncState()
        {
            var db = NewDatabase("secret", "One");
            ChooseCloud(db);
            Sync(db);

            db.Cloud.Reset();
            Assert.Equal(CloudName, db.Cloud.Name);
            Assert.False(db.CanSync);
            Assert.Null(db.Config.GetValue<string>("webdav_settings"));
            Assert.Null(db.Cloud.UserEmail);
            Assert.Null(db.Cloud.CloudFileRevision);
        }

        public override void Dispose()
        {
            base.Dispose();
            _server.Dispose();
        }
    }
}
