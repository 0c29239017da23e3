using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Stubs;
using TallaTec.Clouds;
using TallaTec.Database;
using Xunit;

namespace TallaTec.Tests
{
    public class OneDriveCloudTests : CloudTests
    {
        private const string ACCOUNT = "uid.utid";
        private readonly GraphServer _server = new GraphServer();

        public OneDriveCloudTests()
        {
            Environment.SetEnvironmentVariable("TALLATEC_CLOUD_ENDPOINT", _server.Url);
        }

        protected override string CloudName => CloudFactory.MSGRAPH_NAME;

        /// <summary>
        /// Where MsGraphDriver keeps its sign-in: the account's id and MSAL's token cache, here holding an access
        /// token for an hour, which MSAL hands out without asking the Microsoft sign-in server (it lists an account
        /// only with a refresh token, which goes unused while the access token is fresh).
        /// </summary>
        protected override void StoreCredentials(DatabaseConfig config, bool refused)
        {
            var token = Guid.NewGuid().ToString("N");
            if (!refused)
            {
                _server.AddToken(token);
            }
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var cache = new JObject
            {
                ["Account"] = new JObject { ["a"] = JObject.FromObject(new
                {
                    home_account_id = ACCOUNT, environment = "login.microsoftonline.com", realm = "utid",
                    local_account_id = "uid", username = "ann@example.com", authority_type = "MSSTS",
                }) },
                ["RefreshToken"] = new JObject { ["r"] = Credential("RefreshToken", "unused") },
                ["AccessToken"] = new JObject { ["t"] = Credential("AccessToken", token, new JObject
                {
                    ["realm"] = "utid", ["target"] = "User.Read Files.ReadWrite.AppFolder",
                    ["cached_at"] = now.ToString(), ["expires_on"] = (now + 3600).ToString(), ["extended_expires_on"] = (now + 3600).ToString(),
                }) },
            };
            config.SetValue("msgraph_account_id", ACCOUNT);
            config.SetValue("msgraph_token_cache", Convert.ToBase64String(Encoding.UTF8.GetBytes(cache.ToString())));
        }

        private static JObject Credential(string type, string secret, JObject more = null)
        {
            var credential = new JObject
            {
                ["home_account_id"] = ACCOUNT, ["environment"] = "login.microsoftonline.com", ["client_id"] = "YOUR_MSGRAPH_CLIENT_ID",
                ["credential_type"] = type, ["secret"] = secret,
            };
            credential.Merge(more ?? new JObject());
            return credential;
        }

        protected override byte[] CloudCopy(string fileName) => _server.GetFile(fileName)?.Data;

        [Fact]
        public void TwoComputersSyncThroughOneDrive() => TwoComputersShareTheCloudFile();

        [Fact]
        public void ARefusedOneDriveTokenEndsInTheAuthenticationErrorState() => RefusedCredentialsEndInTheAuthenticationErrorState();

        public override void Dispose()
        {
            base.Dispose();
            _server.Dispose();
        }
    }
}
