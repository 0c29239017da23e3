using System.Windows;

namespace TallaTec.Support
{
    public static class WindowActivation
    {
        /// <summary>
        /// Brings a window the program opened by itself (not at the user's click) to the front with the
        /// focus: restored if minimized, raised above the others, then activated.
        /// </summary>
        public static void TrueActivate(this Window window)
        {
            D.Func();

            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }

            var topmost = window.Topmost;
            window.Topmost = true;
            window.Topmost = topmost;
            window.Activate();
            window.Focus();
        }
    }
}
