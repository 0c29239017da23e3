/*
 * Encrypts autofill strings with AES. Plaintext is UTF-8 encoded, encrypted with the given Aes
 * instance's current key and IV, and stored as Base64. The decrypt methods reverse those steps, so
 * a value must be decrypted with the same key and IV it was encrypted with.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using TallaTec.Support;

namespace TallaTec.Autofill
{
    public static class AutofillCipher
    {
        public static string EncryptString(string input, Aes aes)
        {
            // Null and empty strings pass through unencrypted, so an empty field keeps its value
            // across Encrypt and Decrypt.
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            
            using (var encryptor = aes.CreateEncryptor())
            {
                var inputBytes = Encoding.UTF8.GetBytes(input);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(inputBytes, 0, inputBytes.Length));
            }
        }

        public static string DecryptString(string input, Aes aes)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            using (var decryptor = aes.CreateDecryptor())
            {
                // Input that is not valid Base64, or that fails to decrypt, throws; no exception
                // is caught here.
                var inputBytes = Convert.FromBase64String(input);
                var output = decryptor.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                return Encoding.UTF8.GetString(output);
            }
        }

        public static ProtectedString DecryptProtectedString(string input, Aes aes)
        {
            if (input == null)
            {
                return null;
            }

            if (input.Length == 0)
            {
                // An empty input maps to an empty ProtectedString rather than null, unlike the
                // null case above.
                return ProtectedString.FromUTF8Bytes(new byte[0]);
            }

            using (var decryptor = aes.CreateDecryptor())
            {
                var inputBytes = Convert.FromBase64String(input);
                var output = decryptor.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                var result = ProtectedString.FromUTF8Bytes(output);
                // Zeroes the decrypted byte array once the ProtectedString has been built from it,
                // so the plaintext does not remain in this buffer.
                Array.Clear(output, 0, output.Length);
                return result;
            }
 
        }

        public static List<string> DecryptList(List<string> list, Aes aes)
        {
            var result = new List<string>();
            if (list != null)
            {
                foreach (var item in list)
                {
                    var value = DecryptString(item, aes);
                    // Entries that decrypt to null or empty are dropped, and a null list yields an
                    // empty one.
                    if (!string.IsNullOrEmpty(value))
                    {
                        result.Add(value);
                    }
                }
            }

            return result;
        }
    }
}
