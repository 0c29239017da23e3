/*
 * Shows the premium upgrade offer and runs the purchase. The window binds to its own Text and
 * Price properties, and the purchase handler picks one of three outcomes from what
 * PremiumModel.Purchase returns. Only a successful purchase closes the dialog.
 */
using System.Windows;
using TallaTec.Models;
using TallaTec.Strings;
using System.Text;
using TallaTec.Support;

namespace TallaTec.Ui.Dialogs
{
    public partial class PremiumDialog : Window
    {
        /// <summary>
        /// Builds the feature description as the intro text followed by two lines that each start
        /// with a diamond bullet.
        /// </summary>
        public string Text => new StringBuilder(StringModel.GetString("premium_features_text"))
            .Append("\n\n◆ ").Append(StringModel.GetString("hello_premium_feature"))
            .Append("\n◆ ").Append(StringModel.GetString("more_premium_feature"))
            .ToString();

        /// <summary>
        /// Returns null instead of a prompt with no amount when the model has no price yet.
        /// </summary>
        public string Price => !string.IsNullOrEmpty(PremiumModel.Instance.Price) ?
            string.Format("{0} {1}", StringModel.GetString("price_prompt"), PremiumModel.Instance.Price)
            : null;

        public PremiumDialog()
        {
            D.Func();
            InitializeComponent();
            DataContext = this;
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            D.Func();
            base.OnSourceInitialized(e);
            this.HideMinimizeAndMaximizeButtons();
        }

        void OnDialogActivated(object sender, System.EventArgs e)
        {
            D.Func();
            A.Track("premium_dialog");
        }

        void OnPurchaseButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            A.Track("purchase_start");
            // A false result with an error message counts as a failure. A false result with no
            // message counts as a cancel, and the dialog stays open in both cases.
            if (PremiumModel.Instance.Purchase(out var error))
            {
                A.Track("purchase_completed");
                MessageBox.Show(StringModel.GetString("premium_purchased_message"), "TallaTec", MessageBoxButton.OK, MessageBoxImage.None);
                Close();
            }
            else if (!string.IsNullOrEmpty(error))
            {
                A.Track("purchase_failure");
                MessageBox.Show(error, StringModel.GetString("error_title"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                A.Track("purchase_canceled");
            }
        }

        void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            D.Func();
            A.Track("premium_canceled");
            Close();
        }
    }
}
