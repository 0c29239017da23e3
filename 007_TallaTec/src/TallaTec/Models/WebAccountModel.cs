using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace TallaTec.Models
{
    public class WebAccountModel
    {
        private static WebAccountModel _instance;
        public static WebAccountModel Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WebAccountModel();
                }

                return _instance;
            }
        }

        public List<WebAccount> GetWebAccounts(string url)
        {
            D.Func(url);
            var accounts = new List<WebAccount>();

            XCardList cards = new XCardList(MLabelFactory.CreateLabel((int) MLabel.LabelId.All));

            if (url.StartsWith("www."))
            {
                url = url.Substring(4);
            }

            foreach (var card in cards)
            {
                if (ContainsUrl(card, url))
                {
                    string login = card.GetLogin();

                    if (login != null)
                    {
                        string password = card.GetPassword();

                        if (password != null)
                        {
                            accounts.Add(new WebAccount(card.Title, login, password, card.OneTimePassword, card.HasStar, card.Id));
                        }
                    }
                }
            }

            // The domain fallback runs only when the exact host found no usable account, so the
            // two result sets are never mixed.
            if (accounts.Count == 0)
            {
                string domain = DomainModel.Instance.GetDomain(url);

                foreach (var card in cards)
                {
                    if (ContainsUrl(card, domain))
                    {
                        string login = card.GetLogin();

                        if (login != null)
                        {
                            string password = card.GetPassword();

                            if (password != null)
                            {
                                accounts.Add(new WebAccount(card.Title, login, password, card.OneTimePassword, card.HasStar, card.Id));
                            }
                        }
                    }
                }
            }

            return accounts;
        }

        private bool ContainsUrl(XCard card, string url)
        {
            foreach (var field in card.Fields)
            {
                if (ContainsUrl(field.Value, url) && field.ActualType == "website")
                {
                    return true;
                }
            }

            return false;
        }

        private bool ContainsUrl(string text, string url)
        {
            Match m = Regex.Match(text, @"\b(" + Regex.Escape(url) + @")\b", RegexOptions.IgnoreCase | RegexOptions.Singleline);

            return m.Success;
        }
    }
}
