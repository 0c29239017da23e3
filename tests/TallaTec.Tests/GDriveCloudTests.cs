using System;
using Google.Apis.Auth.OAuth2.Responses;
using Newtonsoft.Json;
using Stubs;
using TallaTec.Clouds;
using TallaTec.Database;
using Xunit;

namespace TallaTec.Tests
{
    public class GDriveCloudTests : CloudTests
    {
        private readonly DriveServer _server = new DriveServer();

        public GDriveCloudTests()
        {
            Environment.SetEnvironmentVariable("TALLATEC_CLOUD_ENDPOINT", _server.Url);
        }

        protected override string CloudName => CloudFactory.GDRIVE_NAME;

        // Where the Google sign-in keeps its token (GDriveStore, user "user").
        protected override void StoreCredentials(DatabaseConfig config, bool refused)
        {
            var token = new TokenResponse
            {
                AccessToken = Guid.NewGuid().ToString("N"), TokenType = "Bearer", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow,
            };
            if (!refused)
            {
                _server.AddToken(token.AccessToken, "Ann", "ann@example.com");
            }
            config.SetValue("gdrive_store-user", JsonConvert.SerializeObject(token));
        }

        protected override byte[] CloudCopy(string fileName) => _server.GetFile(fileName);

        [Fact]
        public void TwoComputersSyncThroughGoogleDrive() => TwoComputersShareTheCloudFile();

        public override void Dispose()
        {
            base.Dispose();
            _server.Dispose();
        }
    }
}
