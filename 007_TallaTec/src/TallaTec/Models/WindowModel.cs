using System.Windows;
using TallaTec.Database;
using TallaTec.Support;
using TallaTec.Ui;

namespace TallaTec.Models
{
    /// <summary>
    /// The program's one top window at a time: the setup window on first run (no database yet), else
    /// the lock window, and the main window once unlocked.
    /// </summary>
    public class WindowModel
    {
        public static WindowModel Instance { get; } = new WindowModel();

        private Window _window;

        private WindowModel() { }

        public bool IsSetup => _window is SetupWindow;
        public bool IsLocked => _window is LockWindow;
        public bool IsUnlocked => _window is MainWindow;

        /// <summary>Opens the first window; started at logon (/auto-start), the lock window starts minimized.</summary>
        public void Start(bool minimized)
        {
            D.Func(minimized);

            if (!DatabaseManager.MainDatabaseModel.DatabaseExists)
            {
                Show(new SetupWindow());
                return;
            }

            var window = new LockWindow();
            if (minimized)
            {
                window.WindowState = WindowState.Minimized;
            }
            Show(window);
        }

        /// <summary>Unloads the databases and shows the lock window in place of the current one.</summary>
        public void Lock(bool autoLocked)
        {
            D.Func(autoLocked);

            DatabaseManager.Instance.UnloadAllDatabases();
            Show(new LockWindow {AutoLocked = autoLocked});
        }

        public void Unlock()
        {
            D.Func();

            var window = new MainWindow();
            Show(window);
            window.AskQuestions();
        }

        private void Show(Window window)
        {
            var previous = _window;
            _window = window;
            window.Show();
            previous?.Close();
        }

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
