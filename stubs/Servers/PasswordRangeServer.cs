/*
 * Stand-in for the breached-password range service (Settings.CompromisedPasswordsUrl, by default
 * https://api.pwnedpasswords.com/range/): GET range/{the first five hex digits of a SHA-1} answers, one a line,
 * "SUFFIX:COUNT" for each password given to Add whose SHA-1 starts with them. The program reaches it with the
 * setting set to Url + "range/".
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Stubs
{
    public class PasswordRangeServer : LocalServer
    {
        private const string RANGE = "/range/";

        // Upper-case hex SHA-1 of each breached password, and how many times it was added.
        private readonly Dictionary<string, int> _hashes = new Dictionary<string, int>();

        public void Add(string password)
        {
            using (var sha1 = SHA1.Create())
            {
                var hash = string.Concat(sha1.ComputeHash(Encoding.UTF8.GetBytes(password)).Select(b => b.ToString("X2")));
                lock (this)
                {
                    _hashes.TryGetValue(hash, out var count);
                    _hashes[hash] = count + 1;
                }
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath;
            if (!path.StartsWith(RANGE) || path.Length != RANGE.Length + 5)
            {
                Reply(context, 400, "The hash prefix was not in a valid format", "text/plain");
                return;
            }

            var prefix = path.Substring(RANGE.Length).ToUpperInvariant();
            var lines = _hashes.Where(h => h.Key.StartsWith(prefix)).Select(h => $"{h.Key.Substring(5)}:{h.Value}");
            Reply(context, 200, string.Join("\r\n", lines), "text/plain");
        }
    }
}
