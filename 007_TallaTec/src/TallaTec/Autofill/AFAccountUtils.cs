/*
 * Collects autofill accounts from every loaded database, either all of them or those matching a
 * set of hosts and an optional login. Each query builds the full card list of a database through a
 * label with id -1, keeps cards flagged for autofill that have a password or one-time password,
 * and wraps them as AFAccount. Host queries first try an exact host match against card websites
 * and fall back to the host's domain only when that finds nothing. Every public result is sorted
 * by login, optionally with starred accounts first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Properties;
using TallaTec.Support;
using TallaTec.Ui.Models;

namespace TallaTec.Autofill
{
	internal static class AFAccountUtils
	{
		/// <summary>
		/// Sentinel default for login meaning "any login"; ContainsLogin compares against it by
		/// value before any other check.
		/// </summary>
		private const string ANY = "com.tallatec.any";

		public static List<AFAccount> GetAllAccounts()
		{
			D.Func();

			var accounts = new List<AFAccount>();
			foreach (var databaseModel in DatabaseManager.Instance.DatabaseModels)
			{
				if (!databaseModel.IsLoaded) continue;

				var found = GetAllAccounts(databaseModel);
				accounts.AddRange(found);
			}

			SortAccounts(accounts);
			return accounts;
		}

		/// <summary>
		/// With FavoritesAtTop set, a starred "zed" sorts before an unstarred "amy"; with it unset,
		/// "amy" comes first. Ties in star state fall through to the login comparison.
		/// </summary>
		private static void SortAccounts(List<AFAccount> accounts)
		{
			accounts.Sort((first, second) =>
			{
				if (Settings.Default.FavoritesAtTop)
				{
					var firstStar = first.hasStar;
					var secondStar = second.hasStar;

					if (firstStar && !secondStar)
						return -1;

					if (!firstStar && secondStar)
						return 1;
				}

				// String.Compare orders a null login before any non-null one.
				return String.Compare(first.login, second.login);
			});
		}

		private static List<AFAccount> GetAllAccounts(DatabaseModel databaseModel)
		{
			var accounts = new List<AFAccount>();

			var label = MLabelFactory.CreateLabel(databaseModel.Model, -1);
			var cards = new XCardList(databaseModel.Model, label);

			foreach (var card in cards)
			{
				// Autofill is compared with true, so a card whose flag is false or null (if
				// nullable) is skipped.
				if (card.Autofill != true || !ValidateCard(card)) continue;

				accounts.Add(new AFAccount(card, databaseModel.Name));
			}

			return accounts;
		}

		/// <summary>
		/// An empty or null host gives an empty host list, so no card matches and an empty list is
		/// returned.
		/// </summary>
		public static List<AFAccount> GetAccounts(string host, string login = ANY)
		{
			var hosts = new List<string>();
			if (!String.IsNullOrEmpty(host)) hosts.Add(host);

			return GetAccounts(hosts, login);
		}

		public static List<AFAccount> GetAccounts(List<string> hosts, string login = ANY)
		{
			var accounts = new List<AFAccount>();

			foreach (var databaseModel in DatabaseManager.Instance.DatabaseModels)
			{
				if (!databaseModel.IsLoaded) continue;

				var found = GetAccounts(databaseModel, hosts, login);
				accounts.AddRange(found);
			}

			SortAccounts(accounts);
			return accounts;
		}

		public static List<AFAccount> GetAccounts(DatabaseModel databaseModel, List<string> hosts, string login = ANY)
		{
			D.Func();

			var accounts = new List<AFAccount>();

			var label = MLabelFactory.CreateLabel(databaseModel.Model, -1);
			var cards = new XCardList(databaseModel.Model, label);

			foreach (var h in hosts)
			{
				var host = MiscUtils.SanitizeHost(h);

				var hostFound = false;
				// A host that IsDomain rejects is first matched exactly against the hosts of each
				// card's websites. A hit skips the domain lookup for this host, so a broader
				// domain match cannot add more accounts.
				if (!MiscUtils.IsDomain(host))
				{
					var found = GetHostAccounts(databaseModel.Name, host, login, cards);
					foreach (var account in found)
						if (!accounts.Contains(account))
							accounts.Add(account);

					hostFound = found.Count > 0;
				}

				if (hostFound) continue;

				var domain = MiscUtils.GetDomain(host);
				// Hosts with no resolvable domain add nothing beyond the exact-host pass.
				if (domain == null) continue;

				var founds = GetDomainAccounts(databaseModel.Name, domain, login, cards);
				foreach (var account in founds)
					if (!accounts.Contains(account))
						accounts.Add(account);
			}

			SortAccounts(accounts);
			return accounts;
		}

		private static List<AFAccount> GetHostAccounts(string databaseName,
			string host, string login, XCardList cards)
		{
			Func<XCard, bool> match = delegate(XCard card) { return ContainsHost(card, host); };
			return GetAccounts(databaseName, login, cards, match);
		}

		private static List<AFAccount> GetDomainAccounts(string databaseName,
			string domain, string login, XCardList cards)
		{
			Func<XCard, bool> match = delegate(XCard card) { return ContainsDomain(card, domain); };
			return GetAccounts(databaseName, login, cards, match);
		}

		/// <summary>
		/// Checks are ordered cheapest first. The autofill flag and host or domain predicate are
		/// tested before the login and password checks.
		/// </summary>
		private static List<AFAccount> GetAccounts(string databaseName,
			string login, XCardList cards, Func<XCard, bool> isValid)
		{
			var accounts = new List<AFAccount>();

			foreach (var card in cards)
			{
				if (card.Autofill != true) continue;
				if (!isValid(card)) continue;
				if (!ContainsLogin(card, login)) continue;
				if (!ValidateCard(card)) continue;

				accounts.Add(new AFAccount(card, databaseName));
			}

			return accounts;
		}

		private static bool ValidateCard(XCard card)
		{
			// A card with neither a password nor a one-time password has nothing to fill and is
			// left out.
			return card.Password != null || card.OneTimePassword != null;
		}

		private static bool ContainsLogin(XCard card, string login)
		{
			if (login == ANY) return true;

			// An empty requested login matches a card whose login is also empty or null, so ""
			// matches a null login.
			if (String.IsNullOrEmpty(login) && String.IsNullOrEmpty(card.Login)) return true;

			return login == card.Login;
		}

		private static bool ContainsHost(XCard card, string host)
		{
			// Each website is reduced by MiscUtils.GetHost before comparison, so only the host
			// part of a stored URL has to match.
			foreach (string website in card.Websites)
			{
				if (host == MiscUtils.GetHost(website)) return true;
			}
			return false;
		}

		private static bool ContainsDomain(XCard card, string domain)
		{
			return card.Domains.Contains(domain);
		}
	}
}
