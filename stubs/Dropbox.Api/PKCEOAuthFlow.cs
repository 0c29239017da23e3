/*
 * Stand-in for the PKCE sign-in of the Dropbox.Api package (namespace Dropbox.Api), which is not served here: only
 * the members that Clouds/Dropbox/DropboxDriver.cs calls. GetAuthorizeUri builds the www.dropbox.com/oauth2/authorize
 * link with an S256 code challenge; ProcessCodeFlowAsync reads the redirect and redeems its code, with the code
 * verifier, at oauth2/token. TALLATEC_CLOUD_ENDPOINT, when set, replaces both hosts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Dropbox.Api
{
    public enum OAuthResponseType
    {
        Code,
    }

    public enum TokenAccessType
    {
        Offline,
    }

    public enum IncludeGrantedScopes
    {
        None,
    }

    public class OAuth2Response
    {
        internal OAuth2Response(string accessToken, string refreshToken)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }

        public string AccessToken { get; }

        public string RefreshToken { get; }
    }

    public class PKCEOAuthFlow
    {
        private readonly string _codeVerifier;

        public PKCEOAuthFlow()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            _codeVerifier = Base64Url(bytes);
        }

        public Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, string redirectUri, string state,
            bool forceReapprove, bool disableSignup, string requireRole, bool forceReauthentication,
            TokenAccessType tokenAccessType, string[] scopeList, IncludeGrantedScopes includeGrantedScopes)
        {
            string challenge;
            using (var sha = SHA256.Create())
            {
                challenge = Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(_codeVerifier)));
            }

            // Parameters left null are not sent.
            var query = new Dictionary<string, string>
            {
                ["response_type"] = oauthResponseType.ToString().ToLowerInvariant(),
                ["client_id"] = clientId,
                ["redirect_uri"] = redirectUri,
                ["state"] = state,
                ["code_challenge"] = challenge,
                ["code_challenge_method"] = "S256",
                ["token_access_type"] = tokenAccessType.ToString().ToLowerInvariant(),
                ["scope"] = scopeList == null ? null : string.Join(" ", scopeList),
                ["force_reapprove"] = forceReapprove ? "true" : null,
                ["disable_signup"] = disableSignup ? "true" : null,
                ["require_role"] = requireRole,
                ["force_reauthentication"] = forceReauthentication ? "true" : null,
            };

            return new Uri(DropboxClient.Host("https://www.dropbox.com/") + "oauth2/authorize?" + string.Join("&",
                query.Where(p => p.Value != null).Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value))));
        }

        /// <summary>
        /// Reads the code from the redirect Dropbox sent the browser to, after checking its state, and redeems it.
        /// </summary>
        public async Task<OAuth2Response> ProcessCodeFlowAsync(Uri responseUri, string appKey, string redirectUri, string state)
        {
            var query = HttpUtility.ParseQueryString(responseUri.Query);
            if (query["error"] != null)
            {
                throw new Exception($"Dropbox sign-in failed: {query["error"]} {query["error_description"]}");
            }

            if (query["state"] != state)
            {
                throw new ArgumentException("The redirect's state is not the one sent", nameof(responseUri));
            }

            var form = new Dictionary<string, string>
            {
                { "grant_type", "authorization_code" },
                { "code", query["code"] },
                { "client_id", appKey },
                { "code_verifier", _codeVerifier },
            };
            if (redirectUri != null)
            {
                form.Add("redirect_uri", redirectUri);
            }

            var token = await DropboxClient.RequestTokenAsync(form);
            return new OAuth2Response((string) token["access_token"], (string) token["refresh_token"]);
        }

        private static string Base64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
