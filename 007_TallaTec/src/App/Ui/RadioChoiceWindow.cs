/*
 * A modal dialog in which the user picks one radio button out of choicePanel; each button is
 * identified by its Tag string. The caller can preset the chosen tag, and each activation checks
 * the matching button. Picking a button records its tag and enables the confirm button, and the
 * dialog result tells the caller whether to use GetSelectedTag.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Ui
{
    public sealed partial class RadioChoiceWindow : Window
    {
        string m_selected;

        public RadioChoiceWindow()
        {
            Log.Debug();

            InitializeComponent();
        }

        public string GetSelectedTag()
        {
            return m_selected;
        }

        public void SetSelectedTag(string selected)
        {
            m_selected = selected;
        }

        private void InitList()
        {
            Log.Debug();

            // Only RadioButton children take part; other elements in the panel are skipped.
            foreach (var r in choicePanel.Children)
            {
                var rb = r as RadioButton;
                if (rb != null)
                {
                    // Compares the Tag's string form to the stored tag; when nothing matches, no
                    // button gets checked.
                    if (rb.Tag.ToString() == GetSelectedTag())
                    {
                        rb.IsChecked = true;
                    }
                }
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            Log.Debug();

            base.OnSourceInitialized(e);
            WindowHelper.RemoveIcon(this);
        }

        private void OnActivated(object sender, EventArgs e)
        {
            Log.Debug();

            // Runs on every activation, so the stored choice is applied again whenever the window
            // regains focus.
            InitList();
        }

        void OnYes(object sender, RoutedEventArgs e)
        {
            Log.Debug();

            DialogResult = true;
        }

        void OnNo(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnSelected(object sender, RoutedEventArgs e)
        {
            Log.Debug();

            var rb = sender as RadioButton;

            if (rb != null)
            {
                SetSelectedTag(rb.Tag.ToString());
                // Confirm stays disabled until a choice is made.
                confirmButton.IsEnabled = true;
            }
        }
    }
}
