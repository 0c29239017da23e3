/*
 * Locks the program by itself: after Settings.AutoLock minutes without keyboard or mouse input
 * (0: never), when it goes to the background (LockInBackground) and when the computer is locked
 * (LockIfComputerLocked). DelayLockFor holds the idle lock off for that many seconds, e.g. while
 * the Store's purchase window has the focus.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using TallaTec.Properties;

namespace TallaTec.Models
{
    public class LockModel
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct LASTINPUTINFO
        {
            public int cbSize;
            public int dwTime;
        }

        [DllImport("user32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);

        public static LockModel Instance { get; } = new LockModel();

        private readonly DispatcherTimer _timer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(10)};
        private DateTime _delayedUntil;

        /// <summary>Seconds from now during which the idle lock waits; 0 ends the delay.</summary>
        public int DelayLockFor
        {
            set => _delayedUntil = DateTime.Now.AddSeconds(value);
        }

        private LockModel()
        {
            _timer.Tick += OnTimerTick;
        }

        public void Start()
        {
            D.Func();
            _timer.Start();
            Application.Current.Deactivated += OnApplicationDeactivated;
            SystemEvents.SessionSwitch += OnSessionSwitch;
        }

        public void Stop()
        {
            D.Func();
            _timer.Stop();
            SystemEvents.SessionSwitch -= OnSessionSwitch;
        }

        private void OnTimerTick(object sender, EventArgs e)
        {
            var minutes = Settings.Default.AutoLock;
            if (minutes == 0 || !WindowModel.Instance.IsUnlocked || DateTime.Now < _delayedUntil)
            {
                return;
            }

            var info = new LASTINPUTINFO {cbSize = Marshal.SizeOf(typeof(LASTINPUTINFO))};
            if (GetLastInputInfo(ref info) && Environment.TickCount - info.dwTime > minutes * 60 * 1000)
            {
                WindowModel.Instance.Lock(true);
            }
        }

        private void OnApplicationDeactivated(object sender, EventArgs e)
        {
            if (Settings.Default.LockInBackground && WindowModel.Instance.IsUnlocked && DateTime.Now >= _delayedUntil)
            {
                WindowModel.Instance.Lock(true);
            }
        }

        private void OnSessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionLock && Settings.Default.LockIfComputerLocked && WindowModel.Instance.IsUnlocked)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() => WindowModel.Instance.Lock(true)));
            }
        }
    }
}
