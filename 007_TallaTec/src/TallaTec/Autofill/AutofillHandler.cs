/*
 * Serves encrypted requests from an autofill client. HandleRequest picks a handler by the
 * request's type string and gives it a fresh AES-CBC instance. Every handler first checks a
 * nonce-based verifier against the shared key, which a handshake sets. Card, account and login
 * reads also need a session token, issued after password, fast-unlock or authorization-window
 * success. Changes to cards are decrypted here and then deferred through AsyncUtils.Call. Shared
 * state across calls is the handshake key, the token list (guarded by locking the list itself),
 * the save-prompt ignore list and the authorization flags.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Ui;
using TallaTec.Ui.Utils;
using Window = System.Windows.Window;

namespace TallaTec.Autofill
{
    public class AutofillHandler
    {
        public AutofillHandler()
        {
            D.Func();
            
            _authorizationResult = new RottenBool();
            _tokens = new List<AutofillToken>();
            _ignoreList = new AutofillIgnoreList();

            // Maps each wire request type to its handler. HandleRequest throws for any type
            // missing here, so a new request needs both a constant and an entry. The collection
            // initializer would throw at construction if two constants shared a value.
            _handlers = new Dictionary<string, RequestHandler>
            {
                {TEST_HANDSHAKE_REQUEST, OnTestHandshakeRequest},
                {HANDSHAKE_REQUEST, OnHandshakeRequest},
                {AUTHENTICATE_REQUEST, OnAuthenticateRequest},
                {CAN_FAST_UNLOCK_REQUEST, OnCanFastUnlockRequest},
                {FAST_UNLOCK_REQUEST, OnFastUnlockRequest},
                {GET_LOGINS_REQUEST, OnGetLoginsRequest},
                {ADD_ACCOUNT_REQUEST, OnAddAccountRequest},
                {GET_ACCOUNTS_REQUEST, OnGetAccountsRequest},
                {FORM_SUBMIT_REQUEST, OnFormSubmitRequest},
                {GET_CARDS_REQUEST, OnGetCardsRequest},
                {START_AUTHORIZATION_REQUEST, OnStartAuthorizationRequest},
                {GET_AUTHORIZATION_RESULT_REQUEST, OnGetAuthorizationResultRequest},
                {CAN_AUTHORIZE_REQUEST, OnCanAuthorizateRequest},
                {GET_ALL_ACCOUNTS_REQUEST, OnGetAllAccountsRequest},
                {ASSIGN_ACCOUNT_REQUEST, OnAssignAccountRequest},
                {CHANGE_PASSWORD_REQUEST, OnChangePasswordRequest},
                {GET_COUNT_REQUEST, OnGetCountRequest},
                {CHANGE_SUBMIT_REQUEST, OnChangeSubmitRequest},
                {SET_HAS_STAR_REQUEST, OnSetHasStarRequest},
            };
        }

        /// <summary>
        /// These strings are matched exactly against request.type as sent by the client. Because
        /// they are public const, other assemblies compile the values in, so changing one also
        /// needs those assemblies rebuilt.
        /// </summary>
        public const string TEST_HANDSHAKE_REQUEST = "test_handshake";
        public const string HANDSHAKE_REQUEST = "handshake";
        public const string AUTHENTICATE_REQUEST = "authenticate";
        public const string GET_ACCOUNTS_REQUEST = "get_web_accounts_2";
        public const string GET_LOGINS_REQUEST = "get_logins";
        public const string ADD_ACCOUNT_REQUEST = "add_card";
        public const string CAN_FAST_UNLOCK_REQUEST = "can_fast_unlock";
        public const string FAST_UNLOCK_REQUEST = "fast_unlock";
        public const string FORM_SUBMIT_REQUEST = "form_submit";
        public const string GET_CARDS_REQUEST = "get_cards";
        public const string START_AUTHORIZATION_REQUEST = "start_authorization";
        public const string GET_AUTHORIZATION_RESULT_REQUEST = "get_authorization_result";
        public const string CAN_AUTHORIZE_REQUEST = "can_authorize";

        public const string GET_ALL_ACCOUNTS_REQUEST = "get_all_accounts";
        public const string ASSIGN_ACCOUNT_REQUEST = "assign_account";
        public const string CHANGE_PASSWORD_REQUEST = "change_password";
        public const string GET_COUNT_REQUEST = "get_count";
        public const string CHANGE_SUBMIT_REQUEST = "change_submit";
        public const string SET_HAS_STAR_REQUEST = "set_has_star";

        public const int PROTOCOL_VERSION = 13;

        /// <summary>
        /// Each handler fills the given response in place. It uses the per-request Aes, whose Key
        /// and IV are set by VerifyRequest before any decryption.
        /// </summary>
        private delegate void RequestHandler(AutofillRequest request, AutofillResponse response, Aes aes);

        private enum AuthorizationState
        {
            Idle,
            InProgress,
            Success,
            Failure
        }

        private Dictionary<string, RequestHandler> _handlers;
        /// <summary>
        /// Base64 AES key adopted by the last successful handshake. While it is null or empty,
        /// VerifyRequest rejects every request except the handshake.
        /// </summary>
        private string _key;
        /// <summary>
        /// Issued session tokens. Every read and write locks this list, because tokens are added by
        /// handlers and cleared by ResetTokens and EraseData.
        /// </summary>
        private List<AutofillToken> _tokens;
        private AutofillIgnoreList _ignoreList;
        /// <summary>
        /// True from the moment a start-authorization request opens the window until
        /// SetAuthorizationResult is called; while it is true, result polls report success false.
        /// </summary>
        private bool _isAuthorizing;
        /// <summary>
        /// Outcome of the last authorization. It is set back to false once a token has been issued
        /// for it, so one success yields one token.
        /// </summary>
        private RottenBool _authorizationResult;

        /// <summary>
        /// Main data source, read once when the type is initialized; the unlock, authorization and
        /// add-account paths always use it.
        /// </summary>
        private static readonly DataSource DS = DataSourceFactory.GetMainSource();

        /// <summary>
        /// Falls back to the main model when the manager has no model under that name. It returns
        /// null for an unloaded model, so the deferred card writes below silently skip locked
        /// databases.
        /// </summary>
        private static DatabaseModel GetDatabaseModel(string databaseName)
        {
            var dbModel = DatabaseManager.Instance.GetDatabaseModel(databaseName);
            if (dbModel == null)
            {
                dbModel = DS.DatabaseModel;
            }

            return dbModel.IsLoaded ? dbModel : null;
        }

        /// <summary>
        /// Drops every issued token, so clients must authenticate again before card, account or
        /// login reads succeed.
        /// </summary>
        public void ResetTokens()
        {
            D.Func();
            
            lock (_tokens)
            {
                _tokens.Clear();
            }
        }

        /// <summary>
        /// Same as ResetTokens, but also forgets every URL that IgnoreUrl added.
        /// </summary>
        public void EraseData()
        {
            D.Func();
            
            _ignoreList.Reset();
            lock (_tokens)
            {
                _tokens.Clear();
            }
        }

        /// <summary>
        /// In "ask" mode, OnFormSubmit stops without prompting when the ignore list reports the
        /// submitted host.
        /// </summary>
        public void IgnoreUrl(string url)
        {
            D.Func();
            
            _ignoreList.AddUrl(url);
        }

        /// <summary>
        /// Only the mode and padding are fixed here; VerifyRequest overwrites Key and IV from the
        /// stored key and the request nonce. A key that does not decode to a valid AES length makes
        /// that assignment throw.
        /// </summary>
        private static AesManaged NewAes()
        {
            return new AesManaged {Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7};
        }

        /// <summary>
        /// The Aes instance is disposed as soon as the handler returns. Handlers therefore decrypt
        /// everything before queuing deferred work, and the queued lambdas only capture plaintext
        /// values. For an unknown type, the using block still disposes the Aes before the exception
        /// leaves.
        /// </summary>
        public AutofillResponse HandleRequest(AutofillRequest request)
        {
            var response = new AutofillResponse(request.type);

            using (var aes = NewAes())
            {
                if (_handlers.ContainsKey(request.type))
                {
                    _handlers[request.type].Invoke(request, response, aes);
                }
                else
                {
                    throw new Exception("Unknown request type: " + request.type);
                }
            }

            return response;
        }

        private bool VerifyRequest(AutofillRequest request, Aes aes)
        {
            // Before any handshake there is no key, so the request fails and the handler returns
            // with no verifier set.
            if (string.IsNullOrEmpty(_key))
            {
                D.Print("No key");
                return false;
            }

            return VerifyRequest(request, aes, _key);
        }

        /// <summary>
        /// The nonce is the base64 IV. The verifier is that same base64 text encrypted under the
        /// key with that IV, so decrypting it must give back the nonce exactly. Example: a 16-byte
        /// IV gives a 24-character nonce, and the verifier must decrypt to those 24 characters. On
        /// success, aes keeps this Key and IV, which the handler's later Decrypt and Encrypt calls
        /// use. A bad base64 string, a wrong key or IV length, or a padding failure is logged and
        /// returns false.
        /// </summary>
        private bool VerifyRequest(AutofillRequest request, Aes aes, string key)
        {
            try
            {
                aes.Key = Convert.FromBase64String(key);
                aes.IV = Convert.FromBase64String(request.nonce);
                return AutofillCipher.DecryptString(request.verifier, aes) == request.nonce;
            }
            catch (Exception e)
            {
                D.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Must run after VerifyRequest, because the token is decrypted with the Key and IV that
        /// call left in aes. The first token with an equal value decides the result. When
        /// ignoreExpired is true an expired token is rejected; when it is false any matching token
        /// passes, expired or not. A token not in the list returns false.
        /// </summary>
        private bool ValidateToken(AutofillRequest request, Aes aes, bool ignoreExpired)
        {
            D.Func();
            
            var requestToken = AutofillCipher.DecryptString(request.token, aes);
            D.Print("Token: requestToken");

            lock (_tokens)
            {
                foreach (var token in _tokens)
                {
                    if (token.Value == requestToken)
                    {
                        return !ignoreExpired || !token.IsExpired();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// GenerateIV replaces the request IV, so every handler calls this last, after all payload
        /// encryption. The client checks the new nonce and verifier under the shared key the same
        /// way VerifyRequest does.
        /// </summary>
        private void SetResponseVerifier(AutofillResponse response, Aes aes)
        {
            aes.GenerateIV();
            response.nonce = Convert.ToBase64String(aes.IV);
            response.verifier = AutofillCipher.EncryptString(response.nonce, aes);
        }

        /// <summary>
        /// Confirms that the client still holds the stored key, without changing it.
        /// </summary>
        private void OnTestHandshakeRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            if (!VerifyRequest(request, aes))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            response.success = true;

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Unlike the other handlers, this one checks the verifier against the key carried in the
        /// request itself. It then adopts that key for all later requests, replacing any earlier
        /// key.
        /// </summary>
        private void OnHandshakeRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes, request.key))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            _key = request.key;
            response.success = true;

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Success is true only on UWP, and only when Hello can authenticate the main database
        /// under the HelloForAutofill setting.
        /// </summary>
        private void OnCanAuthorizateRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            response.success = MiscUtils.IsUwp() &&
                               Hello.HelloModel.CanAuthenticate(DS.DatabaseModel,
                                   Properties.Settings.Default.HelloForAutofill);

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Reports success whenever the database exists, even if no window is opened. If an earlier
        /// success has not yet been consumed, no window is shown; the next result poll issues a
        /// token straight away. _isAuthorizing is set before the window is queued, so a poll
        /// arriving in between reports not-ready instead of reading a stale result.
        /// </summary>
        private void OnStartAuthorizationRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            if (DS.DatabaseModel.DatabaseExists)
            {
                response.success = true;

                if (!_authorizationResult.Value)
                {
                    _isAuthorizing = true;
                    AsyncUtils.Call(() => { StartAuthorization(); });
                }
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// The next line assumes the AuthenticationWindow constructor registers itself as Instance.
        /// Otherwise Show would be called on null.
        /// </summary>
        private void StartAuthorization()
        {
            D.Func();
            
            if (AuthenticationWindow.Instance == null)
            {
                new AuthenticationWindow();
            }

            AuthenticationWindow.Instance.Show();
            AuthenticationWindow.Instance.TrueActivate();
        }

        /// <summary>
        /// Stores the caller's RottenBool instance itself, and ends the authorization wait.
        /// OnGetAuthorizationResultRequest later sets that same instance's Value to false.
        /// </summary>
        public void SetAuthorizationResult(RottenBool result)
        {
            D.Func(result.Value);

            _authorizationResult = result;
            _isAuthorizing = false;
        }

        /// <summary>
        /// Polled by the client. Success false together with a verifier means "still authorizing",
        /// which differs from a failed verification, where no verifier is set. When the wait is
        /// over, success is true, and a token is returned only if the result is true.
        /// </summary>
        private void OnGetAuthorizationResultRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            if (!VerifyRequest(request, aes))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            if (_isAuthorizing)
            {
                response.success = false;
            }
            else
            {
                response.success = true;
                if (_authorizationResult.Value == true)
                {
                    var token = new AutofillToken(Properties.Settings.Default.AskPassword);
                    lock (_tokens)
                    {
                        _tokens.Add(token);
                    }
                    response.token = AutofillCipher.EncryptString(token.Value, aes);
                    D.Print("New token");
                    // Consumes the result, so the next poll returns success without a token unless
                    // a new authorization succeeds.
                    _authorizationResult.Value = false;
                }
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// The password stays a ProtectedString after decryption. A wrong password still gets a
        /// verifier but leaves success unset and issues no token.
        /// </summary>
        private void OnAuthenticateRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            var password = AutofillCipher.DecryptProtectedString(request.password, aes);
            if (ValidatePassword(password))
            {
                UnlockModel.OnPasswordEntered();
                response.success = true;

                var token = new AutofillToken(Properties.Settings.Default.AskPassword);
                lock (_tokens)
                {
                    _tokens.Add(token);
                }
                response.token = AutofillCipher.EncryptString(token.Value, aes);
            }
            else
            {
                D.Print("Wrong password");
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// A null or empty password fails without touching the database. If the main database is
        /// unloaded, it is first loaded with this password, and extra databases load only if that
        /// worked. The check below runs in both cases. Example: a locked database and the right
        /// password lead to load, extras loaded, validation true, OnUnlocked(false).
        /// </summary>
        private bool ValidatePassword(ProtectedString password)
        {
            D.Func();
            
            if (!ProtectedString.IsNullOrEmpty(password))
            {
                if (DS.DatabaseModel.IsUnloaded)
                {
                    DS.DatabaseModel.LoadDatabase(password, false);
                    if (DS.DatabaseModel.IsLoaded)
                    {
                        DatabaseManager.Instance.LoadExtraDatabases(false);
                    }
                }

                if (DS.DatabaseModel.ValidatePassword(password))
                {
                    UnlockModel.Instance.OnUnlocked(false);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The fast-unlock mode setting is returned only when fast unlock is available.
        /// </summary>
        private void OnCanFastUnlockRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            response.success = UnlockModel.CanFastUnlock();
            if (response.success)
            {
                response.mode = Properties.Settings.Default.FastUnlock;
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// The decrypted fastUnlock value is turned into a password by UnlockModel.FastUnlock, then
        /// takes the same validation path as a typed password. Unlike OnAuthenticateRequest, this
        /// handler does not call UnlockModel.OnPasswordEntered.
        /// </summary>
        private void OnFastUnlockRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            var password =
                UnlockModel.FastUnlock(AutofillCipher.DecryptProtectedString(request.fastUnlock, aes));

            if (ValidatePassword(password))
            {
                response.success = true;

                var token = new AutofillToken(Properties.Settings.Default.AskPassword);
                lock (_tokens)
                {
                    _tokens.Add(token);
                }
                response.token = AutofillCipher.EncryptString(token.Value, aes);
            }
            else
            {
                D.Print("Fast unlock failed");
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Needs an unexpired token. Each card is encrypted in place with the request's key and IV
        /// before return. The url echoed back is the still-encrypted value from the request, even
        /// when the token is invalid.
        /// </summary>
        private void OnGetCardsRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (ValidateToken(request, aes, true))
            {
                response.success = true;
                response.cards = AFCardUtils.GetCards();

                foreach (var card in response.cards)
                {
                    card.Encrypt(aes);
                }
            }
            else
            {
                D.Print("Invalid token");
            }

            response.url = request.url;
            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// The hosts list takes priority over the single url, and both are decrypted before lookup
        /// with the fixed "com.tallatec.any" argument. Each returned account is encrypted in place.
        /// </summary>
        private void OnGetAccountsRequest(
            AutofillRequest request,
            AutofillResponse response,
            Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (ValidateToken(request, aes, true))
            {
                response.success = true;
                if (request.hosts != null)
                {
                    var hosts = AutofillCipher.DecryptList(request.hosts, aes);
                    response.accounts = AFAccountUtils.GetAccounts(hosts, "com.tallatec.any");
                }
                else
                {
                    var url = AutofillCipher.DecryptString(request.url, aes);
                    response.accounts = AFAccountUtils.GetAccounts(url, "com.tallatec.any");
                }

                foreach (var account in response.accounts)
                {
                    account.Encrypt(aes);
                }
            }
            else
            {
                D.Print("Invalid token");
            }

            response.url = request.url;
            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Same token rule as OnGetAccountsRequest, but returns every account with no host filter.
        /// </summary>
        private void OnGetAllAccountsRequest(AutofillRequest request,
            AutofillResponse response,
            Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (ValidateToken(request, aes, true))
            {
                response.success = true;
                response.accounts = AFAccountUtils.GetAllAccounts();

                foreach (var account in response.accounts)
                {
                    account.Encrypt(aes);
                }
            }
            else
            {
                D.Print("Invalid token");
            }

            response.url = request.url;
            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Passes false to ValidateToken, so a matching token is accepted here even after it has
        /// expired. Each recent login is encrypted as a separate string.
        /// </summary>
        private void OnGetLoginsRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (ValidateToken(request, aes, false))
            {
                response.success = true;

                var logins = RecentLoginUtils.GetRecentLogins();
                response.logins = new List<string>();

                foreach (var login in logins)
                {
                    response.logins.Add(AutofillCipher.EncryptString(login, aes));
                }
            }
            else
            {
                D.Print("Invalid token");
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Only the verifier is checked, not a token. Success means the request was accepted; the
        /// card save happens later and may silently do nothing.
        /// </summary>
        private void OnAssignAccountRequest(AutofillRequest request,
            AutofillResponse response,
            Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (request.account != null)
            {
                var href = AutofillCipher.DecryptString(request.href, aes);
                request.account.Decrypt(aes);
                response.success = true;

                AsyncUtils.Call(() => { AssignAccount(request.account, href); });
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Adds a website field holding the page origin to an existing card and turns on autofill.
        /// Nothing is saved if the database is not loaded or the card id is not found.
        /// </summary>
        private static void AssignAccount(AFAccount account, string href)
        {
            D.Func();
            
            var databaseModel = GetDatabaseModel(account.databaseName);
            if (databaseModel == null)
            {
                return;
            }

            var card = databaseModel.Model.GetCard(account.cardId);
            if (card != null)
            {
                var builder = new XCard.Builder(card);
                var website = GetWebsite(href);
                builder.AddField(StringModel.GetString("url_field"), website, "website");
                builder.SetAutofill(true);

                databaseModel.Model.ExecuteTransaction(
                    model =>
                    {
                        model.SaveCard(builder.ScoreAndBuild());
                        return true;
                    });
            }
        }

        private static string GetWebsite(string href)
        {
            try
            {
                return new Uri(href).GetLeftPart(UriPartial.Authority);
            }
            catch (Exception)
            {
                return href;
            }
        }

        /// <summary>
        /// The star flag is read from the decrypted account and applied later to the card named by
        /// databaseName and cardId.
        /// </summary>
        private void OnSetHasStarRequest(AutofillRequest request,
            AutofillResponse response,
            Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (request.account != null)
            {
                request.account.Decrypt(aes);
                response.success = true;

                AsyncUtils.Call(() => { SetHasStar(request.account, request.account.hasStar); });
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Rebuilds the card with the new star flag and saves it in a transaction. A missing
        /// database or card is skipped without error.
        /// </summary>
        private static void SetHasStar(AFAccount account, bool hasStar)
        {
            D.Func();
            
            var databaseModel = GetDatabaseModel(account.databaseName);
            if (databaseModel == null)
            {
                return;
            }

            var card = databaseModel.Model.GetCard(account.cardId);
            if (card != null)
            {
                var builder = new XCard.Builder(card);

                builder.SetHasStar(hasStar);

                databaseModel.Model.ExecuteTransaction(
                    model =>
                    {
                        model.SaveCard(builder.ScoreAndBuild());
                        return true;
                    });
            }
        }

        /// <summary>
        /// Only the verifier is checked. The decrypted account's password replaces the stored one
        /// for that single card.
        /// </summary>
        private void OnChangePasswordRequest(AutofillRequest request,
            AutofillResponse response,
            Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (request.account != null)
            {
                request.account.Decrypt(aes);
                response.success = true;
                AsyncUtils.Call(() => { ChangePassword(request.account); });
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Uses the same lookup as SetHasStar; UpdatePassword on the builder changes only the
        /// password field.
        /// </summary>
        private static void ChangePassword(AFAccount account)
        {
            D.Func();
            
            var databaseModel = GetDatabaseModel(account.databaseName);
            if (databaseModel == null)
            {
                return;
            }

            var card = databaseModel.Model.GetCard(account.cardId);
            if (card != null)
            {
                var builder = new XCard.Builder(card);

                builder.UpdatePassword(account.password);

                databaseModel.Model.ExecuteTransaction(
                    model =>
                    {
                        model.SaveCard(builder.ScoreAndBuild());
                        return true;
                    });
            }
        }

        /// <summary>
        /// The decrypted url is used as the host. An empty savePasswords value is treated as "ask".
        /// </summary>
        private void OnChangeSubmitRequest(AutofillRequest request,
            AutofillResponse response,
            Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (request.account != null)
            {
                var host = AutofillCipher.DecryptString(request.url, aes);
                request.account.Decrypt(aes);
                var option = string.IsNullOrEmpty(request.savePasswords) ? "ask" : request.savePasswords;
                response.success = true;

                AsyncUtils.Call(() => { OnChangeSubmit(host, request.account.oldPassword, request.account.password, option); });
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Only "off" suppresses the prompt; "ask" and every other value behave the same here. A
        /// window lists the host's accounts whose stored password equals the old one, and no window
        /// appears if none match.
        /// </summary>
        private void OnChangeSubmit(string host, string oldPassword, string password, string option)
        {
            D.Func();

            if (option == "off")
            {
                return;
            }
            
            var accounts = AFAccountUtils.GetAccounts(host, "com.tallatec.any");
            var outdated = new List<AFAccount>();
            foreach (var account in accounts)
            {
                if (account.password == oldPassword)
                {
                    outdated.Add(account);
                }
            }

            if (outdated.Count != 0)
            {
                new Ui.ChangePasswordWindow {Host = host, Password = password, Accounts = outdated}.Show();
            }
        }

        /// <summary>
        /// Public entry point that passes straight to UpdatePassword, so masked passwords are
        /// ignored here too.
        /// </summary>
        public static void ChangePassword(string password, List<AFAccount> accounts)
        {
            D.Func();

            UpdatePassword(password, accounts);
        }

        /// <summary>
        /// Decrypts href and the account before the Aes is disposed; the new card is built later by
        /// AddAccount.
        /// </summary>
        private void OnAddAccountRequest(AutofillRequest request,
            AutofillResponse response,
            Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (request.account != null)
            {
                var href = AutofillCipher.DecryptString(request.href, aes);
                request.account.Decrypt(aes);
                response.success = true;

                AsyncUtils.Call(() => { AddAccount(href, request.account); });
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// When title2 is empty, the title falls back to the host of href. The card always goes
        /// into the main data source, unlike updates, which pick a database by name. A
        /// WebAccountsLabelId of 0 is treated as no label.
        /// </summary>
        private static void AddAccount(string href, AFAccount account)
        {
            D.Func();
            
            var title = account.title2;
            if (string.IsNullOrEmpty(title))
            {
                title = MiscUtils.GetHost(href);
            }

            var builder = new XCard.Builder()
                .SetTitle(title)
                .SetColor("green")
                .SetSymbol("web_site")
                .SetHasStar(account.hasStar)
                .ResetUseWebsiteIcon();

            builder.AddField(StringModel.GetString("login_field"), account.login, "login");
            builder.AddField(StringModel.GetString("password_field"), account.password, "password");

            var website = GetWebsite(href);

            builder.AddField(StringModel.GetString("url_field"), website,
                "website");
            builder.SetAutofill(true);

            var labelId = DS.Model.WebAccountsLabelId();
            if (labelId != 0)
            {
                builder.AddLabel(labelId);
            }

            DS.Model.ExecuteTransaction(
                model =>
                {
                    model.SaveCard(builder.ScoreAndBuild());
                    return true;
                });
        }

        /// <summary>
        /// No token is required here. Only the number of matching accounts is returned, never the
        /// accounts themselves.
        /// </summary>
        private void OnGetCountRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            response.success = true;
            
            List<AFAccount> accounts;
            if (request.hosts != null)
            {
                var hosts = AutofillCipher.DecryptList(request.hosts, aes);
                accounts = AFAccountUtils.GetAccounts(hosts, "com.tallatec.any");
            }
            else
            {
                var url = AutofillCipher.DecryptString(request.url, aes);
                accounts = AFAccountUtils.GetAccounts(url, "com.tallatec.any");
            }

            response.count = accounts.Count;
            response.url = request.url;
            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Decrypts host, href and account up front, and defaults an empty savePasswords value to
        /// "ask", before handing off to OnFormSubmit.
        /// </summary>
        private void OnFormSubmitRequest(AutofillRequest request, AutofillResponse response, Aes aes)
        {
            D.Func();
            
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (request.account != null)
            {
                var host = AutofillCipher.DecryptString(request.url, aes);
                var href = AutofillCipher.DecryptString(request.href, aes);
                request.account.Decrypt(aes);
                var option = string.IsNullOrEmpty(request.savePasswords) ? "ask" : request.savePasswords;
                response.success = true;

                AsyncUtils.Call(() => { OnFormSubmit(host, href, request.account, option); });
            }

            SetResponseVerifier(response, aes);
        }

        /// <summary>
        /// Skips all-asterisk passwords, the "off" option, and ignored hosts in "ask" mode. Stored
        /// accounts for this host and login are then compared: found counts those with a password,
        /// and outdated keeps those whose password differs. Example: two stored, one equal and one
        /// different gives outdated 1 and found 2, so an update follows. All equal stops here.
        /// Found 0 leads to saving a new account. "ask" shows a window unless cloud authentication
        /// is in progress; any other option saves at once.
        /// </summary>
        private void OnFormSubmit(string host, string href, AFAccount account, string option)
        {
            D.Func();

            if (IsMaskedPassword(account.password))
            {
                return;
            }

            if (option == "off")
            {
                return;
            }

            if (option == "ask")
            {
                if (_ignoreList.HasUrl(host))
                {
                    return;
                }
            }

            var accounts = AFAccountUtils.GetAccounts(host, account.login);
            var outdated = new List<AFAccount>();
            var found = 0;
            foreach (var acc in accounts)
            {
                if (acc.password != null)
                {                
                    if (acc.password != account.password)
                    {
                        outdated.Add(acc);
                    }

                    found++;    
                }                
            }

            if (outdated.Count == 0 && found != 0)
            {
                D.Print("Passwords are up to date");
                return;
            }

            if (option == "ask")
            {
                if (!DatabaseManager.CurrentDatabaseModel.Cloud.IsAuthenticating)
                {
                    new Ui.SavePasswordWindow {Host = host, Href = href, Account = account, Outdated = outdated}.Show();
                }
            }
            else
            {
                SavePassword(href, account, outdated);
            }
        }

        /// <summary>
        /// Returns true when every character is '*'. An empty string is also true, because the loop
        /// never runs. Example: "****" is true and "**a*" is false.
        /// </summary>
        private static bool IsMaskedPassword(string password)
        {
            foreach (var s in password)
            {
                if (s != '*')
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Updates the outdated accounts when there are any. Otherwise it creates a new card from
        /// the submitted account.
        /// </summary>
        public static void SavePassword(string href, AFAccount account, List<AFAccount> outdated)
        {
            D.Func();

            if (outdated.Count != 0)
            {
                UpdatePassword(account.password, outdated);
            }
            else
            {
                AddAccount(href, account);
            }
        }

        /// <summary>
        /// Each account's card is fetched again inside its own transaction, so a card deleted in
        /// the meantime is skipped, while the transaction still returns true. Accounts in unloaded
        /// databases are skipped.
        /// </summary>
        private static void UpdatePassword(string password, List<AFAccount> accounts)
        {
            D.Func();

            if (IsMaskedPassword(password))
            {
                return;
            }

            foreach (var account in accounts)
            {
                var databaseModel = GetDatabaseModel(account.databaseName);
                if (databaseModel != null)
                {
                    databaseModel.Model.ExecuteTransaction(
                        model =>
                        {
                            var cardId = account.cardId;
                            var card = model.GetCard(cardId);
                            if (card != null)
                            {
                                var builder = new XCard.Builder(card);

                                builder.UpdatePassword(password);

                                model.SaveCard(builder.ScoreAndBuild());
                            }

                            return true;
                        });
                }
            }
        }
    }
}
