/*
 * Wraps a stream in password-based AES-256-CBC encryption or decryption with two levels of keys.
 * Writing emits a magic short and a version byte, then four length-prefixed fields: the password
 * salt, the password cipher IV, the checksum salt, and a block encrypted under the
 * password-derived key that holds a random internal IV, key and checksum. It then returns a stream
 * that encrypts the payload with the internal key. Reading takes the same fields in the same
 * order, decrypts the block, re-derives the checksum and compares it, then returns a decrypting
 * stream over the rest of the input.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using TallaTec.Support;

namespace TallaTec.Database
{
    public class DatabaseCipher
    {
        private const short MAGIC = 0x505;
        private const byte VERSION = 1;
        private const int USER_KEY_ROUNDS = 10000;
        private const int CHECK_SUM_ROUNDS = 1000;
        /// <summary>
        /// Sizes are in bits: the IV is 16 bytes, the key and checksum are 32 bytes each, and each
        /// salt is 64 bytes.
        /// </summary>
        private const int BLOCK_SIZE = 128;
        private const int KEY_SIZE = 256;
        private const int SALT_SIZE = 512;

        private DatabaseCipher() { }


        /// <summary>
        /// Version 1 truncates each password character to one byte; any other value, including -1
        /// from an exhausted stream, selects UTF-8.
        /// </summary>
        private static IStrategy GetStrategy(int version)
        {
            if (version == 1)
            {
                return new Version1Strategy();
            }

            return new Version2Strategy();
        }


        /// <summary>
        /// PBKDF2 via Rfc2898DeriveBytes, always returning 32 bytes; it serves both for the
        /// password key and for the internal-key checksum.
        /// </summary>
        private static byte[] GetSecretKey(byte[] password, byte[] salt, int rounds)
        {
            var rfc2898 = new Rfc2898DeriveBytes(password, salt, rounds);
            return rfc2898.GetBytes(KEY_SIZE / 8);
        }

        private static byte[] GetRandomByteArray(int bitLength)
        {
            var salt = new byte[bitLength / 8];
            var random = new RNGCryptoServiceProvider();
            random.GetBytes(salt);
            return salt;
        }

        /// <summary>
        /// The length is a single byte, so each field holds at most 255 bytes; every field written
        /// here is 96 bytes or smaller.
        /// </summary>
        private static byte[] ReadByteArray(Stream stream)
        {
            var length = stream.ReadByte();
            var buffer = new byte[length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        private static void WriteByteArray(Stream stream, byte[] byteArray)
        {
            stream.WriteByte((byte) byteArray.Length);
            stream.Write(byteArray, 0, byteArray.Length);
        }

        public static CryptoStream GetEncryptStream(Stream outputStream, ProtectedString password)
        {
            D.Func();
            var strategy = GetStrategy(1);

            StreamUtils.WriteShort(outputStream, MAGIC);
            outputStream.WriteByte(VERSION);

            var userSalt = GetRandomByteArray(SALT_SIZE);
            var pass = strategy.GetPasswordBytes(password);
            var userKey = GetSecretKey(pass, userSalt, USER_KEY_ROUNDS);
            // The raw password bytes are wiped as soon as the key has been derived.
            Array.Clear(pass, 0, pass.Length);
            WriteByteArray(outputStream, userSalt);

            var userCipher = new AesCryptoServiceProvider
            {
                BlockSize = BLOCK_SIZE,
                KeySize = KEY_SIZE,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                Key = userKey
            };
            // The IV is not set explicitly, so the provider supplies a random one, which is stored
            // in clear for decryption.
            WriteByteArray(outputStream, userCipher.IV);

            var internalKey = GetRandomByteArray(KEY_SIZE);
            var internalSalt = GetRandomByteArray(SALT_SIZE);
            var internalCheckSum = GetSecretKey(internalKey, internalSalt, CHECK_SUM_ROUNDS);

            WriteByteArray(outputStream, internalSalt);

            var internalCipher = new AesCryptoServiceProvider
            {
                BlockSize = BLOCK_SIZE,
                KeySize = KEY_SIZE,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.PKCS7,
                Key = internalKey
            };

            byte[] bytes;
            // The capacity is the three fields plus their three length bytes: 16 + 32 + 32 + 3 =
            // 83.
            using (var memoryStream = new MemoryStream(internalCipher.IV.Length + internalKey.Length + internalCheckSum.Length + 3))
            {
                WriteByteArray(memoryStream, internalCipher.IV);
                WriteByteArray(memoryStream, internalKey);
                WriteByteArray(memoryStream, internalCheckSum);
                bytes = memoryStream.ToArray();
            }

            using (var memoryStream = new MemoryStream())
            {
                // Disposing the CryptoStream flushes the final padded block. With PKCS7 the 83
                // plain bytes become 96, which still fits the one-byte length prefix.
                using (var cryptoStream = new CryptoStream(memoryStream, userCipher.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(bytes, 0, bytes.Length);
                }

                bytes = memoryStream.ToArray();
                WriteByteArray(outputStream, bytes);
            }
            
            // The caller must dispose or flush this stream so that the last padded payload block
            // is written.
            return new CryptoStream(
                outputStream, internalCipher.CreateEncryptor(), CryptoStreamMode.Write);
        }

        public static CryptoStream GetDecryptStream(Stream inputStream, ProtectedString password)
        {
            D.Func();

            var magic = StreamUtils.ReadShort(inputStream);

            if (magic != MAGIC)
                throw new IOException($"Wrong magic: {magic}");
            
            // This reads the version byte written after the magic.
            var strategy = GetStrategy(inputStream.ReadByte());

            var userSalt = ReadByteArray(inputStream);
            var pass = strategy.GetPasswordBytes(password);
            // Despite the name, this holds the 32-byte password-derived key, and it is assigned to
            // Key below.
            var userIv = GetSecretKey(pass, userSalt, USER_KEY_ROUNDS);
            Array.Clear(pass, 0, pass.Length);

            var userIV = ReadByteArray(inputStream);

            // This third field is the salt written as internalSalt during encryption; it is used
            // below only as the checksum salt.
            var encryptedBlock = ReadByteArray(inputStream);

            var userCipher =
                new AesCryptoServiceProvider
                {
                    BlockSize = BLOCK_SIZE,
                    KeySize = KEY_SIZE,
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7,
                    IV = userIV,
                    Key = userIv
                };

            byte[] decryptedBlock;
            // The fourth field is the encrypted block carrying the internal IV, key and checksum.
            using (var memoryStream = new MemoryStream(ReadByteArray(inputStream)))
            using (var cryptoStream = new CryptoStream(memoryStream, userCipher.CreateDecryptor(), CryptoStreamMode.Read))
            {
                decryptedBlock = StreamUtils.ReadFully(cryptoStream);
            }

            byte[] internalIV;
            byte[] internalKey;
            byte[] internalChecksum;

            using (var memoryStream = new MemoryStream(decryptedBlock))
            {
                internalIV = ReadByteArray(memoryStream);
                internalKey = ReadByteArray(memoryStream);
                internalChecksum = ReadByteArray(memoryStream);
            }

            // The checksum is re-derived from the recovered internal key and the salt from the
            // third field; it matches only if the block decrypted to the key encryption actually
            // used.
            var hashedChecksum = GetSecretKey(internalKey, encryptedBlock, CHECK_SUM_ROUNDS);
            if (!internalChecksum.SequenceEqual(hashedChecksum))
                throw new IOException("Wrong password");

            var stretchedCipher =
                new AesCryptoServiceProvider
                {
                    BlockSize = BLOCK_SIZE,
                    KeySize = KEY_SIZE,
                    Mode = CipherMode.CBC,
                    Padding = PaddingMode.PKCS7,
                    IV = internalIV,
                    Key = internalKey
                };

            // Reading continues from the input's current position, just past the header.
            return new CryptoStream(inputStream, stretchedCipher.CreateDecryptor(), CryptoStreamMode.Read);
        }

        /// <summary>
        /// Opens the file only to compare its first short with MAGIC, without checking the version
        /// or the password.
        /// </summary>
        public static bool CheckFileMagic(string fileName)
        {
            D.Func(fileName);
            using (var stream = File.OpenRead(fileName))
            {
                return StreamUtils.ReadShort(stream) == MAGIC;
            }
        }

        /// <summary>
        /// Keeps the low byte of each UTF-16 code unit: 'A' (0x0041) gives 0x41, while '€' (0x20AC)
        /// gives 0xAC, so distinct passwords can yield the same bytes.
        /// </summary>
        private class Version1Strategy : IStrategy
        {
            public byte[] GetPasswordBytes(ProtectedString password)
            {
                var bytes = password.GetUnicodeBytes();
                var res = new byte[bytes.Length / 2];
                for (var i = 0; i < res.Length; i++)
                {
                    var c = BitConverter.ToChar(bytes, i*2);
                    res[i] = (byte) c;
                }
                Array.Clear(bytes, 0, bytes.Length);
                return res;
            }
        }

        /// <summary>
        /// Non-ASCII characters become several bytes each; the caller clears the returned array
        /// after use.
        /// </summary>
        private class Version2Strategy : IStrategy
        {
            public byte[] GetPasswordBytes(ProtectedString password)
            {
                var bytes = password.GetUTF8Bytes();
                return bytes;
            }
        }

        private interface IStrategy
        {
            byte[] GetPasswordBytes(ProtectedString password);
        }
    }
}
