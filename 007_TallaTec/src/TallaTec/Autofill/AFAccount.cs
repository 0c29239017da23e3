/*
 * Turns a card into an autofill account that carries its login, password, one-time password,
 * websites and any fields whose Autofill is "extra". Encrypt and Decrypt each call the base
 * implementation first, then replace every string field in place with the AutofillCipher result
 * for the caller's Aes instance. Decrypt reverses Encrypt field for field. oldPassword and
 * copyToClipboard are not touched by the cipher methods.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using TallaTec.Database.Xml;

namespace TallaTec.Autofill
{
	public class AFAccount : AFItem
	{
		public string login;
		public string password;
		public string oldPassword;
		public string oneTimePassword;
		public bool copyToClipboard;
		public List<string> websites;
		public List<AFExtra> extras;

		public AFAccount()
		{
		}

		/// <summary>
		/// Copies the card's values directly. A field becomes an extra only when it has a value and
		/// its Autofill tag is exactly "extra".
		/// </summary>
		public AFAccount(XCard card, string databaseName)
			: base(card, databaseName)
		{
			login = card.Login;
			password = card.Password;
			oneTimePassword = card.OneTimePassword;
			websites = card.Websites;

			var xFields = new List<XField>(
				card.Fields.Where(f => f.HasValue && f.Autofill == "extra"));

			// When no field qualifies, extras stays null rather than empty, which is why Encrypt
			// and Decrypt test it for null.
			if (xFields.Count == 0) return;

			extras = new List<AFExtra>();
			foreach (var xField in xFields)
				extras.Add(new AFExtra {name = xField.Name, value = xField.Value});
		}

		public override void Encrypt(Aes aes)
		{
			base.Encrypt(aes);

			login = AutofillCipher.EncryptString(login, aes);
			password = AutofillCipher.EncryptString(password, aes);
			oneTimePassword = AutofillCipher.EncryptString(oneTimePassword, aes);

			if (websites != null)
			{
				// Results go into a new list that replaces the reference, so the list object held
				// before this call keeps its plaintext entries.
				var web = new List<string>();
				for (var i = 0; i < websites.Count; i++) web.Add(AutofillCipher.EncryptString(websites[i], aes));
				websites = web;
			}

			if (extras == null) return;

			foreach (var extra in extras)
				extra.Encrypt(aes);
		}

		/// <summary>
		/// Expects fields produced by Encrypt with an equally configured Aes. A null websites or
		/// extras list is skipped, as in Encrypt.
		/// </summary>
		public override void Decrypt(Aes aes)
		{
			base.Decrypt(aes);

			login = AutofillCipher.DecryptString(login, aes);
			password = AutofillCipher.DecryptString(password, aes);
			oneTimePassword = AutofillCipher.DecryptString(oneTimePassword, aes);

			if (websites != null)
			{
				var web = new List<string>();
				for (var i = 0; i < websites.Count; i++) web.Add(AutofillCipher.DecryptString(websites[i], aes));
				websites = web;
			}

			if (extras == null) return;

			foreach (var extra in extras)
				extra.Decrypt(aes);
		}
	}
}
