using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Newtonsoft.Json;
using TallaTec.Database;
using TallaTec.Support;

namespace TallaTec.Models
{
    /// <summary>
    /// The icons of the cards' websites, fetched from each site itself: the largest icon its home
    /// page links (rel icon, shortcut icon, apple-touch-icon), else /favicon.ico, with the page's
    /// theme colour. Each host's icon is kept in WebsiteIcons/&lt;host&gt;.json beside the
    /// databases, also when the site has none, so it is fetched once.
    /// </summary>
    public class WebsiteIconModel
    {
        public class IconFile
        {
            /// <summary>Null when the site has no icon.</summary>
            public byte[] Data { get; set; }
            public string Ext { get; set; }
            public string Color { get; set; }
        }

        private const string DIR_NAME = "WebsiteIcons";
        private const int TIMEOUT = 15000; // ms

        public static WebsiteIconModel Instance { get; } = new WebsiteIconModel();

        /// <summary>Raised on the UI thread with the website whose icon has been fetched (or found missing).</summary>
        public event Action<string> IconDownloaded;

        private readonly Dictionary<string, WebsiteIcon> _icons = new Dictionary<string, WebsiteIcon>();
        private readonly Dictionary<string, List<string>> _downloading = new Dictionary<string, List<string>>();

        private WebsiteIconModel() { }

        /// <summary>
        /// The website's icon, or null. When it is not at hand yet it is fetched in the background:
        /// alreadyDownloading tells the caller to wait for IconDownloaded.
        /// </summary>
        public WebsiteIcon GetIcon(string website, out bool alreadyDownloading)
        {
            alreadyDownloading = false;
            var host = MiscUtils.GetHost(website);
            if (host == null)
            {
                return null;
            }

            lock (this)
            {
                if (_icons.TryGetValue(host, out var icon))
                {
                    return icon;
                }
                if (_downloading.TryGetValue(host, out var waiting))
                {
                    if (!waiting.Contains(website)) waiting.Add(website);
                    alreadyDownloading = true;
                    return null;
                }

                var file = ReadFile(host);
                if (file != null)
                {
                    icon = file.Data == null ? null : new WebsiteIcon {Image = WebsiteIconUtils.DecodeIcon(file.Data, file.Ext), Color = file.Color};
                    _icons[host] = icon?.Image == null ? null : icon;
                    return _icons[host];
                }
                _downloading[host] = new List<string> {website};
            }

            alreadyDownloading = true;
            Task.Run(() =>
            {
                LoadIcon(website);
                List<string> waiting;
                lock (this)
                {
                    waiting = _downloading[host];
                    _downloading.Remove(host);
                }
                foreach (var site in waiting)
                {
                    NotifyUtils.Async(IconDownloaded, site);
                }
            });
            return null;
        }

        /// <summary>The website's icon from the cache, else fetched from the site and cached; null when the site can't be reached.</summary>
        public IconFile LoadIcon(string website)
        {
            D.Func(website);

            var host = MiscUtils.GetHost(website);
            if (host == null)
            {
                return null;
            }

            var file = ReadFile(host);
            if (file == null)
            {
                file = Download(website);
                if (file != null)
                {
                    FileUtils.CreateDirectory(DatabaseUtils.GetPath(DIR_NAME));
                    FileUtils.SaveFile(GetFilePath(host), Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(file)));
                }
            }
            return file;
        }

        /// <summary>Forgets the website's icon, so it is fetched again when next shown.</summary>
        public void DeleteIcon(string website)
        {
            D.Func(website);

            var host = MiscUtils.GetHost(website);
            if (host != null)
            {
                lock (this)
                {
                    _icons.Remove(host);
                    FileUtils.DeleteFile(GetFilePath(host));
                }
            }
        }

        public void EraseData()
        {
            D.Func();

            lock (this)
            {
                _icons.Clear();
                var dir = DatabaseUtils.GetPath(DIR_NAME);
                if (Directory.Exists(dir))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        private static string GetFilePath(string host) => Path.Combine(DatabaseUtils.GetPath(DIR_NAME), host + ".json");

        private static IconFile ReadFile(string host)
        {
            var data = FileUtils.LoadFile(GetFilePath(host));
            return data == null ? null : JsonConvert.DeserializeObject<IconFile>(Encoding.UTF8.GetString(data));
        }

        private static IconFile Download(string website)
        {
            var home = new Uri(new Uri(MiscUtils.NormalizeUrl(website)).GetLeftPart(UriPartial.Authority) + "/");
            var file = new IconFile();
            var candidates = new List<Uri>();
            using (var client = new TimeoutWebClient {Timeout = TIMEOUT})
            {
                try
                {
                    var page = new HtmlDocument();
                    page.LoadHtml(client.DownloadString(home));
                    var links = page.DocumentNode.SelectNodes("//link[@rel and @href]")?.Where(link => link.GetAttributeValue("rel", "").ToLowerInvariant().Contains("icon"));
                    candidates.AddRange((links ?? Enumerable.Empty<HtmlNode>())
                        .OrderByDescending(GetSize)
                        .Select(link => new Uri(home, HtmlEntity.DeEntitize(link.GetAttributeValue("href", "")))));
                    file.Color = page.DocumentNode.SelectSingleNode("//meta[@name='theme-color']")?.GetAttributeValue("content", null);
                }
                catch (WebException e) when (e.Response != null)
                {
                    // The site answers, without a home page to read: its favicon.ico may still be there.
                    D.Error(e.Message);
                }
                catch (Exception e)
                {
                    D.Error(e.Message);
                    return null;
                }

                candidates.Add(new Uri(home, "/favicon.ico"));
                foreach (var uri in candidates)
                {
                    try
                    {
                        var data = client.DownloadData(uri);
                        if (data.Length > 0)
                        {
                            file.Data = data;
                            file.Ext = Path.GetExtension(uri.AbsolutePath).ToLowerInvariant();
                            return file;
                        }
                    }
                    catch (Exception e)
                    {
                        D.Error($"{uri}: {e.Message}");
                    }
                }
            }
            return file;
        }

        /// <summary>The width a link declares (sizes="180x180"); apple-touch-icons without one are 180 px.</summary>
        private static int GetSize(HtmlNode link)
        {
            var sizes = link.GetAttributeValue("sizes", "").Split(' ', 'x', 'X');
            if (int.TryParse(sizes[0], out var size))
            {
                return size;
            }
            return link.GetAttributeValue("rel", "").Contains("apple-touch-icon") ? 180 : 16;
        }
    }
}
