/*
 * Runs a fixed list of sample passwords through DBZxcvbn.PasswordStrength and writes each result
 * to the debug output through D.Print. The output covers entropy, crack time in seconds and as
 * display text, the 0–4 score, the calculation time, and each match in the sequence. Test takes no
 * input and returns nothing, so its only effect is the printed output. The list mixes short words,
 * repeated characters, keyboard runs, dates, and case and character substitutions of one word.
 */
using System;
using TallaTec.Zxcvbn;
using TallaTec.Support;

namespace TallaTec.Models.Zxcvbn
{
    class DBTester
    {
        public static void Test()
        {
            D.Func();

            var passwords = new string[]{
                "pat12121980",
                "0771173866057556710",
                "zxcvbn",
                "qwER43@!",
                "Tr0ub4dour&3",
                "correcthorsebatterystaple",
                "coRrecth0rseba++ery9.23.2007staple$",
                "D0g..................",
                "abcdefghijk987654321",
                "neverforget13/3/1997",
                "1qaz2wsx3edc",
                "temppass22",
                "briansmith",
                "briansmith4mayor",
                "password1",
                "viking",
                "thx1138",
                "ScoRpi0ns",
                "do you know",
                "ryanhunter2000",
                "rianhunter2000",
                "asdfghju7654rewq",
                "AOEUIDHG&*()LS_",
                "12345678",
                "defghi6789",
                "rosebud",
                "Rosebud",
                "ROSEBUD",
                "rosebuD",
                "ros3bud99",
                "r0s3bud99",
                "R0$38uD99",
                "verlineVANDERMARK",
                "eheuczkqyq",
                "rWibMFACxAUGZmxhVncy",
                "Ba9ZyWABu99[BK#6MBgbH88Tofv)vs$w"
            };

            // One DBZxcvbn instance is reused for every password in the list.
            var cpw = new DBZxcvbn();
            D.Print("DBZxcvbn created");

            foreach (var p in passwords)
            {
                DBResult r = cpw.PasswordStrength(p);
                D.Print(string.Format("password:\t{0}", p));
                D.Print(string.Format("entropy:\t{0}", r.entropy));
                // The format keeps three decimals, so 12.3456 prints as 12.346.
                D.Print(string.Format("crack time (seconds):\t{0:0.000}", r.crackTime));
                D.Print(string.Format("crack time (display):\t{0}", r.crackTimeDisplay));
                D.Print(string.Format("score from 0 to 4:\t{0}", r.score));
                // The int cast drops any fraction, so a time of 3.9 ms would print as 3.
                D.Print(string.Format("calculation time (ms):\t{0}", (int)r.calcTime));
                D.Print("match sequence:");
                // Each match is preceded by a " ---" separator, and Dump writes its own details; a
                // long dashed line then closes the block for each password.
                foreach (var m in r.matchSequence)
                {
                    D.Print(" ---");
                    m.Dump();
                }
                D.Print("--------------------");
            }
        }
    }
}
