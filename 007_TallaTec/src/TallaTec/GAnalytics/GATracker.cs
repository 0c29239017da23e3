/*
 * Queues analytics hits in memory and posts them one at a time to the collect endpoint on a
 * one-shot timer. Send enqueues a hit and arms the timer if it is idle; when the timer fires,
 * Dispatch drains the whole queue if the machine is online. OnExit writes the remaining hits to a
 * file in local app data, and the constructor reads them back and deletes the file, so unsent hits
 * carry over between runs.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Timers;
using System.Net.Sockets;
using TallaTec.Support;
using TallaTec.Properties;
using System.Net.NetworkInformation;
using System.Collections.Concurrent;

namespace TallaTec.GAnalytics
{
    public class GATracker
    {
        /// <summary>
        /// Seconds: StartDispatchTimer multiplies by 1000, so 120 gives an interval of 120000 ms.
        /// </summary>
        const int DISPATCH_INTERVAL = 120;
        const int MAX_CAHCED_HITS_COUNT = 1000;
        const string TRACKING_URL = "http://google-analytics.com/collect";
        const string HITS_FILE = "gahits.dat";
    
        ConcurrentQueue<string> _hits;
        Timer _dispatchTimer;
        /// <summary>
        /// Guards against overlapping dispatches; a tick that finds one running re-arms the timer
        /// instead of waiting.
        /// </summary>
        volatile bool _isDispatching;

        int _dispatchInterval;
        /// <summary>
        /// A change while the timer is armed restarts it, so the new interval counts from now. When
        /// the timer is stopped, as in the constructor, the value is only stored.
        /// </summary>
        public int DispatchInterval {
            get {
                return _dispatchInterval;
            }
            set {
                if (_dispatchInterval != value)
                {
                    _dispatchInterval = value;
                    if (_dispatchTimer.Enabled) 
                    {
                        _dispatchTimer.Stop();
                        StartDispatchTimer();
                    }
                }
            }
        }

        public string TrackingId { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }

        /// <summary>
        /// Generated on the first read while the setting is empty and kept in Settings.Default;
        /// later reads return the stored value.
        /// </summary>
        public string ClientId {
            get {
                if (string.IsNullOrEmpty(Settings.Default.GAClientId)) {
                    Settings.Default.GAClientId = Guid.NewGuid().ToString();
                }
                return Settings.Default.GAClientId;
            }
        }
             
        public string UserAgent
        {
            get { return Environment.OSVersion.VersionString;  }            
        }    

        private string HitsPath {
            get { 
                return Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "TallaTec",
                    HITS_FILE);
            }
        }

        public GATracker()
        {
            D.Func();
            _dispatchTimer = new Timer();
            // Fires once per Start; only Send and a busy tick arm it again.
            _dispatchTimer.AutoReset = false;
            _dispatchTimer.Elapsed += OnDispatchTimerTick;
            DispatchInterval = DISPATCH_INTERVAL;

            LoadHits();        
        }

        /// <summary>
        /// Starts from an empty queue so a missing or unreadable file still leaves the tracker
        /// usable. The file holds an Int32 count followed by that many length-prefixed UTF-8
        /// strings. The loaded queue replaces the empty one only after every entry is read, and the
        /// file is deleted only after a full read; all errors are ignored.
        /// </summary>
        void LoadHits()
        {
            D.Func();
            _hits = new ConcurrentQueue<string>();

            try
            {
                using (Stream stream = File.OpenRead(HitsPath))
                using (var reader = new BinaryReader(stream, Encoding.UTF8))
                {
                    var hits = new ConcurrentQueue<string>();
                    var count = reader.ReadInt32();
                    for (var i = 0; i < count; i++)
                        hits.Enqueue(reader.ReadString());
                    _hits = hits;
                }
                File.Delete(HitsPath);
            }
            catch (Exception)
            {
                
            }
        }

        void SaveHits()
        {
            D.Func();

            try
            {
                using (Stream stream = File.Create(HitsPath))
                using (var writer = new BinaryWriter(stream, Encoding.UTF8))
                {
                    // The snapshot keeps the written count equal to the number of strings written,
                    // even if hits arrive meanwhile; File.Create overwrites any earlier file.
                    var hits = _hits.ToArray();
                    writer.Write(hits.Length);
                    foreach (var hit in hits)
                        writer.Write(hit);
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }

        public void Send(string hit) 
        {
            D.Func(hit);

            // Once 1001 hits are queued, the next Send discards all of them and leaves only its
            // own hit queued.
            if (_hits.Count > MAX_CAHCED_HITS_COUNT) 
            {
                _hits = new ConcurrentQueue<string>();
            }

            _hits.Enqueue(hit);

            if (!_dispatchTimer.Enabled)
            {
                StartDispatchTimer();
            }
        }

        public void OnExit()
        {
            D.Func();
            SaveHits();        
        }

        byte[] GetPayload(string hit)
        {
            // Appends protocol version 1 and the tracking, client, app name and app version fields
            // to the hit, so t=event&ec=sync becomes
            // t=event&ec=sync&v=1&tid=...&cid=...&an=...&av=....
            var payload = String.Format("{0}&v=1&tid={1}&cid={2}&an={3}&av={4}", 
                hit, Uri.EscapeDataString(TrackingId), Uri.EscapeDataString(ClientId), Uri.EscapeDataString(AppName), Uri.EscapeDataString(AppVersion));

            return Encoding.UTF8.GetBytes(payload);
        }
        
        void Dispatch() 
        {
            D.Func();

            // When offline the queue is kept and the timer is not re-armed, so the hits wait for
            // the next Send or for OnExit to save them.
            if (!ConnectivityUtils.IsConnected()) 
            {
                D.Print("No connection");
                return;
            }

            string hit = null;
            // Drains until empty, including hits added during the loop; a hit whose post fails is
            // dropped, not queued again.
            while (_hits.TryDequeue(out hit)) 
            {
                DispatchHit(hit);
            }
        }

        void DispatchHit(string hit)
        {
            D.Func(hit);
            try 
            {
                using (var webClient = new WebClient())
                {
                    webClient.Headers.Add("User-Agent", UserAgent);
                    webClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
                    var payload = GetPayload(hit);
                    webClient.UploadData(TRACKING_URL, payload);
                }
            }
            catch (Exception)
            {
                D.Print("Failed to dispatch hit");
            }
        }

        /// <summary>
        /// After a finished pass the timer stays stopped until the next Send arms it.
        /// </summary>
        void OnDispatchTimerTick(object sender, EventArgs e)
        {
            D.Func();
            if (!_isDispatching)
            {
                _isDispatching = true;
                Dispatch();
                _isDispatching = false;
            }
            else
            {
                StartDispatchTimer();
            }
        }

        void StartDispatchTimer()
        {
            D.Func();
            // Set on every start so a changed DispatchInterval takes effect.
            _dispatchTimer.Interval = DispatchInterval * 1000;
            _dispatchTimer.Start();
        }
    }
}
