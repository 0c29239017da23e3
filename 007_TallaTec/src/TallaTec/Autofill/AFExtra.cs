/*
 * Holds one extra autofill name/value pair and encrypts or decrypts both strings in place through
 * AutofillCipher with the caller's Aes.
 */
using System.Security.Cryptography;

namespace TallaTec.Autofill
{
    public class AFExtra
    {
        public string name;
        public string value;

        public void Encrypt(Aes aes)
        {
            name = AutofillCipher.EncryptString(name, aes);
            value = AutofillCipher.EncryptString(value, aes);
        }

        public void Decrypt(Aes aes)
        {
            name = AutofillCipher.DecryptString(name, aes);
            value = AutofillCipher.DecryptString(value, aes);
        }
    }
}
