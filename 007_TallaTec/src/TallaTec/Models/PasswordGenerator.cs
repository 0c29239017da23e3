/*
 * Generates passwords and keeps the ones the user took in a history. Every random choice comes from
 * a rejection-sampled cryptographic source. Memorable passwords join dictionary words, a short number
 * and one repeated separator. The other types mix character alphabets and force each alphabet in at
 * least once when the length allows. The symbol and separator alphabets, and whether look-alike
 * characters are left out, come from the settings that the password options dialog edits. The
 * history is kept beside the databases, encrypted with the user's DPAPI key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using TallaTec.Database;
using TallaTec.Properties;
using TallaTec.Support;
using System.Windows;

namespace TallaTec.Models
{
    public class PasswordGenerator
    {
        private class SecureRandom
        {
            private readonly RNGCryptoServiceProvider _rng = new RNGCryptoServiceProvider();

            public int Next()
            {
                return Next(int.MaxValue);
            }

            public int Next(int maxValue)
            {
                // Bounds of zero or less yield 0 instead of throwing.
                if (maxValue <= 0)
                    return 0;

                var bytes = new byte[4];
                // This is the largest multiple of maxValue that fits in a uint. Draws at or above
                // it are redrawn, so every remainder is equally likely. For maxValue 10, limit is
                // 4294967290, so only the top six values are redrawn.
                uint limit = uint.MaxValue - (uint.MaxValue % (uint)maxValue);
                uint value;

                do {
                    _rng.GetBytes(bytes);
                    value = BitConverter.ToUInt32(bytes, 0);
                } while (value >= limit);

                return (int)(value % (uint)maxValue);
            }
        }

        public const int MEMORABLE_TYPE = 0;
        public const int LETTERS_AND_NUMBERS_TYPE = 1;
        public const int RANDOM_TYPE = 2;
        public const int NUMBERS_ONLY_TYPE = 3;

        private const string ALL_NUMBERS_ALPHABET = "1234567890";
        private const string NUMBERS_ALPHABET = "23456789";
        private const string LETTERS_ALPHABET = "abcdefghijkmnopqrstuvwxyz";
        private const string CAPITALS_ALPHABET = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string ALL_LETTERS_ALPHABET = "abcdefghijklmnopqrstuvwxyz";
        private const string ALL_CAPITALS_ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

        private const string HISTORY_FILE_NAME = "TallaTecHistory.dat";
        private const int MAX_HISTORY = 20;

        private static PasswordGenerator _instance;

        public static PasswordGenerator Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PasswordGenerator();

                return _instance;
            }
        }

		private List<string> _dictionary;

		/// <summary>
		/// Loads the bundled word list once, on first use, skipping blank lines.
		/// </summary>
		private List<string> Dictionary
		{
			get {
				if (_dictionary == null) {
					_dictionary = new List<string> ();
					var uri = new Uri ("Resources/dictionary.txt", UriKind.Relative);
					var info = Application.GetResourceStream (uri);

					using (var sr = new StreamReader (info.Stream, Encoding.UTF8)) {
						String line;

						while ((line = sr.ReadLine()) != null) {
							if (line.Length == 0)
								continue;

							_dictionary.Add (line);
						}
					}
				}

				return _dictionary;
			}
		}

		private SecureRandom _random;
		private List<string> _history;

		private PasswordGenerator () 
		{
            D.Func();

			_random = new SecureRandom ();
		}

		/// <summary>
		/// The passwords taken from the generator, the latest first.
		/// </summary>
		public List<string> History
		{
			get {
				lock (this) {
					return new List<string> (LoadHistory ());
				}
			}
		}

		public void AddToHistory(string password)
		{
            D.Func();

			if (string.IsNullOrEmpty (password))
				return;

			lock (this) {
				var history = LoadHistory ();
				history.Remove (password);
				history.Insert (0, password);
				if (history.Count > MAX_HISTORY)
					history.RemoveRange (MAX_HISTORY, history.Count - MAX_HISTORY);
				SaveHistory ();
			}
		}

		public void ClearHistory()
		{
            D.Func();

			lock (this) {
				LoadHistory ().Clear ();
				SaveHistory ();
			}
		}

		public void EraseData()
		{
            D.Func();

			lock (this) {
				_history = new List<string> ();
				DatabaseUtils.Delete (HISTORY_FILE_NAME);
			}
		}

		private List<string> LoadHistory()
		{
			if (_history == null) {
				var data = FileUtils.LoadFile (DatabaseUtils.GetPath (HISTORY_FILE_NAME));
				try {
					if (data != null)
						_history = JsonConvert.DeserializeObject<List<string>> (Encoding.UTF8.GetString (
							ProtectedData.Unprotect (data, null, DataProtectionScope.CurrentUser)));
				} catch (Exception e) {
					D.Error (e);
				}
				_history = _history ?? new List<string> ();
			}
			return _history;
		}

		private void SaveHistory()
		{
			var data = Encoding.UTF8.GetBytes (JsonConvert.SerializeObject (_history));
			FileUtils.SaveFile (DatabaseUtils.GetPath (HISTORY_FILE_NAME),
				ProtectedData.Protect (data, null, DataProtectionScope.CurrentUser));
		}

		public string GetPassword(int length, int type)
		{
            // you never know
            if (length == 0)
                return "";

			if (type == MEMORABLE_TYPE)
				return GetMemorablePassword(length);

			return GetRandomPassword (length, type);
		}

		private string GetMemorablePassword(int length)
		{
			// For length 12: a word of 3 to 6 letters, then a number of 1 to 3 digits (12 falls in
			// the under-16 band), then a separator. More words, each followed by the same
			// separator, are added while more than two characters remain. The separator pads the
			// rest, and Substring cuts any overshoot.
			var half = length / 2;
			// first half - a word
			var word = GetDictionaryWord (half);

			// second half - a digit/separator combination
			var separators = Settings.Default.SeparatorAlphabet;
			var separator = separators [_random.Next (separators.Length)];

			var wordLen = length < 10 ? 1 : 
				length < 12 ? 2 :
				length < 16 ? 3 : 4;

			var number = GetRandomNumber (wordLen);

			var sb = new StringBuilder (string.Format ("{0}{1}{2}", word, number, separator));
			var remainingLen = length - sb.Length;

			while (remainingLen > 2) {
				word = GetDictionaryWord (remainingLen);
				sb.Append (word).Append (separator);
				remainingLen = length - sb.Length;
			}

			while(sb.Length < length)
				sb.Append(separator);

			return sb.ToString().Substring(0, length);
		}

		private string GetDictionaryWord(int maxLength)
		{
			var len = Dictionary.Count;
			var start = _random.Next (len);
			// Accepts words from half of maxLength up to maxLength. The scan covers the whole list
			// once, starting at a random position and wrapping around, and returns null if no word
			// fits. Half the time the first letter is capitalised.
			var minLen = Math.Max (1, maxLength / 2);

			for (int i = start; i < start + len; i++) {
				var s = Dictionary [i % len];
				if (s.Length >= minLen && s.Length <= maxLength) {
					if (_random.Next () % 2 != 0)
						return s.Substring (0, 1).ToUpper () + s.Substring (1);

					return s;
				}
			}

			return null;
		}

		private string GetRandomNumber(int maxLength)
		{
			var sb = new StringBuilder ();
			// The number has between 1 and maxLength digits. A zero drawn for the first digit is
			// redrawn, so the number never starts with 0.
			var wordLength = 1 + _random.Next(maxLength);
			var idx = 0;

			while (idx < wordLength) {
				var ch = ALL_NUMBERS_ALPHABET[_random.Next (ALL_NUMBERS_ALPHABET.Length)];

				// not first
				if (ch == '0' && idx == 0)
					continue;

				sb.Append (ch);
				idx++;
			}

			return sb.ToString ();
		}

		private string GetRandomPassword(int length, int type)
		{
			var alphabets = GetAlphabets (type);
			var used = new HashSet<int> ();
			var sb = new StringBuilder ();

			for (int i = 0; i < length; i++) {
				int alphabet = 0;
				// This counts the alphabets not yet used. Once the characters left are no more
				// than that count, each position takes the first unused alphabet, so every
				// alphabet appears when the length permits. For length 4 and the random type, the
				// result is lowercase, capital, digit, symbol, in that order.
				var potentialAlphabets = alphabets.Length - used.Count;
				var remainingLength = length - sb.Length;

				// pick one at random or add mandatory characters if it is high time
				if (remainingLength > potentialAlphabets)
					alphabet = _random.Next (alphabets.Length);
				else {
					for (int j = 0; j < alphabets.Length; j++) {
						if (!used.Contains (j)) {
							alphabet = j;
							break;
						}
					}
				}

				var sab = alphabets [alphabet];
				used.Add (alphabet);

				var ch = sab[_random.Next(sab.Length)];
				sb.Append(ch);
			}

			return sb.ToString ();
		}

		private string[] GetAlphabets(int type)
		{
			// Without 1, l, I, 0 and O when the user asked to leave out look-alike characters.
			var exclude = Settings.Default.ExcludeSimilarCharacters;
			var letters = exclude ? LETTERS_ALPHABET : ALL_LETTERS_ALPHABET;
			var capitals = exclude ? CAPITALS_ALPHABET : ALL_CAPITALS_ALPHABET;
			var numbers = exclude ? NUMBERS_ALPHABET : ALL_NUMBERS_ALPHABET;

			switch (type) 
			{
				case LETTERS_AND_NUMBERS_TYPE:
					return new string[] { letters, capitals, numbers };

				case NUMBERS_ONLY_TYPE:
					return new string[] { ALL_NUMBERS_ALPHABET };

				// Unknown types fall back to the full four-alphabet set.
				case RANDOM_TYPE:
				default:
					return new string[] { letters, capitals, numbers, Settings.Default.SymbolsAlphabet };
			}

		}
	}
}
