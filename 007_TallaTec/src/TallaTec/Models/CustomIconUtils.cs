using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using TallaTec.Strings;
using TallaTec.Support;
using WPFCustomMessageBox;

namespace TallaTec.Models
{
    public static class CustomIconUtils
    {
        private const int MAX_ICON_SIZE = 256;

        /// <summary>An image the user picks, scaled down to at most 256 px and stored as PNG; null when cancelled or unreadable.</summary>
        public static byte[] SelectCustomIcon(Window owner = null)
        {
            D.Func();

            var dialog = new OpenFileDialog {Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif;*.ico;*.tiff"};
            if (dialog.ShowDialog(owner) != true)
            {
                return null;
            }

            try
            {
                var image = WebsiteIconUtils.DecodeIcon(File.ReadAllBytes(dialog.FileName), Path.GetExtension(dialog.FileName));
                if (image == null)
                {
                    throw new InvalidDataException(dialog.FileName);
                }
                return ImageUtils.BitmapToPngByteArray(ImageUtils.ScaleBitmapDown(image, MAX_ICON_SIZE));
            }
            catch (Exception e)
            {
                D.Error(e);
                CustomMessageBox.Show(owner, e.Message, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
        }
    }
}
