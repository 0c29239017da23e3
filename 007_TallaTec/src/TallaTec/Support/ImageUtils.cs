/*
 * Converts WPF bitmaps to and from encoded byte arrays and shrinks large bitmaps. Each encoder
 * writes into an in-memory stream, which is rewound and copied in full into a new array. The
 * decoder reads the bytes back into a BitmapImage that no longer needs its stream. ScaleBitmapDown
 * keeps the aspect ratio and returns its input untouched when both sides already fit.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.Windows.Interop;
using System.Drawing.Imaging;

namespace TallaTec.Support
{
    public static class ImageUtils
    {
        public static byte[] BitmapToJpegByteArray(BitmapSource bitmap, int quality)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                // QualityLevel runs from 1 to 100; a higher value keeps more detail at the cost of
                // a larger array.
                encoder.QualityLevel = quality;
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(stream);

                // Save leaves the position at the end, so the stream is rewound before its bytes
                // are copied out.
                stream.Seek(0, SeekOrigin.Begin);
                byte[] bytes = new byte[stream.Length];
                using (BinaryReader br = new BinaryReader(stream))
                {
                    br.Read(bytes, 0, (int) stream.Length);
                    return bytes;
                }
            }
        }

        public static byte[] BitmapToPngByteArray(BitmapSource bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                encoder.Save(stream);

                stream.Seek(0, SeekOrigin.Begin);
                byte[] bytes = new byte[stream.Length];
                using (BinaryReader br = new BinaryReader(stream))
                {
                    br.Read(bytes, 0, (int) stream.Length);
                    return bytes;
                }
            }
        }

        public static BitmapImage ByteArrayToBitmap(byte[] bytes)
        {
            using (MemoryStream ms = new MemoryStream(bytes))
            {
                BitmapImage result = new BitmapImage();
                result.BeginInit();
                // OnLoad decodes all pixels during EndInit, so the returned image stays usable
                // after the using block disposes the stream.
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.StreamSource = ms;
                result.EndInit();
                return result;
            }
        }

        public static BitmapSource ScaleBitmapDown(BitmapSource bitmap, int maxSize)
        {
            double newWidth = bitmap.PixelWidth;
            double newHeight = bitmap.PixelHeight;
            // Example: 4000x3000 with maxSize 1000 takes the first branch, which gives a height of
            // round(3000*1000/4000)=750 and a width of 1000, so both scale factors are 0.25; a
            // square image takes the else branch.
            if (newWidth > maxSize || newHeight > maxSize)
            {
                if (newWidth > newHeight)
                {
                    newHeight = (int) Math.Round(newHeight * maxSize / newWidth);
                    newWidth = maxSize;
                }
                else
                {
                    newWidth = Math.Round(newWidth * maxSize / newHeight);
                    newHeight = maxSize;
                }

                return new TransformedBitmap(bitmap, new System.Windows.Media.ScaleTransform(
                    newWidth / bitmap.PixelWidth, newHeight / bitmap.PixelHeight
                ));
            }

            return bitmap;
        }
    }
}
