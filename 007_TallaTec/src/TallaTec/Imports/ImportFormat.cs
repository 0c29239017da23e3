/*
 * The base of every import source: what the wizard shows of it (name, file extension, export
 * instructions) and the conversion of its export file(s) into cards and labels of a scratch
 * database, which the wizard's Finish merges into the current one. Items get fresh random ids, as
 * XDatabase.Merge skips id 0 and replaces an item that has the same id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using TallaTec.Database.Xml;
using TallaTec.Support;

namespace TallaTec.Imports
{
    public abstract class ImportFormat
    {
        private const int FIRST_USER_ID = 1000;

        // Card colours handed out in turn, one for each label (folder, category) an import makes;
        // "dark_green", the colour of cards outside any label, comes last.
        private static readonly string[] COLORS =
        {
            "blue", "purple", "orange", "red", "teal", "brown", "green", "indigo", "pink", "dark_green"
        };

        // Field types guessed from words of a field's name (English or German), the first match winning;
        // words shorter than five letters must match a whole word of the name.
        private static readonly string[][] TYPE_WORDS =
        {
            new[] {"one_time_password", "otp", "totp", "2fa", "einmal"},
            new[] {"email", "email", "mail"},
            new[] {"password", "password", "passwort", "kennwort", "passw", "pwd", "pass", "passcode", "passphrase"},
            new[] {"login", "login", "user", "username", "benutzer", "anmeldename", "userid"},
            new[] {"website", "url", "website", "webseite", "homepage", "web", "site", "link", "www"},
            new[] {"phone", "phone", "telefon", "mobil", "handy", "tel", "fax"},
            new[] {"expiry", "expir", "ablauf", "gültig", "valid"},
            new[] {"date", "date", "datum", "birthday", "geburtstag", "dob"},
            new[] {"pin", "pin", "cvv", "cvc", "csc", "cvv2", "cid"},
            new[] {"number", "number", "nummer", "no", "nr", "num"},
            new[] {"secret", "secret", "geheim", "answer", "antwort"},
        };

        private static readonly string[] LINE_BREAKS = {"\r\n", "\n", "\r"};

        private readonly HashSet<int> _ids = new HashSet<int>();
        private int _colorIndex;

        public event Action<string> ConvertionLogged;

        public abstract string Name { get; }

        /// <summary>The extension of the export file, with its dot (".csv"); null when any file goes.</summary>
        public abstract string DefaultExt { get; }

        public abstract string ExportInstruction { get; }

        public virtual bool Multiselect => false;

        public virtual bool NeedsExportFiles => true;

        /// <summary>Called before an import starts, to forget what the previous one left.</summary>
        public virtual void Reset()
        {
            D.Func();
            _colorIndex = 0;
        }

        public virtual void Convert(XDatabase database, Stream stream)
        {
        }

        /// <summary>The form the wizard calls for each file, with the file's name without extension.</summary>
        public virtual void Convert(XDatabase database, Stream stream, string fileName)
        {
            Convert(database, stream);
        }

        /// <summary>The form the wizard calls when the source needs no export file.</summary>
        public virtual void Convert(XDatabase database)
        {
        }

        /// <summary>Adds the item under a fresh id and returns the id.</summary>
        protected int AddToDatabase(XDatabase database, XItem item)
        {
            var id = GetFreeId();
            database.AddItem(new XItem.Builder(item).SetId(id).Build());
            return id;
        }

        private int GetFreeId()
        {
            var bytes = new byte[sizeof(int)];
            using (var random = new RNGCryptoServiceProvider())
            {
                for (;;)
                {
                    random.GetBytes(bytes);
                    var id = BitConverter.ToInt32(bytes, 0);
                    if (id >= FIRST_USER_ID && _ids.Add(id))
                    {
                        return id;
                    }
                }
            }
        }

        /// <summary>
        /// The field type a field named so holds: the name may be a string key ("login_field") or a
        /// column header of the export; "text" when no word tells.
        /// </summary>
        protected static string GuessFieldType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return XTypeUtils.TEXT_TYPE;
            }

            var lower = name.ToLowerInvariant();
            if (lower.Contains("one_time") || lower.Contains("one time") || lower.Contains("one-time"))
            {
                return XTypeUtils.ONE_TIME_PASSWORD_TYPE;
            }

            var words = lower.Split(new[] {' ', '_', '-', '.', '/', ':', '(', ')', '#', ','}, StringSplitOptions.RemoveEmptyEntries);
            foreach (var typeWords in TYPE_WORDS)
            {
                for (var i = 1; i < typeWords.Length; i++)
                {
                    var word = typeWords[i];
                    if (words.Any(w => word.Length < 5 ? w == word : w.Contains(word)))
                    {
                        return typeWords[0];
                    }
                }
            }

            return XTypeUtils.TEXT_TYPE;
        }

        protected string GetNextColor()
        {
            var color = COLORS[_colorIndex % COLORS.Length];
            _colorIndex++;
            return color;
        }

        /// <summary>The symbol at the index; null when there is none ("" in the array means none).</summary>
        protected static string GetCardSymbol(int index, string[] symbols)
        {
            return index >= 0 && index < symbols.Length && symbols[index].Length > 0 ? symbols[index] : null;
        }

        protected static string GetCardSymbol(string key, Dictionary<string, string> symbols)
        {
            return GetCardSymbol(key, symbols, false);
        }

        /// <summary>The symbol of the key; with partial, of the first key found inside it. Null when none.</summary>
        protected static string GetCardSymbol(string key, Dictionary<string, string> symbols, bool partial)
        {
            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            if (symbols.TryGetValue(key, out var symbol))
            {
                return symbol;
            }

            if (partial)
            {
                foreach (var pair in symbols)
                {
                    if (key.IndexOf(pair.Key, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return pair.Value;
                    }
                }
            }

            return null;
        }

        protected string[] SplitLines(string text, StringSplitOptions options)
        {
            return text.Split(LINE_BREAKS, options);
        }
    }
}
