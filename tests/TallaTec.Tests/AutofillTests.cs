using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using Newtonsoft.Json;
using TallaTec.Autofill;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Properties;
using Xunit;
using static TallaTec.Tests.ProgramFixture;

namespace TallaTec.Tests
{
    /// <summary>
    /// The browser extension's jobs: the service is started as the program starts it, and each test
    /// talks to http://localhost:19756/ as the extension does, over a key it pairs with.
    /// </summary>
    [Collection("Program")]
    public class AutofillTests : IClassFixture<AutofillTests.Service>
    {
        public sealed class Service : IDisposable
        {
            public Service() => AutofillService.Instance.Start();

            public void Dispose() => AutofillService.Instance.Stop();
        }

        private static string NewKey() => Convert.ToBase64String(Aes.Create().Key);

        private readonly string _key = NewKey();
        private string _token;

        /// <summary>
        /// Sends a request as the extension does: nonce = IV, verifier = AES(nonce), every text field
        /// encrypted on its own. Checks the answer's verifier and gives it back decrypted.
        /// </summary>
        private AutofillResponse Send(AutofillRequest request, string key = null)
        {
            using (var aes = new AesManaged {Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7, Key = Convert.FromBase64String(key ?? _key)})
            {
                var iv = aes.IV;
                request.nonce = Convert.ToBase64String(iv);
                request.verifier = AutofillCipher.EncryptString(request.nonce, aes);
                request.password = AutofillCipher.EncryptString(request.password, aes);
                request.fastUnlock = AutofillCipher.EncryptString(request.fastUnlock, aes);
                request.url = AutofillCipher.EncryptString(request.url, aes);
                request.href = AutofillCipher.EncryptString(request.href, aes);
                request.token = AutofillCipher.EncryptString(request.token ?? _token, aes);
                request.hosts = request.hosts?.Select(h => AutofillCipher.EncryptString(h, aes)).ToList();
                request.account?.Encrypt(aes);

                var json = new WebClient().UploadString("http://localhost:19756/",
                    JsonConvert.SerializeObject(request, new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore}));
                var response = JsonConvert.DeserializeObject<AutofillResponse>(json);
                if (response.verifier != null)
                {
                    aes.IV = Convert.FromBase64String(response.nonce);
                    Assert.Equal(response.nonce, AutofillCipher.DecryptString(response.verifier, aes));
                }

                aes.IV = iv;
                response.token = AutofillCipher.DecryptString(response.token, aes);
                response.url = AutofillCipher.DecryptString(response.url, aes);
                response.accounts?.ForEach(a => a.Decrypt(aes));
                response.cards?.ForEach(c => c.Decrypt(aes));
                return response;
            }
        }


        /// <summary>A new main database holding the cards, and the extension paired and unlocked.</summary>
        private DatabaseModel Unlocked(params XCard.Builder[] cards)
        {
            var db = NewMainDatabase("secret");
            db.Model.ExecuteTransaction(model =>
            {
                foreach (var card in cards)
                {
                    model.SaveCard(card.SetAutofill(true).Build());
                }
                return true;
            });
            Assert.True(Send(new AutofillRequest {type = "handshake", key = _key}).success);
            _token = Send(new AutofillRequest {type = "authenticate", password = "secret"}).token;
            Assert.NotNull(_token);
            return db;
        }

        private static XCard.Builder Login(string title, string login, string password, string website) =>
            new XCard.Builder().SetTitle(title).AddField("Login", login, "login").AddField("Password", password, "password")
                .AddField("Website", website, "website");

        private static XCard Eventually(DatabaseModel db, Func<XCard, bool> match)
        {
            for (var i = 0; i < 300 && !new Model(db).Cards.Any(match); i++)
            {
                Thread.Sleep(100);
            }
            return new Model(db).Cards.Single(match);
        }

        [Fact]
        public void TheExtensionPairsWithItsKey()
        {
            var response = Send(new AutofillRequest {type = "handshake", key = _key});
            Assert.True(response.success);
            Assert.Equal("handshake", response.type);

            Assert.True(Send(new AutofillRequest {type = "test_handshake"}).success);
            // Another extension's key is not the paired one.
            Assert.False(Send(new AutofillRequest {type = "test_handshake"}, NewKey()).success);
        }

        [Fact]
        public void TheMasterPasswordOrItsFirstCharactersUnlockForAToken()
        {
            Settings.Default.FastUnlock = 1;
            Settings.Default.AskPassword = -2;
            try
            {
                var db = NewMainDatabase("secret words");
                db.UnloadDatabase();
                Send(new AutofillRequest {type = "handshake", key = _key});

                Assert.Null(Send(new AutofillRequest {type = "authenticate", password = "wrong"}).token);
                Assert.True(db.IsUnloaded);
                _token = Send(new AutofillRequest {type = "authenticate", password = "secret words"}).token;
                Assert.True(db.IsLoaded);
                // "Always ask": the token serves one request.
                Assert.True(Send(new AutofillRequest {type = "get_web_accounts_2", url = "a.example"}).success);
                Assert.False(Send(new AutofillRequest {type = "get_web_accounts_2", url = "a.example"}).success);

                // Fast unlock: the password was kept under its first 4 characters (mode 1).
                db.UnloadDatabase();
                var canFastUnlock = Send(new AutofillRequest {type = "can_fast_unlock"});
                Assert.True(canFastUnlock.success);
                Assert.Equal(1, canFastUnlock.mode);
                Assert.Null(Send(new AutofillRequest {type = "fast_unlock", fastUnlock = "secX"}).token);
                Assert.NotNull(Send(new AutofillRequest {type = "fast_unlock", fastUnlock = "secr"}).token);
                Assert.True(db.IsLoaded);
            }
            finally
            {
                Settings.Default.FastUnlock = 0;
                Settings.Default.AskPassword = 30;
            }
        }

        [Fact]
        public void FastUnlockIsRefusedOnceTheRequiredDaysHavePassedUntilTheWholePasswordIsTyped()
        {
            Settings.Default.FastUnlock = 1;
            Settings.Default.RequirePassword = 5;
            try
            {
                Unlocked();
                Assert.True(UnlockModel.CanFastUnlock());

                Settings.Default.LastPasswordRequest = DateTime.Now.AddDays(-5).AddMinutes(-1);
                Assert.False(UnlockModel.CanFastUnlock());
                Assert.False(Send(new AutofillRequest {type = "can_fast_unlock"}).success);

                Assert.NotNull(Send(new AutofillRequest {type = "authenticate", password = "secret"}).token);
                Assert.True(UnlockModel.CanFastUnlock());
            }
            finally
            {
                Settings.Default.FastUnlock = 0;
                Settings.Default.RequirePassword = 10;
            }
        }

        [Fact]
        public void LoginsAreFilledForTheSiteAndPaymentCardsForAnySite()
        {
            Unlocked(Login("Mail", "ann", "mail pw", "https://mail.example.org/login"),
                Login("Mail 2", "bob", "bob pw", "https://www.mail.example.org"),
                Login("Docs", "ann", "docs pw", "https://docs.example.org"),
                Login("Shop", "ann", "shop pw", "https://shop.example.net"),
                new XCard.Builder().SetTitle("Visa").AddField("Name", "ANN LEE", "text", "cc-name")
                    .AddField("Number", "4111 1111 1111 1111", "text", "cc-number").AddField("Expires", "12/40", "text", "cc-exp"));

            var response = Send(new AutofillRequest {type = "get_web_accounts_2", url = "mail.example.org"});
            Assert.True(response.success);
            Assert.Equal("mail.example.org", response.url);
            Assert.Equal(new[] {"ann mail pw Mail", "bob bob pw Mail 2"}, response.accounts.Select(a => $"{a.login} {a.password} {a.title2}"));
            // A host no card names falls back to the cards of its domain.
            response = Send(new AutofillRequest {type = "get_web_accounts_2", hosts = new List<string> {"login.example.org", "shop.example.net"}});
            Assert.Equal(new[] {"docs pw", "mail pw", "bob pw", "shop pw"}.OrderBy(p => p), response.accounts.Select(a => a.password).OrderBy(p => p));

            var card = Send(new AutofillRequest {type = "get_cards"}).cards.Single(c => c.title2 == "Visa");
            Assert.Equal("ANN LEE 4111111111111111 12 2040", $"{card.name} {card.number} {card.expMonth} {card.expYear}");

            // Without the token, nothing.
            response = Send(new AutofillRequest {type = "get_cards", token = "not a token"});
            Assert.False(response.success);
            Assert.Null(response.cards);
        }

        [Fact]
        public void SubmittedLoginsAreSavedAtOnceAndAddedCardsKept()
        {
            var db = Unlocked(Login("Forum", "ann", "old pw", "https://forum.example.com"));

            // "auto": a new login becomes a card, a known login with another password is updated.
            Send(new AutofillRequest {type = "form_submit", savePasswords = "auto", url = "forum.example.com", href = "https://forum.example.com/login",
                account = new AFAccount {login = "bob", password = "bob pw"}});
            var added = Eventually(db, c => c.Login == "bob");
            Assert.Equal("forum.example.com bob pw https://forum.example.com", $"{added.Title} {added.Password} {added.Websites.Single()}");
            Send(new AutofillRequest {type = "form_submit", savePasswords = "auto", url = "forum.example.com", href = "https://forum.example.com/login",
                account = new AFAccount {login = "ann", password = "new pw"}});
            Eventually(db, c => c.Login == "ann" && c.Password == "new pw");

            Assert.True(Send(new AutofillRequest {type = "add_card", href = "https://news.example.com/account/",
                account = new AFAccount {title2 = "News", login = "cid", password = "cid pw", hasStar = true}}).success);
            var card = Eventually(db, c => c.Title == "News");
            Assert.Equal("cid cid pw https://news.example.com True True", $"{card.Login} {card.Password} {card.Websites.Single()} {card.HasStar} {card.Autofill}");
        }

        [Fact]
        public void ACardsPasswordIsChanged()
        {
            var db = Unlocked(Login("Bank", "ann", "old pw", "https://bank.example.com"));
            var account = Send(new AutofillRequest {type = "get_web_accounts_2", url = "bank.example.com"}).accounts.Single();

            Assert.True(Send(new AutofillRequest {type = "change_password",
                account = new AFAccount {cardId = account.cardId, databaseName = account.databaseName, password = "new pw"}}).success);
            Assert.Equal(account.cardId, Eventually(db, c => c.Password == "new pw").Id);
        }

        [Fact]
        public void ARequestWithAWrongVerifierIsRefused()
        {
            Unlocked(Login("Club", "ann", "club pw", "https://club.example.com"));
            var wrongKey = NewKey();

            var response = Send(new AutofillRequest {type = "get_web_accounts_2", url = "club.example.com"}, wrongKey);
            Assert.False(response.success);
            Assert.Null(response.accounts);
            Assert.Null(response.verifier);
            // A handshake whose verifier is not made with the key it brings changes nothing.
            Assert.False(Send(new AutofillRequest {type = "handshake", key = NewKey()}, wrongKey).success);
            Assert.True(Send(new AutofillRequest {type = "test_handshake"}).success);
        }
    }
}
