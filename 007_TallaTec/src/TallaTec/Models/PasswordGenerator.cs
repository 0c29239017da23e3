/*
 * Generates passwords and keeps those the user took in this session (History). Every random choice
 * comes from a rejection-sampled cryptographic source. Memorable passwords join dictionary words (the
 * English word list of the zxcvbn-core package), a short number and one repeated separator. The
 * other types mix character alphabets and force each alphabet in at least once when the length
 * allows. The symbol and separator alphabets are the user's (Settings), and ExcludeSimilarCharacters
 * leaves out 1, l, I, 0, O and |. Strength rating and card scoring are PasswordStrengthModel's.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using TallaTec.Properties;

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
        private const string SYMBOLS_ALPHABET = "@#$&*-+!?%^._:'\\/{}[]=()<>";
        private const string SEPARATOR_ALPHABET = "@#$&*-+!?%^.:\\/{}[]=()<>";
        private const string SIMILAR_CHARACTERS = "1lI0O|";

        public static PasswordGenerator Instance { get; } = new PasswordGenerator();

        /// <summary>The passwords taken from the generator in this session, newest first.</summary>
        public List<string> History { get; } = new List<string>();

		private List<string> _dictionary;

		/// <summary>
		/// Loads the word list once, on first use: the words of zxcvbn-core's English list that are letters only.
		/// </summary>
		private List<string> Dictionary
		{
			get {
				if (_dictionary == null) {
					_dictionary = new List<string> ();
					var info = typeof(global::Zxcvbn.Zxcvbn).Assembly.GetManifestResourceStream("zxcvbn-core.Dictionaries.english.lst");

					using (var sr = new StreamReader (info, Encoding.UTF8)) {
						String line;

						while ((line = sr.ReadLine()) != null) {
							if (line.Length == 0 || !line.All(char.IsLetter))
								continue;

							_dictionary.Add (line);
						}
					}
				}

				return _dictionary;
			}
		}

		private SecureRandom _random;

		private PasswordGenerator () 
		{
            D.Func();

			_random = new SecureRandom ();
		}

        public void AddToHistory(string password)
        {
            D.Func();

            if (!string.IsNullOrEmpty(password))
            {
                History.Remove(password);
                History.Insert(0, password);
            }
        }

        public void ClearHistory()
        {
            D.Func();
            History.Clear();
        }

        public void EraseData()
        {
            D.Func();
            History.Clear();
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
			var separators = Alphabet(Settings.Default.SeparatorAlphabet, SEPARATOR_ALPHABET);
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
				var numbers = Alphabet(ALL_NUMBERS_ALPHABET, ALL_NUMBERS_ALPHABET);
				var ch = numbers[_random.Next (numbers.Length)];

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
			switch (type) 
			{
				case LETTERS_AND_NUMBERS_TYPE:
					return new string[] { Alphabet(LETTERS_ALPHABET, LETTERS_ALPHABET), Alphabet(CAPITALS_ALPHABET, CAPITALS_ALPHABET), Alphabet(NUMBERS_ALPHABET, NUMBERS_ALPHABET) };

				case NUMBERS_ONLY_TYPE:
					return new string[] { Alphabet(ALL_NUMBERS_ALPHABET, ALL_NUMBERS_ALPHABET) };

				// Unknown types fall back to the full four-alphabet set.
				case RANDOM_TYPE:
				default:
					return new string[] { Alphabet(LETTERS_ALPHABET, LETTERS_ALPHABET), Alphabet(CAPITALS_ALPHABET, CAPITALS_ALPHABET),
						Alphabet(NUMBERS_ALPHABET, NUMBERS_ALPHABET), Alphabet(Settings.Default.SymbolsAlphabet, SYMBOLS_ALPHABET) };
			}

		}

		/// <summary>The user's alphabet (or the default one when the user's is empty), without similar characters if so set.</summary>
		private static string Alphabet(string alphabet, string defaultAlphabet)
		{
			alphabet = string.IsNullOrEmpty(alphabet) ? defaultAlphabet : alphabet;
			return Settings.Default.ExcludeSimilarCharacters ? new string(alphabet.Where(c => SIMILAR_CHARACTERS.IndexOf(c) < 0).ToArray()) : alphabet;
		}
	}
}
