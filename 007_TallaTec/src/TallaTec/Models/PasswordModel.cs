/*
 * Generates passwords, rates their strength, and rescoring stored cards whenever the model reports
 * updated data. Every random choice comes from a rejection-sampled cryptographic source. Memorable
 * passwords join dictionary words, a short number and one repeated separator. The other types mix
 * character alphabets and force each alphabet in at least once when the length allows. Strength
 * comes from a lazily built DBZxcvbn, which Init builds ahead of time. Scoring runs on a worker
 * task and saves its results back on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using TallaTec.Zxcvbn;
using System.Windows;
using System.Windows.Resources;

namespace TallaTec.Models
{
    public class PasswordModel
    {
        public class PasswordStrength
        {
            public int Score { get; set; }
            public float Seconds { get; set; }
        }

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

        private static PasswordModel _instance;

        public static PasswordModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new PasswordModel();

                return _instance;
            }
        }

		private DBZxcvbn _zxcvbn;

		private DBZxcvbn Zxcvbn
        {
            // Synchronized so the warm-up task from Init and a strength check on another thread
            // cannot both build an instance.
            [MethodImpl(MethodImplOptions.Synchronized)]
			get {
				if (_zxcvbn == null)
					_zxcvbn = new DBZxcvbn();

				return _zxcvbn;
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
		/// <summary>
		/// Set when a scoring pass starts and cleared only in SaveScoredCards on the UI thread, so
		/// data updates that arrive in the meantime start no second pass.
		/// </summary>
		private bool _isScoring;

		private PasswordModel () 
		{
            D.Func();

			_random = new SecureRandom ();
            Model.Instance.DataUpdated += OnModelDataUpdated;
		}

        public void Init()
        {
            D.Func();

            // Reading the property forces the costly DBZxcvbn construction to happen off the
            // calling thread.
            Task.Factory.StartNew(() => { Zxcvbn.GetHashCode(); }, TaskCreationOptions.LongRunning);
        }

		private void OnModelDataUpdated()
		{
            D.Func();
			ScoreCards ();
		}

        public PasswordStrength GetPasswordStrength(string password)
        {
            D.Func();

            var ret = new PasswordStrength();
            // An empty password skips the estimator and reports a score of 0 and 0 seconds.
            if (password.Length != 0)
            {
                var strength = Zxcvbn.PasswordStrength(password);
                ret.Score = strength.score;
                ret.Seconds = (float)strength.crackTime;
            }

            return ret;
        }

		private void ScoreCards()
		{
            D.Func();

			if (!_isScoring)
			{
				_isScoring = true;
				var root = MLabelFactory.CreateLabel (-1);
				var cards = new XCardList (root, "", null);
                D.Print(cards.Count + " cards");

				// do scoring in another thread, use this thread to save scored values
				Task.Run(() => {
					var scoredCards = new List<XCard> ();

					foreach (var card in cards)
					{
						if (card.HasUnscoredPasswords)
						{
							var newBuilder = new XCard.Builder (card);
                            newBuilder.ScorePasswords();
                            // The stamp goes up by one so that SaveScoredCards can tell whether
                            // the stored card changed after this copy was taken; a stamp of 0
                            // stays 0.
                            scoredCards.Add(newBuilder.Build(card.TimeStamp == 0 ? 0 : card.TimeStamp + 1));
						}
					}
                    D.Print(scoredCards.Count + " unscored cards");

                    // save to UI thread
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
                    {
						SaveScoredCards (scoredCards);
                    }));
				});
			}
		}

		private void SaveScoredCards(List<XCard> cards)
		{
            D.Func();

			if (cards.Count != 0)
			{
                Model.Instance.ExecuteTransaction(new Model.Transaction(() =>
                    {
                        // save only cards not changed since scoring started
                        foreach (var scored in cards)
                        {
                            var current = Model.Instance.GetCard(scored.Id);
                            // A card is saved only when its stored stamp is still below the scored
                            // one, meaning it is no newer than the card that was scored; cards
                            // deleted in the meantime are skipped.
                            if(current != null && current.TimeStamp < scored.TimeStamp)
                                Model.Instance.SaveCard(scored);
                        }

                        return true;
                    }));

                D.Print(cards.Count + " cards scored");
			}

			_isScoring = false;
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
			var separator = SEPARATOR_ALPHABET [_random.Next (SEPARATOR_ALPHABET.Length)];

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
			switch (type) 
			{
				case LETTERS_AND_NUMBERS_TYPE:
					return new string[] { LETTERS_ALPHABET, CAPITALS_ALPHABET, NUMBERS_ALPHABET };

				case NUMBERS_ONLY_TYPE:
					return new string[] { ALL_NUMBERS_ALPHABET };

				// Unknown types fall back to the full four-alphabet set.
				case RANDOM_TYPE:
				default:
					return new string[] { LETTERS_ALPHABET, CAPITALS_ALPHABET, NUMBERS_ALPHABET, SYMBOLS_ALPHABET };
			}

		}
	}
}
