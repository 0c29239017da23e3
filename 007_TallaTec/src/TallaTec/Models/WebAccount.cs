using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Models
{
    public class WebAccount
    {
        public string title;
        public string login;
        public string password;
        public int cardId;
        public string oneTimePassword;
        public bool hasStar;

        /// <summary>
        /// Argument order differs from field order: oneTimePassword and hasStar come before cardId.
        /// </summary>
        public WebAccount(string title, string login, string password, string oneTimePassword, bool hasStar, int cardId)
        {
            this.title = title;
            this.login = login;
            this.password = password;
            this.cardId = cardId;
            this.hasStar = hasStar;
            this.oneTimePassword = oneTimePassword;
        }
    }

    public static class WebAccountUtils
    {
        /// <summary>
        /// Sentinel default for login meaning that any login matches.
        /// </summary>
        private const string ANY = "com.tallatec.any";

        public static List<WebAccount> GetWebAccounts(string host, string login = ANY)
        {
            D.Func(host, login);
            var webAccounts = new List<WebAccount>();

            // A null or empty host returns an empty list without reading any cards.
            if (!String.IsNullOrEmpty(host))
            {
                var cards = new XCardList(MLabelFactory.CreateLabel(-1));

                if (host.StartsWith("www."))
                {
                    host = host.Substring(4);
                }

                webAccounts = GetWebAccounts(cards, host, login);
                // Falls back to the domain only when the exact host matched nothing; host matches
                // and domain matches are never merged.
                if (webAccounts.Count == 0)
                {
                    var domain = Singleton<DomainModel>.Instance.GetDomain(host);
                    webAccounts = GetWebAccounts(cards, domain, login);
                }
            }
            
            return webAccounts;
        }

        private static List<WebAccount> GetWebAccounts(XCardList cards, string url, string login)
        {
            var webAccounts = new List<WebAccount>();

            foreach (var card in cards)
            {
                if (ContainsUrl(card, url))
                {
                    // The ANY sentinel accepts every card, and an empty requested login accepts
                    // only cards with an empty login. Otherwise the logins must be equal, compared
                    // case-sensitively.
                    if (login == ANY || 
                        String.IsNullOrEmpty(login) && String.IsNullOrEmpty(card.Login) ||
                        login == card.Login)
                    {
                        // Cards without a password are never returned.
                        if (card.Password != null)
                        {
                            webAccounts.Add(new WebAccount(card.Title, card.Login, card.Password, card.OneTimePassword, 
                                card.HasStar, card.Id));
                        }
                    }
                }
            }
            return webAccounts;
        }

        private static bool ContainsUrl(XCard card, string url)
        {
            return card.Websites.Any(website => ContainsWord(website, url));
        }

        private static bool ContainsWord(string text, string word)
        {
            return Regex.Match(text, @"\b(" + Regex.Escape(word) + @")\b", RegexOptions.Singleline | RegexOptions.IgnoreCase).Success;
        }

        public static int WebAccountsLabelId()
        {
            // Returns the first label whose type is "web_accounts", so repeated calls reuse it
            // instead of creating duplicates.
            foreach (var label in new XLabelList())
            {
                if (label.Type == "web_accounts")
                {
                    return label.Id;
                }
            }

            var labelBuilder = new XLabel.Builder();
            labelBuilder.SetName(StringModel.GetString("web_accounts_label"));
            labelBuilder.SetType("web_accounts");

            var labelId = 0;
            // The label is added inside ExecuteTransaction and its id is captured by the closure;
            // labelId stays 0 if the delegate never runs.
            Singleton<Model>.Instance.ExecuteTransaction(() =>
            {
                labelId = Singleton<Model>.Instance.AddLabel(labelBuilder.Build());
                return true;
            });

            return labelId;
        }
    }
}
