/*
 * A secret string (a master password) that is not kept in memory as plain text: its UTF-16 bytes
 * are masked with a random pad of the same length. Two protected strings are equal when their texts
 * are.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace TallaTec.Support
{
    public sealed class ProtectedString
    {
        private readonly byte[] _data;
        private readonly byte[] _pad;

        private ProtectedString(byte[] unicodeBytes)
        {
            _pad = new byte[unicodeBytes.Length];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(_pad);
            }

            _data = new byte[unicodeBytes.Length];
            for (var i = 0; i < _data.Length; i++)
            {
                _data[i] = (byte) (unicodeBytes[i] ^ _pad[i]);
            }
            Array.Clear(unicodeBytes, 0, unicodeBytes.Length);
        }

        public int Length => _data.Length / 2;

        public static bool IsNullOrEmpty(ProtectedString value) => ReferenceEquals(value, null) || value.Length == 0;

        public static ProtectedString FromString(string value) => value == null ? null : new ProtectedString(Encoding.Unicode.GetBytes(value));

        public static ProtectedString FromUTF8Bytes(byte[] value) => value == null ? null : FromString(Encoding.UTF8.GetString(value));

        public static ProtectedString FromSecureString(SecureString value)
        {
            if (value == null)
            {
                return null;
            }

            var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
            try
            {
                var bytes = new byte[value.Length * 2];
                Marshal.Copy(pointer, bytes, 0, bytes.Length);
                return new ProtectedString(bytes);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(pointer);
            }
        }

        public byte[] GetUnicodeBytes()
        {
            var bytes = new byte[_data.Length];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (byte) (_data[i] ^ _pad[i]);
            }
            return bytes;
        }

        public string GetString() => Encoding.Unicode.GetString(GetUnicodeBytes());

        public byte[] GetUTF8Bytes() => Encoding.UTF8.GetBytes(GetString());

        public override bool Equals(object obj)
        {
            if (!(obj is ProtectedString other) || other.Length != Length)
            {
                return false;
            }

            var a = GetUnicodeBytes();
            var b = other.GetUnicodeBytes();
            var diff = 0;
            for (var i = 0; i < a.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }

        public override int GetHashCode() => Length;

        public static bool operator ==(ProtectedString a, ProtectedString b) => ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));

        public static bool operator !=(ProtectedString a, ProtectedString b) => !(a == b);
    }
}
