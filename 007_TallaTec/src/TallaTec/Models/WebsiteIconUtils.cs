using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace TallaTec.Models
{
    public static class WebsiteIconUtils
    {
        /// <summary>
        /// The largest image in an icon file (ICO, PNG, GIF, JPEG, BMP; the decoder tells them by
        /// their content, ext names where the bytes came from), or null when it decodes to none.
        /// </summary>
        public static BitmapSource DecodeIcon(byte[] data, string ext)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            try
            {
                using (var stream = new MemoryStream(data))
                {
                    var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    var image = decoder.Frames.OrderByDescending(frame => frame.PixelWidth).First();
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception e)
            {
                D.Error($"{ext}: {e.Message}");
                return null;
            }
        }
    }
}
