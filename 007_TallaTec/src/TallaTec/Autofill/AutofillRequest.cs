/*
 * Holds the fields of an autofill request as plain public members; the three constants give the
 * strings "off", "ask" and "auto", which by their names belong to savePasswords.
 */
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace TallaTec.Autofill
{
    public class AutofillRequest
    {
        public const string OFF_SAVE_PASSWORDS = "off";
        public const string ASK_SAVE_PASSWORDS = "ask";
        public const string AUTO_SAVE_PASSWORDS = "auto";

        public string clientId;
        public string type;
        public string verifier;
        public string nonce;
        public string key;
        public string password;
        public string url;
        public string href;
        public AFAccount account;
        public string token;
        public string fastUnlock;
        public string savePasswords; 
        public List<String> hosts;
    }
}
