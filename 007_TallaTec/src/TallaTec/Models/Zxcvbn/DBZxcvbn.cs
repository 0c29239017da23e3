/*
 * Password strength through the zxcvbn-core package: DBZxcvbn evaluates a password and hands back
 * the result in DBResult's fields.
 */
using System.Collections.Generic;
using Zxcvbn;

namespace TallaTec.Zxcvbn
{
    public class DBResult
    {
        /// <summary>0 (too guessable) to 4 (very unguessable).</summary>
        public int score;
        public double entropy;
        /// <summary>Seconds an attacker would need.</summary>
        public float crackTime;
        public string crackTimeDisplay;
        public long calcTime;
        public IList<Match> matchSequence;
    }

    public class DBZxcvbn
    {
        private readonly global::Zxcvbn.Zxcvbn _zxcvbn = new global::Zxcvbn.Zxcvbn();

        public DBResult PasswordStrength(string password)
        {
            var result = _zxcvbn.EvaluatePassword(password);
            return new DBResult
            {
                score = result.Score,
                entropy = result.Entropy,
                crackTime = (float) result.CrackTime,
                crackTimeDisplay = result.CrackTimeDisplay,
                calcTime = result.CalcTime,
                matchSequence = result.MatchSequence
            };
        }
    }

    public static class DBMatchExtensions
    {
        public static void Dump(this Match match)
        {
            D.Print($"pattern: {match.Pattern}, token: {match.Token}, entropy: {match.Entropy}");
        }
    }
}
