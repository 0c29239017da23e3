/*
 * Checks an online feed (Settings.UpdatesUrl) for newer releases. CheckForUpdates hands the download to a thread-pool
 * thread, and the bytes are accepted only if their XML signature verifies against a public key
 * embedded as an application resource. The same bytes are then deserialized into a download link
 * and a list of versions newer than the running assembly. Whatever the outcome,
 * CheckForUpdatesCompleted is raised back on the application's dispatcher thread.
 */
using System.Xml.Serialization;
using System.Collections.Generic;
using System;
using System.Net;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Windows.Resources;
using TallaTec.Properties;

namespace TallaTec.Models
{
    public class UpdateModel
    {
        private const string SIGNATURE_TAG = "Signature";
        private const string DOWNLOAD_LINK = "http://www.vaultapp.example/en/download.html";

        private static UpdateModel _instance;

        /// <summary>
        /// Raised on the UI dispatcher after every check, whether the check succeeded, failed the
        /// signature or threw.
        /// </summary>
        public event Action CheckForUpdatesCompleted;

        public string DownloadLink { get; private set; }

        public bool IsChecking { get; private set; }

        public bool IsUpdateAvailable
        {
            get { return Versions != null && Versions.Count > 0; }
        }

        public List<XVersion> Versions { get; private set; }

        public static UpdateModel Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new UpdateModel();
                return _instance;
            }
        }

        private UpdateModel()
        {
            D.Func();

            DownloadLink = DOWNLOAD_LINK;
        }

        public void CheckForUpdates(bool userInitiated)
        {
            D.Func(userInitiated);

            // IsChecking is set before the work is queued and cleared only when completion is
            // signalled, so a second call during a check does nothing.
            if (!IsChecking)
            {
                IsChecking = true;
                ThreadPool.QueueUserWorkItem(obj =>
                {
                    DownloadUpdates();
                });
            }
        }

        private void DownloadUpdates()
        {
            D.Func();

            try
            {
                var client = new WebClient();
                var data = client.DownloadData(Settings.Default.UpdatesUrl);
                // A bad signature skips parsing, so Versions and DownloadLink keep their earlier
                // values.
                if (VerifyUpdates(data))
                    ParseUpdates(data);
                else
                    D.Print("Wrong signature");

                NotifyCheckForUpdatesCompleted();
            }
            catch (Exception ex)
            {
                // Network, XML and signature errors all land here and still signal completion, so
                // IsChecking is cleared.
                D.Error(ex);

                NotifyCheckForUpdatesCompleted();
            }
        }

        private bool VerifyUpdates(byte[] data)
        {
            D.Func();

            var csp = new RSACryptoServiceProvider();
            csp.FromXmlString(GetPubKey());

            var doc = new XmlDocument();
            // A null resolver stops the loader from fetching external resources that the feed
            // refers to, such as DTDs.
            doc.XmlResolver = null;
            doc.Load(new MemoryStream(data));
            var xmlDigitalSignature = new SignedXml(doc);
            // Takes the first Signature element in the XML-DSig namespace. If there is none, the
            // indexer yields null, LoadXml throws, and DownloadUpdates catches the exception.
            var node = doc.GetElementsByTagName(SIGNATURE_TAG, SignedXml.XmlDsigNamespaceUrl)[0];
            xmlDigitalSignature.LoadXml((XmlElement)node);
            return xmlDigitalSignature.CheckSignature(csp);
        }

        private static string GetPubKey()
        {
            D.Func();

            var uri = new Uri("Resources/PubKey.xml", UriKind.Relative);
            var info = Application.GetResourceStream(uri);
            using (var reader = new StreamReader(info.Stream))
            {
                return reader.ReadToEnd();
            }
        }

        private void ParseUpdates(byte[] data)
        {
            D.Func();

            var xmlSerializer = new XmlSerializer(typeof (XUpdates));
            var updates = (XUpdates) xmlSerializer.Deserialize(new MemoryStream(data));

            //Update download link
            if (!string.IsNullOrEmpty(updates.DownloadLink))
                DownloadLink = updates.DownloadLink;

            //Collect new versions
            var versions = new List<XVersion>();
            var curVer = Assembly.GetExecutingAssembly().GetName().Version;
            if (updates.Versions != null)
                foreach (var ver in updates.Versions)
                {
                    // Only major and minor are compared. If the running version is 1.4, feed
                    // entries 1.5 and 2.0 count as new, while 1.4.3 and 1.3 do not.
                    if (ver.Major > curVer.Major
                        || (ver.Major == curVer.Major && ver.Minor > curVer.Minor))
                    {
                        versions.Add(ver);
                    }
                }

            //Save last check time
            Settings.Default.LastCheckForUpdate = DateTime.Now;
            // The check time is saved only after a verified feed has been parsed.
            Settings.Default.Save();
            
            Versions = versions;
        }

        private void NotifyCheckForUpdatesCompleted()
        {
            D.Func();

            IsChecking = false;
            // With no running Application or no subscriber, nothing is dispatched. BeginInvoke
            // queues the handlers without waiting for them.
            if (Application.Current != null && CheckForUpdatesCompleted != null)
                Application.Current.Dispatcher.BeginInvoke(
                    DispatcherPriority.Normal, CheckForUpdatesCompleted);
        }
    }

    /// <summary>The update feed: where to download, and the versions released with their new features.</summary>
    [XmlRoot("updates")]
    public class XUpdates
    {
        [XmlElement("downloadLink")]
        public string DownloadLink { get; set; }

        [XmlArray("versions"), XmlArrayItem("version")]
        public List<XVersion> Versions { get; set; }
    }

    public class XVersion
    {
        [XmlAttribute("major")]
        public int Major { get; set; }

        [XmlAttribute("minor")]
        public int Minor { get; set; }

        [XmlAttribute("build")]
        public int Build { get; set; }

        [XmlElement("feature")]
        public List<string> Features { get; set; } = new List<string>();
    }
}
