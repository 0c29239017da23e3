/*
 * Locks master-password entry after too many failures. OnAttempt keeps a failure counter and
 * timestamp in saved settings, and HasAccess is worked out from them on every read. A dispatcher
 * timer fires when the remaining block time runs out and raises a HasAccess change notification so
 * the entry can reopen. Because the state lives in settings, the constructor picks up a block that
 * is still in force after a restart.
 */
using System.ComponentModel;
using System.Windows.Threading;
using System;
using TallaTec.Properties;

namespace TallaTec.Models
{
    public class AccessModel : INotifyPropertyChanged
    {
        public const string HAS_ACCESS_PROPERTY = "HasAccess";

        private static AccessModel _instance;
        private DispatcherTimer _releaseTimer;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool HasAccess
        {
            get
            {
                // A BlockAccessFor of -1 turns blocking off; any other value is a number of
                // minutes, as BlockFor shows.
                if (Settings.Default.BlockAccessFor == -1)
                    return true;

                if (Settings.Default.WrongAttempts < Settings.Default.MaxWrongAttempts)
                    return true;

                // Example: with a 5-minute block and the last failure 2 minutes ago, Elapsed is 2
                // minutes, so access stays closed.
                return Elapsed >= BlockFor;
            }
        }

        private TimeSpan Elapsed
        {
            get { return DateTime.Now - Settings.Default.LastWrongAttemptTime; }
        }
        
        private TimeSpan BlockFor
        {
            get
            {
                return Settings.Default.BlockAccessFor == -1
                    ? TimeSpan.Zero
                    : new TimeSpan(0, Settings.Default.BlockAccessFor, 0); 
            }
        }

        public static AccessModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new AccessModel();
                return _instance;
            }
        }

        private AccessModel()
        {
            D.Func();

            if (!HasAccess)
                StartReleaseTimer();
        }

        private void OnReleaseTimerTick(object sender, EventArgs e)
        {
            D.Func();

            if (_releaseTimer.IsEnabled)
                _releaseTimer.Stop();

            NotifyPropertyChanged(HAS_ACCESS_PROPERTY);

            // If access is still closed when the timer ticks, the timer is armed again for the
            // time that remains.
            if (!HasAccess)
                StartReleaseTimer();
        }

        public void StartReleaseTimer()
        {
            if (_releaseTimer == null)
            {
                _releaseTimer = new DispatcherTimer();
                _releaseTimer.Tick += OnReleaseTimerTick;
            }

            if (_releaseTimer.IsEnabled)
                _releaseTimer.Stop();

            var e = Elapsed;
            if (e < BlockFor)
            {
                // The interval is what remains of the block: 5 minutes minus 2 elapsed gives 3.
                // When nothing remains, the timer stays stopped.
                _releaseTimer.Interval = BlockFor - e;
                _releaseTimer.Start();
            }
        }

        public void OnAttempt(bool res)
        {
            D.Func(res);
            if (res)
            {
                Settings.Default.WrongAttempts = 0;
            }
            else
            {
                // The counter wraps: with a maximum of 3 it runs 1, 2, 3, and one more failure
                // gives 4 % 4 = 0.
                Settings.Default.WrongAttempts = (Settings.Default.WrongAttempts + 1) %
                                                 (Settings.Default.MaxWrongAttempts + 1);

                Settings.Default.LastWrongAttemptTime = DateTime.Now;

                //Notify subscribers that access property has changed
                NotifyPropertyChanged(HAS_ACCESS_PROPERTY);

                //start delay timer
                if (!HasAccess)
                {
                    StartReleaseTimer();
                }
            }

            // Both branches change settings, so the settings are saved here and carry over to the
            // next run.
            Settings.Default.Save();
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
