/*
 * Offers two buttons. Go hands off to GoWindows10Model.Go without closing the window, while Later,
 * which Escape also triggers, closes it. Each activation and each Later click passes a fixed key
 * to A.Track.
 */
using System;
using System.Windows;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Ui.Dialogs
{
    public partial class GoWindows10Dialog : Window
    {
        #region Creation and initialization

        public GoWindows10Dialog()
        {
            D.Func();
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            WindowExtensions.HideMinimizeAndMaximizeButtons(this);
        }

        private void OnDialogActivated(object sender, EventArgs e)
        {
            D.Func();
            // Activated fires every time the window regains focus, so this runs repeatedly, not
            // once per showing.
            A.Track("go_windows_10_dialog");
        }

        #endregion

        #region Button handling

        private void OnGoButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            GoWindows10Model.Go();
        }

        private void OnLaterButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            A.Track("go_windows_10_later");
            Close();
        }

        #endregion
    }
}
