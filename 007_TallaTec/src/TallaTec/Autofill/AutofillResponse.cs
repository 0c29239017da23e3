/*
 * Holds the fields of an autofill reply; the constructor sets the given type, fixes version at 13
 * and starts success as false, so a reply reports failure unless success is set later.
 */
using System.Security.Cryptography;
using System.Collections.Generic;

namespace TallaTec.Autofill
{
    public class AutofillResponse
    {
       public readonly int version;
       public bool success;
       public string type;
       public string nonce;
       public string verifier;
       public string token;
       public int mode;
       public string url;
       public List<string> logins;
       public List<AFAccount> accounts;
       public List<AFCard> cards;
       public int count;

       public AutofillResponse(string type)
       {
           version = 13;
           success = false;
           this.type = type;
       }
    }
}
