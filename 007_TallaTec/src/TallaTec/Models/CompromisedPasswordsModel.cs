/*
 * Checks the passwords of the loaded databases against a breached-password range service
 * (Settings.CompromisedPasswordsUrl): for each password only the first five hex digits of its
 * SHA-1 are sent, and the service answers the suffixes of the breached hashes with that prefix.
 * The hashes found and the time of the last check are kept in TallaTecCompromised.dat, protected for
 * the current user as the generator's history is (the hashes tell the breached passwords).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Properties;
using TallaTec.Support;

namespace TallaTec.Models
{
    public class CompromisedPasswordsModel
    {
        private const string FILE_NAME = "TallaTecCompromised.dat";

        private class Data
        {
            public DateTime LastCheckTime;
            public HashSet<string> Hashes = new HashSet<string>();
        }

        public static CompromisedPasswordsModel Instance { get; } = new CompromisedPasswordsModel();

        public event Action DataUpdated;
        public event Action<long, long> CheckPasswordsProgress;
        public event Action<string> CheckPasswordsFailed;
        public event Action<long> CheckPasswordsCompleted;

        private Data _data;
        private CancellationTokenSource _cancel;

        public bool IsChecking => _cancel != null;

        /// <summary>Default (DateTime.MinValue) until a check completed.</summary>
        public DateTime LastCheckTime => GetData().LastCheckTime;

        private CompromisedPasswordsModel() { }

        private Data GetData()
        {
            if (_data == null)
            {
                try
                {
                    var file = FileUtils.LoadFile(DatabaseUtils.GetPath(FILE_NAME));
                    _data = file == null ? null : JsonConvert.DeserializeObject<Data>(Encoding.UTF8.GetString(
                        ProtectedData.Unprotect(file, null, DataProtectionScope.CurrentUser)));
                }
                catch (Exception e)
                {
                    D.Error(e);
                }
                _data = _data ?? new Data();
            }
            return _data;
        }

        public bool HasCompromisedPassword(XCard card)
        {
            var hashes = GetData().Hashes;
            return hashes.Count != 0 && card.Fields.Any(f => f.IsPassword && f.HasValue && hashes.Contains(GetHash(f.Value)));
        }

        public void CheckPasswords()
        {
            D.Func();

            if (IsChecking)
            {
                return;
            }

            var hashes = DatabaseManager.Instance.DatabaseModels.Where(m => m.IsLoaded)
                .SelectMany(m => m.Model.Cards)
                .Where(c => !c.IsDeleted && !c.IsTemplate)
                .SelectMany(c => c.Fields.Where(f => f.IsPassword && f.HasValue).Select(f => GetHash(f.Value)))
                .Distinct().ToList();

            var cancel = new CancellationTokenSource();
            _cancel = cancel;
            Task.Run(() => Check(hashes, cancel.Token));
        }

        public void CancelCheck()
        {
            _cancel?.Cancel();
        }

        private void Check(List<string> hashes, CancellationToken cancel)
        {
            var found = new HashSet<string>();
            try
            {
                using (var client = new WebClient())
                {
                    var ranges = new Dictionary<string, string>();
                    for (var i = 0; i < hashes.Count; i++)
                    {
                        cancel.ThrowIfCancellationRequested();
                        var prefix = hashes[i].Substring(0, 5);
                        if (!ranges.TryGetValue(prefix, out var range))
                        {
                            range = client.DownloadString(Settings.Default.CompromisedPasswordsUrl + prefix);
                            ranges[prefix] = range;
                        }

                        var suffix = hashes[i].Substring(5);
                        if (range.Split('\n').Any(line => line.Trim().StartsWith(suffix + ":", StringComparison.OrdinalIgnoreCase)))
                        {
                            found.Add(hashes[i]);
                        }
                        NotifyUtils.Async(CheckPasswordsProgress, i + 1, hashes.Count);
                    }
                }

                _data = new Data {LastCheckTime = DateTime.UtcNow, Hashes = found};
                FileUtils.SaveFile(DatabaseUtils.GetPath(FILE_NAME), ProtectedData.Protect(
                    Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_data)), null, DataProtectionScope.CurrentUser));
                _cancel = null;
                NotifyUtils.Async(CheckPasswordsCompleted, found.Count);
                NotifyUtils.Async(DataUpdated);
                DatabaseManager.AllModelsProxy.NotifyUpdate();
            }
            catch (Exception e)
            {
                D.Error(e);
                _cancel = null;
                NotifyUtils.Async(CheckPasswordsFailed, e.Message);
            }
        }

        public void EraseData()
        {
            CancelCheck();
            _data = new Data();
            DatabaseUtils.Delete(FILE_NAME);
            NotifyUtils.Async(DataUpdated);
        }

        private static string GetHash(string password)
        {
            using (var sha1 = SHA1.Create())
            {
                return string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("X2")));
            }
        }
    }
}
