using System;
using System.Windows;
using System.Windows.Threading;
using TallaTec.Properties;

namespace TallaTec.Models
{
    /// <summary>
    /// Copies text to the clipboard. A secret is cleared again after Settings.EmptyClipboard
    /// minutes (0: never), unless the clipboard holds something else by then.
    /// </summary>
    public class ClipboardModel
    {
        public static ClipboardModel Instance { get; } = new ClipboardModel();

        private DispatcherTimer _timer;
        private string _secret;

        private ClipboardModel() { }

        public void CopyToClipboard(string text, bool secret)
        {
            D.Func();

            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            try
            {
                Clipboard.SetText(text);
            }
            catch (Exception e)
            {
                // Another program may hold the clipboard open.
                D.Error(e);
                return;
            }

            _timer?.Stop();
            _secret = secret ? text : null;
            if (secret && Settings.Default.EmptyClipboard > 0)
            {
                _timer = new DispatcherTimer {Interval = TimeSpan.FromMinutes(Settings.Default.EmptyClipboard)};
                _timer.Tick += OnTimerTick;
                _timer.Start();
            }
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            D.Func();

            _timer.Stop();
            try
            {
                if (_secret != null && Clipboard.ContainsText() && Clipboard.GetText() == _secret)
                {
                    Clipboard.Clear();
                }
            }
            catch (Exception ex)
            {
                D.Error(ex);
            }
            _secret = null;
        }
    }
}
