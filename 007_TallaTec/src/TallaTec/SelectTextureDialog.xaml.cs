/*
 * Lets the user pick a card texture from AppearanceModel.Textures. The caller sets TextureIndex
 * before the window is shown, and that index is applied to the list once the window source exists.
 * The window's placement is restored from settings on open and stored back on close. OK and a
 * double-click both accept the dialog.
 */
using TallaTec.Models;
using TallaTec.Properties;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace TallaTec
{
    public partial class SelectTextureDialog : Window
    {
        public List<string> Textures => AppearanceModel.Textures;

        public int TextureIndex { get; set; }

        public SelectTextureDialog()
        {
            D.Func();
            // DataContext is set before InitializeComponent so that bindings already find this
            // window while the XAML loads.
            DataContext = this;
            InitializeComponent();
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();

            WindowPlacement.SetPlacement(this, Settings.Default.SelectTextureDialogPlacement);

            // The list box exists only after InitializeComponent, so the preselection waits until
            // the source is initialized.
            _texturesListBox.SelectedIndex = TextureIndex;
        }

        void OnDialogActivated(object sender, System.EventArgs e)
        {
            D.Func();
        }

        void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            DialogResult = true;
        }

        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            DialogResult = false;
        }

        /// <summary>
        /// A double-click accepts the dialog the same way the OK button does.
        /// </summary>
        void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            D.Func();
            DialogResult = true;
        }

        void OnDialogClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            D.Func();
            Settings.Default.SelectTextureDialogPlacement = WindowPlacement.GetPlacement(this);
        }
    }
}
