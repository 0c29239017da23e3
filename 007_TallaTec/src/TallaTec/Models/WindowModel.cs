using System.Windows;
using TallaTec.Support;

namespace TallaTec.Models
{
    /// <summary>
    /// The program's one top window at a time: the setup window on first run, else the lock window,
    /// and the main window once unlocked.
    /// </summary>
    public class WindowModel
    {
        public static WindowModel Instance { get; } = new WindowModel();

        private Window _window;

        private WindowModel() { }

        /// <summary>Brings the program's window to the front, from any thread.</summary>
        public void Activate()
        {
            AsyncUtils.Call(() =>
            {
                if (_window != null)
                {
                    if (_window.WindowState == WindowState.Minimized)
                    {
                        _window.WindowState = WindowState.Normal;
                    }
                    _window.Activate();
                }
            });
        }
    }
}
