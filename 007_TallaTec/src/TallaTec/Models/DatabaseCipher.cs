/*
 * Wraps a stream in AES-256-CBC encryption or decryption keyed by a password. A random data key
 * encrypts the body, and that key is stored in a header encrypted under a key derived from the
 * password. GetEncryptStream writes the header fields (magic, version byte, password salt, IV,
 * checksum salt, encrypted key block) and returns a CryptoStream for the body. GetDecryptStream
 * reads the same fields in the same order, recovers the data key and checks it against its stored
 * checksum before returning a decrypting stream. The version byte selects how password characters
 * become bytes.
 */
using System;
using System.IO;
using System.Windows;
using System.Security.Cryptography;
using TallaTec.Support;
using System.Linq;

namespace TallaTec.Models
{
    public class DatabaseCipher
    {
        private const Int16 MAGIC = 0x505;
        private const Byte VERSION = 0x1;
        /// <summary>
        /// PBKDF2 iteration counts: the larger one for the password-derived key, the smaller one
        /// for the checksum of the random data key.
        /// </summary>
        private const int USER_KEY_ROUNDS = 10000;
        private const int CHECK_SUM_ROUNDS = 1000;
        private const int BLOCK_SIZE = 128;
        private const int KEY_SIZE = 256;
        /// <summary>
        /// Sizes are in bits and converted where used: 256-bit keys are 32 bytes, 512-bit salts 64
        /// bytes, and the 128-bit block gives 16-byte IVs.
        /// </summary>
        private const int SALT_SIZE = 512;

        private DatabaseCipher()
        {
        }

        private interface IStrategy
        {
            byte[] GetPasswordBytes(ProtectedString password);
        }

        private class Version1Strategy : IStrategy
        {
            /// <summary>
            /// Keeps only the low byte of each two-byte character, so the result is half the length
            /// of the Unicode bytes; 'A' (U+0041) and U+0141 both become 0x41. The Unicode copy is
            /// zeroed before returning.
            /// </summary>
            public byte[] GetPasswordBytes(ProtectedString password)
            {
                byte[] unicodeString = password.GetUnicodeBytes();
                byte[] result = new byte[unicodeString.Length / 2];

                for (int i = 0; i < result.Length; ++i)
                {
                    char wc = BitConverter.ToChar(unicodeString, i * 2);
                    result[i] = (byte)wc;
                }

                Array.Clear(unicodeString, 0, unicodeString.Length);
                return result;
            }
        }

        private class Version2Strategy : IStrategy
        {
            public byte[] GetPasswordBytes(ProtectedString password)
            {
                return password.GetUTF8Bytes();
            }
        }

        /// <summary>
        /// Only 1 selects the low-byte mapping; any other value, including the -1 that ReadByte
        /// returns at end of stream, falls back to UTF-8. Encryption always writes VERSION, so new
        /// files use the version 1 mapping.
        /// </summary>
        private static IStrategy GetStrategy(int version)
        {
            switch (version)
            {
                case 1:
                    return new Version1Strategy();
                default:
                    return new Version2Strategy();
            }
        }

        /// <summary>
        /// Rfc2898DeriveBytes (PBKDF2) always returns KEY_SIZE / 8 = 32 bytes, and the same
        /// password, salt and rounds give the same bytes, which lets decryption rebuild the key.
        /// </summary>
        private static byte[] GetSecretKey(byte[] password, byte[] salt, int rounds)
        {
            Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, salt, rounds);
            return deriveBytes.GetBytes(KEY_SIZE / 8);
        }

        private static byte[] GetRandomByteArray(int bitLength)
        {
            byte[] randomBytes = new byte[bitLength / 8];
            using (RNGCryptoServiceProvider crng = new RNGCryptoServiceProvider())
                crng.GetBytes(randomBytes);

            return randomBytes;
        }

        /// <summary>
        /// Reads a one-byte length and then that many bytes, the inverse of WriteByteArray; at end
        /// of stream ReadByte gives -1 and the allocation throws.
        /// </summary>
        private static byte[] ReadByteArray(Stream stream)
        {
            byte[] array = new byte[stream.ReadByte()];
            stream.Read(array, 0, array.Length);
            return array;
        }

        /// <summary>
        /// The length takes a single byte, so arrays must be at most 255 bytes; callers pass 16,
        /// 32, 64 or 96 bytes.
        /// </summary>
        private static void WriteByteArray(Stream stream, byte[] byteArray)
        {
            stream.WriteByte((byte)byteArray.Length);
            stream.Write(byteArray, 0, byteArray.Length);
        }

        public static CryptoStream GetEncryptStream(Stream outputStream, ProtectedString password)
        {
            D.Func();
            var strategy = GetStrategy(VERSION);

            StreamUtils.WriteShort(outputStream, MAGIC);
            outputStream.WriteByte(VERSION);

            byte[] salt = GetRandomByteArray(SALT_SIZE);

            byte[] passwordBytes = strategy.GetPasswordBytes(password);
            byte[] userKey = GetSecretKey(passwordBytes, salt, USER_KEY_ROUNDS);
            Array.Clear(passwordBytes, 0, passwordBytes.Length);

            WriteByteArray(outputStream, salt);

            AesCryptoServiceProvider userRijndaelKey = new AesCryptoServiceProvider
            {
                BlockSize = BLOCK_SIZE,
                KeySize = KEY_SIZE,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                Key = userKey
            };

            // Reading IV returns the random IV the provider generated, and it is stored so
            // decryption can use the same one.
            WriteByteArray(outputStream, userRijndaelKey.IV);

            byte[] secretKey = GetRandomByteArray(KEY_SIZE);
            byte[] checkSumSalt = GetRandomByteArray(SALT_SIZE);
            // Decryption recomputes this from the decrypted data key and the stored checksum salt
            // to tell a right password from a wrong one.
            byte[] checkSum = GetSecretKey(secretKey, checkSumSalt, CHECK_SUM_ROUNDS);

            WriteByteArray(outputStream, checkSumSalt);

            AesCryptoServiceProvider dataRijndaelKey = new AesCryptoServiceProvider
            {
                BlockSize = BLOCK_SIZE,
                KeySize = KEY_SIZE,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                Key = secretKey
            };

            byte[] dataKeyArray;
            // Capacity is the three arrays plus one length byte each: 16 + 32 + 32 + 3 = 83 bytes.
            using (var stream = new MemoryStream(dataRijndaelKey.IV.Length + secretKey.Length + checkSum.Length + 3))
            {
                WriteByteArray(stream, dataRijndaelKey.IV);
                WriteByteArray(stream, secretKey);
                WriteByteArray(stream, checkSum);
                dataKeyArray = stream.ToArray();
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // Disposing the CryptoStream before stream.ToArray() writes the final PKCS7 block,
                // turning the 83-byte key block into 96 bytes.
                using (CryptoStream cryptoStream =
                    new CryptoStream(stream, userRijndaelKey.CreateEncryptor(), CryptoStreamMode.Write))
                    cryptoStream.Write(dataKeyArray, 0, dataKeyArray.Length);

                var byteArray = stream.ToArray();
                WriteByteArray(outputStream, byteArray);
            }

            // The caller must dispose this stream so the last padded block is written, and
            // disposing it also closes outputStream.
            return new CryptoStream(outputStream, dataRijndaelKey.CreateEncryptor(), CryptoStreamMode.Write);
        }

        public static CryptoStream GetDecryptStream(Stream inputStream, ProtectedString password)
        {
            D.Func();

            int magic = StreamUtils.ReadShort(inputStream);
            if (magic != MAGIC)
                throw new IOException($"Wrong magic: {magic}");

            var strategy = GetStrategy(inputStream.ReadByte());

            byte[] salt1 = ReadByteArray(inputStream);

            byte[] passwordBytes = strategy.GetPasswordBytes(password);
            byte[] userKey = GetSecretKey(passwordBytes, salt1, USER_KEY_ROUNDS);
            Array.Clear(passwordBytes, 0, passwordBytes.Length);

            byte[] iv1 = ReadByteArray(inputStream);

            AesCryptoServiceProvider userRijndaelKey = new AesCryptoServiceProvider
            {
                BlockSize = BLOCK_SIZE,
                KeySize = KEY_SIZE,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                IV = iv1,
                Key = userKey
            };

            byte[] salt2 = ReadByteArray(inputStream);
            byte[] dataKeyArray;
            // With a wrong password the decryptor can already fail here on invalid padding, before
            // the checksum check.
            using (MemoryStream dataKeyStream = new MemoryStream(ReadByteArray(inputStream)))
            using (CryptoStream decryptStream =
                new CryptoStream(dataKeyStream, userRijndaelKey.CreateDecryptor(),
                    CryptoStreamMode.Read))
                dataKeyArray = StreamUtils.ReadFully(decryptStream);

            byte[] iv2, secretKey, checkSum;
            using (MemoryStream secretsStream = new MemoryStream(dataKeyArray))
            {
                iv2 = ReadByteArray(secretsStream);
                secretKey = ReadByteArray(secretsStream);
                checkSum = ReadByteArray(secretsStream);
            }

            byte[] calculatedHash = GetSecretKey(secretKey, salt2, CHECK_SUM_ROUNDS);

            // A mismatch between the recomputed and stored checksums is reported as a wrong
            // password.
            if (!checkSum.SequenceEqual(calculatedHash))
                throw new IOException("Wrong password");

            AesCryptoServiceProvider secretRijndaelKey = new AesCryptoServiceProvider
            {
                BlockSize = BLOCK_SIZE,
                KeySize = KEY_SIZE,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                IV = iv2,
                Key = secretKey
            };

            // Decryption continues from inputStream's current position, just past the header.
            return new CryptoStream(inputStream, secretRijndaelKey.CreateDecryptor(), CryptoStreamMode.Read);
        }

        public static bool CheckFileMagic(string fileName)
        {
            D.Func(fileName);
            using (FileStream fileStream = File.OpenRead(fileName))
            {
                int magic = StreamUtils.ReadShort(fileStream);
                return magic == MAGIC;
            }
        }
    }
}
