/*
 * Wraps CustomMessageBoxWindow in MessageBox-style static calls. Each overload builds the window
 * from the text, caption, button set and icon, and may set an owner and custom button labels in an
 * object initializer. It then shows the window modally with ShowDialog and returns the window's
 * Result after it closes. Overloads that take label strings fix the button set to match: ShowOK
 * uses OK, ShowOKCancel uses OKCancel, ShowYesNo uses YesNo and ShowYesNoCancel uses YesNoCancel.
 */
using System.Windows;

namespace WPFCustomMessageBox
{
    public static class CustomMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText);
            msgbox.ShowDialog();
            // Result is read only after ShowDialog returns, which blocks until the box closes, so
            // it holds whatever the window set before closing.
            return msgbox.Result;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption);
            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            // The owner is assigned before ShowDialog so the box stays above that window while
            // open; overloads without an owner leave Owner unset.
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText)
            {
                Owner = owner
            };
            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption)
            {
                Owner = owner
            };
            msgbox.ShowDialog();
            return msgbox.Result;
        }
        /// <summary>
        /// No label properties are set here, so the window keeps its own labels for the chosen
        /// button set.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption, button);
            msgbox.ShowDialog();
            return msgbox.Result;
        }

        /// <summary>
        /// Same as the overload above, with the icon also passed to the window constructor.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button,
            MessageBoxImage icon)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption, button, icon);
            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                MessageBoxButton.OK)
            { OkButtonText = okButtonText };

            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowOK(string messageBoxText, string caption, string okButtonText,
            MessageBoxImage icon)
        {
            // The icon goes to the constructor while the OK label is still applied afterward
            // through the initializer.
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                MessageBoxButton.OK, icon)
            { OkButtonText = okButtonText };

            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption, string okButtonText,
            string cancelButtonText)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                MessageBoxButton.OKCancel)
            { OkButtonText = okButtonText, CancelButtonText = cancelButtonText };

            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowOKCancel(string messageBoxText, string caption, string okButtonText,
            string cancelButtonText, MessageBoxImage icon)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                MessageBoxButton.OKCancel, icon)
            { OkButtonText = okButtonText, CancelButtonText = cancelButtonText };

            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText,
            string noButtonText)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                MessageBoxButton.YesNo)
            { YesButtonText = yesButtonText, NoButtonText = noButtonText };

            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowYesNo(string messageBoxText, string caption, string yesButtonText,
            string noButtonText, MessageBoxImage icon)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                MessageBoxButton.YesNo, icon)
            { YesButtonText = yesButtonText, NoButtonText = noButtonText };

            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText,
            string noButtonText, string cancelButtonText)
        {
            // All three labels are given because the YesNoCancel set shows three buttons.
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                MessageBoxButton.YesNoCancel)
            {
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                CancelButtonText = cancelButtonText
            };

            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowYesNoCancel(string messageBoxText, string caption, string yesButtonText,
            string noButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                MessageBoxButton.YesNoCancel, icon)
            {
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                CancelButtonText = cancelButtonText
            };

            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult Show(Window owner, string messageBoxText, string caption, MessageBoxButton button,
            MessageBoxImage icon)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption, button, icon)
            {
                Owner = owner
            };
            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowOKCancel(Window owner, string messageBoxText, string caption,
            string okButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                MessageBoxButton.OKCancel, icon)
            { Owner = owner, OkButtonText = okButtonText, CancelButtonText = cancelButtonText };

            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowYesNoCancel(Window owner, string messageBoxText, string caption,
            string yesButtonText, string noButtonText, string cancelButtonText, MessageBoxImage icon)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                MessageBoxButton.YesNoCancel, icon)
            {
                Owner = owner,
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                CancelButtonText = cancelButtonText
            };

            msgbox.ShowDialog();
            return msgbox.Result;
        }

        public static MessageBoxResult ShowYesNoExtraCancel(Window owner, string messageBoxText, string caption,
            string yesButtonText, string noButtonText, string extraButtonText, string cancelButtonText,
            MessageBoxImage icon)
        {
            CustomMessageBoxWindow msgbox = new CustomMessageBoxWindow(messageBoxText, caption,
                CustomMessageBoxButton.YesNoExtraCancel, icon)
            {
                Owner = owner,
                YesButtonText = yesButtonText,
                NoButtonText = noButtonText,
                ExtraButtonText = extraButtonText,
                CancelButtonText = cancelButtonText
            };

            msgbox.ShowDialog();
            return msgbox.Result;
        }
    }
}
