using System;
using Stubs;
using TallaTec.Clouds;
using TallaTec.Database;
using Xunit;

namespace TallaTec.Tests
{
    public class DropboxCloudTests : CloudTests
    {
        private readonly DropboxServer _server = new DropboxServer();

        public DropboxCloudTests()
        {
            Environment.SetEnvironmentVariable("TALLATEC_CLOUD_ENDPOINT", _server.Url);
        }

        protected override string CloudName => CloudFactory.DROPBOX_NAME;

        // Where DropboxDriver keeps the token of its sign-in.
        protected override void StoreCredentials(DatabaseConfig config, bool refused)
        {
            var token = Guid.NewGuid().ToString("N");
            if (!refused)
            {
                _server.AddToken(token);
            }
            config.SetValue("dropbox_access_token", token);
        }

        protected override byte[] CloudCopy(string fileName) => _server.GetFile("/" + fileName);

        [Fact]
        public void TwoComputersSyncThroughDropbox() => TwoComputersShareTheCloudFile();

        [Fact]
        public void ARefusedDropboxTokenEndsInTheAuthenticationErrorState() => RefusedCredentialsEndInTheAuthenticationErrorState();

        public override void Dispose()
        {
            base.Dispose();
            _server.Dispose();
        }
    }
}
