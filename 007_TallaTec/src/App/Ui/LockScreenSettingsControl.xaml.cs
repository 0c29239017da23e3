/*
 * Edits the lock screen background (none, texture or image) and the text choice, saving each
 * change straight into application settings and showing a preview of the current background. The
 * constructor copies the saved indexes into fields without using the setters, so nothing is saved
 * at startup, and then builds the preview. Picking a texture or an image file updates settings
 * through the click handlers and rebuilds the preview. UpdatePreview loads the preview from a file
 * or a relative URI and announces it through PropertyChanged.
 */
using System;
using System.IO;
using System.Windows;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using Microsoft.Win32;

namespace App.Ui
{
    public partial class LockScreenSettingsControl : UserControl, INotifyPropertyChanged
    {
        public LockScreenSettingsControl()
        {
            Log.aty();
            // DataContext is set before InitializeComponent, so the XAML bindings find this
            // control as soon as they are created.
            DataContext = this;

            backgroundIndex = TallaTec.Properties.Settings.Default.LockScreenBackground;
            textIndex = TallaTec.Properties.Settings.Default.LockScreenText;

            InitializeComponent();
            UpdatePreview();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int BackgroundIndex
        {
            get
            {
                return backgroundIndex;
            }
            // A negative value is stored in the field but is not saved or announced, and it does
            // not refresh the preview. Values 0, 1 and 2 select none, texture or image; any other
            // non-negative value matches none of the three flags.
            set
            {
                if (backgroundIndex != value)
                {
                    backgroundIndex = value;
                    if (value >= 0)
                    {
                        TallaTec.Properties.Settings.Default.LockScreenBackground = value;
                        TallaTec.Properties.Settings.Default.Save();

                        OnPropertyChanged(StringTable.ano(-30524964));
                        OnPropertyChanged(StringTable.ano(-30525131));
                        OnPropertyChanged(StringTable.ano(-30525169));
                        UpdatePreview();
                    }
                }
            }
        }

        public bool IsNoneBackground
        {
            get
            {
                return backgroundIndex == 0;
            }
        }

        public bool IsTextureBackground
        {
            get
            {
                return backgroundIndex == 1;
            }
        }

        public bool IsImageBackground
        {
            get
            {
                return backgroundIndex == 2;
            }
        }

        public int TextIndex
        {
            get
            {
                return textIndex;
            }
            // Same rule as BackgroundIndex: only non-negative values are saved and announced.
            set
            {
                if (textIndex != value)
                {
                    textIndex = value;
                    if (value >= 0)
                    {
                        TallaTec.Properties.Settings.Default.LockScreenText = value;
                        TallaTec.Properties.Settings.Default.Save();

                        OnPropertyChanged(StringTable.ano(-30525081));
                    }
                }
            }
        }

        /// <summary>
        /// Reads the saved setting rather than textIndex, so after a negative TextIndex it still
        /// reflects the last saved value; 0 gives one colour string and any other value gives the
        /// other.
        /// </summary>
        public string TextColor
        {
            get
            {
                if (TallaTec.Properties.Settings.Default.LockScreenText != 0)
                {
                    return StringTable.ano(-30525065);
                }

                return StringTable.ano(-30525117);
            }
        }

        public BitmapImage Preview
        {
            get
            {
                return preview;
            }
        }

        private void OnSelectTextureClick(object sender, RoutedEventArgs e)
        {
            Log.aty();
            var dialog = new TexturePickerWindow { SelectedTextureIndex = TallaTec.Properties.Settings.Default.LockScreenTexture };
            if (dialog.ShowDialog() == true)
            {
                TallaTec.Properties.Settings.Default.LockScreenTexture = dialog.SelectedTextureIndex;
                // Only TextIndex changes here, so the preview shows the texture only when
                // BackgroundIndex is already 1.
                TextIndex = fw.aqi(dialog.SelectedTextureIndex);
                OnPropertyChanged(StringTable.ano(-30525105));
                UpdatePreview();
            }
        }

        private void OnSelectImageClick(object sender, RoutedEventArgs e)
        {
            Log.aty();

            var dialog = new OpenFileDialog();
            dialog.Filter = StringTable.ano(-30525089);
            if (dialog.ShowDialog() == true)
            {
                // UpdatePreview reads the image path from the parameterless fw.aqi() and shows it
                // only when BackgroundIndex is 2.
                fw.aqi(dialog.FileName);
                UpdatePreview();
            }
        }

        private void UpdatePreview()
        {
            Log.aty();
            // Cleared first so that a failed load, a missing file or a background of none leaves
            // no preview.
            preview = null;
            try
            {
                if (IsImageBackground)
                {
                    var path = fw.aqi();
                    // A missing file leaves the preview empty without throwing.
                    if (File.Exists(path))
                    {
                        using (FileStream stream = File.OpenRead(path))
                        {
                            var bytes = ImageDecoder.ehs(stream);
                            preview = ImageProcessor.btp(bytes);
                        }
                    }
                }
                else if (IsTextureBackground)
                {
                    var path = fw.ekb(TallaTec.Properties.Settings.Default.LockScreenTexture);
                    preview = new BitmapImage(new Uri(path, UriKind.Relative));
                }
            }
            catch (Exception ex)
            {
                // Any load or decode failure goes to Log.atx and yields an empty preview instead
                // of propagating.
                Log.atx(ex);
                preview = null;
            }

            // Raised on every path, so the bound Image also clears when the preview is null.
            OnPropertyChanged(StringTable.ano(-30524784));
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int backgroundIndex;
        private int textIndex;
        private BitmapImage preview;
    }
}
