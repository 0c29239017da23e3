/*
 * Extension methods on Stream for writing and reading 16-bit values in little-endian order and for
 * reading a stream to its end.
 */
using System.IO;

namespace TallaTec.Support
{
    public static class StreamUtils
    {
        public static void WriteShort(this Stream stream, short value)
        {
            // Low byte first: 0x1234 writes 0x34, then 0x12, and -2 writes 0xFE, then 0xFF.
            stream.WriteByte((byte)(value & 0xFF));
            stream.WriteByte((byte)(value >> 8));
        }

        public static short ReadShort(this Stream stream)
        {
            int i1 = stream.ReadByte();
            int i2 = stream.ReadByte();

            // Reverses WriteShort. The cast to short restores the sign, so bytes 0xFE, 0xFF give
            // 0xFFFE, which is -2.
            return (short)(i1 | (i2 << 8));
        }

        /// <summary>
        /// Copies from the current position to the end in 32 KB chunks. The stream is left at its
        /// end and is not disposed here.
        /// </summary>
        public static byte[] ReadFully(this Stream stream)
        {
            byte[] buffer = new byte[32768];
            int read;

            using (MemoryStream ms = new MemoryStream())
            {
                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }
    }
}
