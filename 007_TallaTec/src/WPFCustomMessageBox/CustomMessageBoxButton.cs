/*
 * Lists the button sets a custom message box can show. The explicit numbering leaves no member
 * with value 2.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using FormsMessageBox = System.Windows.Forms.MessageBox;

namespace WPFCustomMessageBox
{
    public enum CustomMessageBoxButton
    {
        OK,
        OKCancel,
        YesNoCancel = 3,
        YesNo = 4,
        YesNoExtraCancel = 5
    }
}
