/*
 * Runs a local HTTP endpoint that takes JSON requests, sends each to a handler chosen by its type
 * string, and answers in JSON. A background thread waits for each connection, and a callback
 * parses the body and builds a fresh AES-CBC instance for that request. A handshake stores a
 * shared base64 key in _key. Later requests prove they hold that key by sending a nonce, used as
 * the IV, together with that nonce encrypted as the verifier. Replies that pass this check carry a
 * new nonce and verifier, and the handlers check a master password or an issued token before
 * returning logins or queuing a new card.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json;
using TallaTec.Models;

namespace TallaTec.Models
{
    public class HttpService
    {
        /// <summary>
        /// Bit flags for CryptoTransformString. FROM_STRING is zero, so input is read as UTF-8
        /// unless FROM_BASE64 is set, and output is decoded as UTF-8 unless TO_BASE64 is set.
        /// TO_STRING is never tested, so FROM_BASE64 | TO_STRING (3) acts the same as FROM_BASE64
        /// alone.
        /// </summary>
        const int FROM_STRING = 0;
        const int FROM_BASE64 = 1;
        const int TO_STRING = 2;
        const int TO_BASE64 = 4;

        /// <summary>
        /// This is the only prefix added to the listener, so requests are served only at this host
        /// and port.
        /// </summary>
        const string LOCALHOST_URL = "http://localhost:19756/";

        private static HttpService _instance = null;

        private HttpListener _listener;
        private Thread _thread;
        /// <summary>
        /// Volatile so that ThreadFunc's loop sees the value Terminate sets from another thread.
        /// </summary>
        private volatile bool _isTerminating;

        /// <summary>
        /// Maps each request type string to its handler. It is filled once in the constructor, and
        /// a duplicate key would make Add throw.
        /// </summary>
        private Dictionary<string, RequestHandler> _handlers;

        /// <summary>
        /// The base64 AES key from the last successful handshake. While it is null or empty, every
        /// request type except handshake fails verification.
        /// </summary>
        private string _key;
        /// <summary>
        /// Tokens issued by authenticate. Callbacks on different threads share the list, so every
        /// access locks it. Entries are only ever added.
        /// </summary>
        private List<Token> _tokens;

        /// <summary>
        /// JSON request body, and a given type fills only some fields. Verifier, password, url,
        /// token and the account's login and password are base64 ciphertext under the shared key,
        /// with the nonce as the IV.
        /// </summary>
        public class Request
        {
            public const string TEST_HANDSHAKE = "test_handshake";
            public const string HANDSHAKE = "handshake";
            public const string VALIDATE_PASSWORD = "validate_password";
            public const string GET_WEB_ACCOUNTS = "get_web_accounts";
            public const string AUTHENTICATE = "authenticate";
            public const string GET_WEB_ACCOUNTS_2 = "get_web_accounts_2";
            public const string GET_LOGINS = "get_logins";
            public const string ADD_CARD = "add_card";

            public string type;

            /// <summary>
            /// nonce is a base64 IV. verifier is that same nonce text, encrypted with the key under
            /// that IV.
            /// </summary>
            public string verifier;
            public string nonce;

            /// <summary>
            /// Read only by the handshake handler, which verifies with this key and then stores it.
            /// </summary>
            public string key;
            
            public string password;
            public string url;

            public WebAccount account;  // new add_card command

            /// <summary>
            /// Token lifetime in seconds: -1 never expires and -2 is one-time. An omitted value
            /// deserializes to 0, which makes the token expired as soon as any time has passed.
            /// </summary>
            public int expiresin; // time to expire auth token

            public string token;    // security token for new command processing
        }

        /// <summary>
        /// Because the serializer ignores defaults and nulls, a false success and any unset list or
        /// string are left out of the JSON.
        /// </summary>
        public class Response
        {
            public string type;

            public string nonce;
            public string verifier;

            public bool success;

            public string url;

            public List<WebAccount> accounts;
            public List<string> logins;

            public string token;

            public Response(string type)
            {
                this.type = type;
                this.success = false;
            }
        }

        /// <summary>
        /// A random session value that keeps its creation time and a lifetime policy taken from
        /// ExpiresIn.
        /// </summary>
        class Token
        {
            const int TOKEN_SIZE = 16;
            const int NEVER_EXPIRES = -1;
            const int ONE_TIME = -2;

            public string Value { get; private set; }
            private DateTime Time { get; set; }
            private int ExpiresIn { get; set; }

            public Token(int expiresIn)
            {
                Generate();
                Time = DateTime.Now;
                ExpiresIn = expiresIn;
            }

            /// <summary>
            /// 16 random bytes become a 24-character base64 string.
            /// </summary>
            private void Generate()
            {
                D.Func();
                byte[] buffer = new byte[TOKEN_SIZE];

                RNGCryptoServiceProvider gen = new RNGCryptoServiceProvider();
                gen.GetBytes(buffer);
                gen.Dispose();

                Value = Convert.ToBase64String(buffer);
            }

            /// <summary>
            /// Trace for ONE_TIME: the first call sets ExpiresIn to 0 and returns false. Later
            /// calls take the default branch, comparing Now against Time plus 0 seconds, so they
            /// report expired. With 60, the token stays valid until 60 seconds after it was built.
            /// </summary>
            public bool IsExpired()
            {
                switch (ExpiresIn)
                {
                    case NEVER_EXPIRES: return false;
                    case ONE_TIME: ExpiresIn = 0; return false;
                    default: return DateTime.Now > Time.AddSeconds(ExpiresIn);
                }
            }
        }

        /// <summary>
        /// Builds the single instance lazily on first access, with no locking.
        /// </summary>
        public static HttpService Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new HttpService();
                }

                return _instance;
            }
        }

        private HttpService()
        {
            D.Func();
            _tokens = new List<Token>();
            _handlers = new Dictionary<string, RequestHandler>();
            _handlers.Add(Request.TEST_HANDSHAKE, OnTestHandshakeRequest);
            _handlers.Add(Request.HANDSHAKE, OnHandshakeRequest);
            _handlers.Add(Request.VALIDATE_PASSWORD, OnValidatePasswordRequest);
            _handlers.Add(Request.GET_WEB_ACCOUNTS, OnGetWebAccountsRequest);
            _handlers.Add(Request.GET_LOGINS, OnGetLoginsRequest);
            _handlers.Add(Request.ADD_CARD, OnAddCardRequest);
            _handlers.Add(Request.AUTHENTICATE, OnAuthenticateRequest);
            _handlers.Add(Request.GET_WEB_ACCOUNTS_2, OnGetWebAccounts2Request);
        }

        /// <summary>
        /// Any failure while creating or starting the listener is logged, and the thread is then
        /// left unstarted.
        /// </summary>
        public void Start()
        {
            D.Func();
            try
            {
                _listener = new HttpListener();
                _listener.Prefixes.Add(LOCALHOST_URL);
                _listener.Start();
                _thread = new Thread(ThreadFunc);
                _thread.Start();
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }

        /// <summary>
        /// The flag is set before Close so that, once the pending wait in ThreadFunc ends, the loop
        /// sees it and exits. Start must have created the listener first.
        /// </summary>
        public void Terminate()
        {
            D.Func();
            _isTerminating = true;
            _listener.Close();
        }

        /// <summary>
        /// Completion callback for each accepted connection. After the listener is closed,
        /// EndGetContext throws, and that is logged before returning.
        /// </summary>
        private void OnHttpRequest(IAsyncResult result)
        {
            D.Func();

            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
            }
            catch (Exception e)
            {
                D.Error(e);
                return;
            }

            HttpListenerRequest httpRequest = context.Request;
            HttpListenerResponse httpResponse = context.Response;

            try
            {
                // An empty body makes Deserialize return null, and the client then gets a
                // plain-text banner with the default status.
                using (JsonTextReader reader = new JsonTextReader(new StreamReader(httpRequest.InputStream)))
                {
                    JsonSerializer serializer = NewJsonSerializer();

                    Request request = serializer.Deserialize<Request>(reader);

                    if (request != null)
                    {
                        Response response = HandleRequest(request);

                        httpResponse.StatusCode = (int)HttpStatusCode.OK;
                        httpResponse.ContentType = "application/json";

                        // The same serializer writes the reply, so the ignore rules for null and
                        // default values apply to the response.
                        StringWriter writer = new StringWriter();
                        serializer.Serialize(writer, response);

                        WriteHttpResponseContent(httpResponse, writer.ToString());
                    }
                    else
                    {
                        WriteHttpResponseContent(httpResponse, "TallaTec app is listening on localhost:19756");
                    }
                }
            }
            catch (Exception e)
            {
                D.Error(e);
                // Malformed JSON, an unknown or null type, or a decryption error inside a handler
                // all end here as a 400 with the exception text.
                httpResponse.StatusCode = (int)HttpStatusCode.BadRequest;
                WriteHttpResponseContent(httpResponse, e.ToString());
            }
            finally
            {
                // Runs on every path so the client always gets a finished response, even after an
                // error.
                httpResponse.OutputStream.Close();
                httpResponse.Close();
            }
        }

        private static void WriteHttpResponseContent(HttpListenerResponse httpResponse, string content)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(content);
            // The length is set before writing, as HttpListener needs for a fixed-length body.
            httpResponse.ContentLength64 = buffer.Length;
            httpResponse.OutputStream.Write(buffer, 0, buffer.Length);
        }

        private static JsonSerializer NewJsonSerializer()
        {
            return JsonSerializer.Create(new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Ignore,
                NullValueHandling = NullValueHandling.Ignore
            });
        }

        /// <summary>
        /// Key and IV are not set here; VerifyRequest assigns both for each request.
        /// </summary>
        private static AesManaged NewAes()
        {
            return new AesManaged()
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7
            };
        }

        /// <summary>
        /// Handlers fill the response in place. aes arrives with no key, and verification loads the
        /// key and the request nonce into it.
        /// </summary>
        private delegate void RequestHandler(Request request, Response response, Aes aes);

        private Response HandleRequest(Request request)
        {
            D.Func(request.type);

            Response response = new Response(request.type);

            // A new AES object per request keeps key and IV state apart between callbacks, and it
            // is disposed once the handler returns.
            using (AesManaged aes = NewAes())
            {
                // A null type makes ContainsKey throw, which OnHttpRequest turns into a 400.
                if (_handlers.ContainsKey(request.type))
                {
                    RequestHandler handler = _handlers[request.type];
                    handler(request, response, aes);
                }
                else
                {
                    throw new Exception("Unknown request type: " + request.type);
                }
            }

            return response;
        }

        private bool VerifyRequest(Request request, Aes aes)
        {
            D.Func();
            if (String.IsNullOrEmpty(_key))
            {
                D.Print("No key");
                return false;
            }

            return VerifyRequest(request, aes, _key);
        }

        /// <summary>
        /// Load the key, set the IV from the decoded nonce, decrypt the verifier and compare it
        /// with the nonce text. A bad base64 string, a wrong key or IV length, or a padding error
        /// is caught and counts as failure. On success the key and IV stay loaded for the handler.
        /// </summary>
        private bool VerifyRequest(Request request, Aes aes, string key)
        {
            try
            {
                aes.Key = Convert.FromBase64String(key);
                aes.IV = Convert.FromBase64String(request.nonce);

                string s = DecryptString(request.verifier, aes);

                return s == request.nonce;
            }
            catch (Exception e)
            {
                D.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Decrypts with the key and IV left by VerifyRequest, so it must run after verification. A
        /// decryption error is not caught here and becomes a 400.
        /// </summary>
        private bool ValidatePassword(Request request, Aes aes)
        {
            D.Func();

            string password = DecryptString(request.password, aes);
            return DatabaseModel.Instance.ValidatePassword(password);
        }

        /// <summary>
        /// With the flag true, a match returns true only if IsExpired says the token is live, which
        /// also uses up a one-time token. With false, any matching value is accepted whatever its
        /// lifetime. If values repeat, the first match decides.
        /// </summary>
        private bool ValidateToken(Request request, Aes aes, bool ignoreExpired)
        {
            D.Func();

            string tokenValue = DecryptString(request.token, aes);

            lock (_tokens)
            {
                foreach (Token token in _tokens)
                {
                    if (token.Value == tokenValue)
                    {
                        return ignoreExpired ? (!token.IsExpired()) : true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Replaces the IV, so it must come last. Fields encrypted before this call used the
        /// request nonce as their IV, and the client decrypts them with its own nonce.
        /// </summary>
        private void SetResponseVerifier(Response response, Aes aes)
        {
            aes.GenerateIV();

            response.nonce = Convert.ToBase64String(aes.IV);
            response.verifier = EncryptString(response.nonce, aes);
        }

        private string EncryptString(string input, Aes aes)
        {
            // Each call makes a new transform, so every string is encrypted on its own from the
            // current IV and does not continue a CBC chain.
            using (ICryptoTransform transform = aes.CreateEncryptor())
            {
                return CryptoTransformString(input, FROM_STRING | TO_BASE64, transform);
            }
        }
        
        private string DecryptString(string input, Aes aes)
        {
            using (ICryptoTransform transform = aes.CreateDecryptor())
            {
                return CryptoTransformString(input, FROM_BASE64 | TO_STRING, transform);
            }
        }

        private string CryptoTransformString(string input, int flags, ICryptoTransform transform)
        {
            byte[] inputBytes;

            if ((flags & FROM_BASE64) != 0)
            {
                inputBytes = Convert.FromBase64String(input);
            }
            else
            {
                inputBytes = Encoding.UTF8.GetBytes(input);
            }

            // One TransformFinalBlock call handles the whole input, adding PKCS7 padding on
            // encryption and stripping it on decryption.
            byte[] outputBytes = transform.TransformFinalBlock(inputBytes, 0,
                inputBytes.Length);

            if ((flags & TO_BASE64) == 0)
            {
                return Encoding.UTF8.GetString(outputBytes);
            }
            else
            {
                return Convert.ToBase64String(outputBytes);
            }
        }

        /// <summary>
        /// Checks that the client still holds the key stored by the last handshake, without
        /// changing it.
        /// </summary>
        private void OnTestHandshakeRequest(Request request, Response response, Aes aes)
        {
            D.Func();
            if (!VerifyRequest(request, aes))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            response.success = true;

            SetResponseVerifier(response, aes);
        }

        private void OnHandshakeRequest(Request request, Response response, Aes aes)
        {
            D.Func();
            // The client-supplied key is checked against the request's own verifier before it is
            // stored. A failed handshake leaves the earlier key in place.
            if (!VerifyRequest(request, aes, request.key))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            _key = request.key;

            response.success = true;

            SetResponseVerifier(response, aes);
        }

        private void OnValidatePasswordRequest(Request request, Response response, Aes aes)
        {
            D.Func();
            if (!VerifyRequest(request, aes))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            if (ValidatePassword(request, aes))
            {
                response.success = true;
            }
            else
            {
                D.Print("Wrong password");
            }

            // Set even on a wrong password, so a verified client gets a fresh nonce whether or not
            // success is true.
            SetResponseVerifier(response, aes);
        }

        private void OnGetWebAccountsRequest(Request request, Response response, Aes aes)
        {
            D.Func();
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (ValidatePassword(request, aes))
            {
                response.success = true;

                string url = DecryptString(request.url, aes);

                response.accounts = WebAccountModel.Instance.GetWebAccounts(url);

                // The WebAccount objects are overwritten in place, so only ciphertext for login
                // and password reaches the JSON.
                foreach (var account in response.accounts)
                {
                    account.login = EncryptString(account.login, aes);
                    account.password = EncryptString(account.password, aes);
                }  
            }
            else
            {
                D.Print("Wrong password");
            }

            SetResponseVerifier(response, aes);
        }

        private void OnAuthenticateRequest(Request request, Response response, Aes aes)
        {
            D.Func();
            if (!VerifyRequest(request, aes))
            {
                D.Print("Failed to verify extension request");
                return;
            }

            if (ValidatePassword(request, aes))
            {
                response.success = true;

                // The lifetime comes straight from expiresin, and the token value goes back
                // encrypted under the request IV.
                var newToken = new Token(request.expiresin);
                lock (_tokens)
                {
                    _tokens.Add(newToken);
                }
                response.token = EncryptString(newToken.Value, aes);
            }
            else
            {
                D.Print("Wrong password");
            }

            SetResponseVerifier(response, aes);
        }

        private void OnGetWebAccounts2Request(Request request, Response response, Aes aes)
        {
            D.Func();
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            // true here means the token's lifetime is enforced for this request type.
            if (ValidateToken(request, aes, true))
            {
                response.success = true;

                string url = DecryptString(request.url, aes);

                response.accounts = WebAccountModel.Instance.GetWebAccounts(url);

                foreach (var account in response.accounts)
                {
                    account.login = EncryptString(account.login, aes);
                    account.password = EncryptString(account.password, aes);
                }
            }
            else
            {
                D.Print("Invalid token");
            }

            // Echoes the url ciphertext exactly as received, even when the token check fails.
            response.url = request.url;

            SetResponseVerifier(response, aes);
        }

        private void OnGetLoginsRequest(Request request, Response response, Aes aes)
        {
            D.Func();
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            // false here means any issued token is accepted, whatever its lifetime.
            if (ValidateToken(request, aes, false))
            {
                response.success = true;
                
                List<string> logins = EditCardModel.Instance.GetRecentLogins();

                response.logins = new List<string>();

                foreach (var login in logins)
                {
                    response.logins.Add(EncryptString(login, aes));
                }
            }
            else
            {
                D.Print("Invalid token");
            }

            SetResponseVerifier(response, aes);
        }

        private void OnAddCardRequest(Request request, Response response, Aes aes)
        {
            D.Func();
            if (!VerifyRequest(request, aes))
            {
                return;
            }

            if (ValidateToken(request, aes, false))
            {
                string url = DecryptString(request.url, aes);
                // If account is null, this throws and the request ends as a 400.
                string login = DecryptString(request.account.login, aes);
                string password = DecryptString(request.account.password, aes);
                
                // Success is set before the card exists. BeginInvoke queues AddCard on the UI
                // dispatcher and returns at once, so an error while saving does not reach this
                // reply.
                response.success = true;

                App.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                        new Action(() =>
                        {
                            AddCard(url, login, password);
                        })
                    );
            }
            else
            {
                D.Print("Invalid token");
            }

            SetResponseVerifier(response, aes);
        }

        private static void AddCard(string url, string login, string password)
        {
            D.Func();
            string title = url;
            try
            {
                Uri uri = new Uri(url);
                title = uri.GetLeftPart(UriPartial.Path)
                    .TrimEnd('/')
                    .Replace(uri.GetLeftPart(UriPartial.Scheme), String.Empty);
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            XCard.Builder builder = new XCard.Builder()
                .SetTitle(title)
                .SetColor("green")
                .SetSymbol("web_site");

            builder.AddField(Strings.StringModel.GetString("login_field"), login, "login");
            builder.AddField(Strings.StringModel.GetString("password_field"), password, "password");
            builder.AddField(Strings.StringModel.GetString("url_field"), url, "website");

            // The save runs inside the model's transaction helper, and the lambda returns true
            // after SaveCard.
            Model.Instance.ExecuteTransaction(() =>
                {
                    Model.Instance.SaveCard(builder.Build());
                    return true;
                });
        }

        private void ThreadFunc()
        {
            D.Func();
            while (!_isTerminating)
            {
                try
                {
                    // Only one accept is pending at a time. The loop waits until it completes, or
                    // until closing the listener ends it, and then checks the flag again.
                    var result = _listener.BeginGetContext(OnHttpRequest, _listener);
                    result.AsyncWaitHandle.WaitOne();
                    result.AsyncWaitHandle.Close();
                }
                catch (ThreadInterruptedException)
                {
                }
                catch (Exception e)
                {
                    D.Error(e);
                }
            }
        }
    }
}
