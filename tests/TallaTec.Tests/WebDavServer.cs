using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TallaTec.Tests
{
    // A real WebDAV server for the tests: Debian's lighttpd with mod_webdav (.ci/run installs lighttpd and
    // lighttpd-mod-webdav). It runs in the foreground from a config written here, on 127.0.0.1 and a free port,
    // and serves a fresh temp folder to one user with Basic auth.
    public sealed class WebDavServer : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "webdav-" + Guid.NewGuid().ToString("N"));
        private readonly Process _process;

        /// <summary>The server's address, ending with a slash: http://127.0.0.1:port/</summary>
        public string Url { get; }

        public string User { get; } = "tallatec";

        public string Password { get; } = Guid.NewGuid().ToString("N");

        public WebDavServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}/";

            Directory.CreateDirectory(Path.Combine(_folder, "root"));
            File.WriteAllText(Path.Combine(_folder, "users"), User + ":" + Password + "\n");
            File.WriteAllText(Path.Combine(_folder, "lighttpd.conf"), string.Join("\n",
                "server.modules = (\"mod_auth\", \"mod_authn_file\", \"mod_webdav\")",
                $"server.document-root = \"{_folder}/root\"",
                "server.bind = \"127.0.0.1\"",
                $"server.port = {port}",
                $"server.errorlog = \"{_folder}/error.log\"",
                "webdav.activate = \"enable\"",
                "auth.backend = \"plain\"",
                $"auth.backend.plain.userfile = \"{_folder}/users\"",
                "auth.require = (\"/\" => (\"method\" => \"basic\", \"realm\" => \"webdav\", \"require\" => \"valid-user\"))",
                ""));
            _process = Process.Start(new ProcessStartInfo("/usr/sbin/lighttpd", $"-D -f \"{_folder}/lighttpd.conf\"") { UseShellExecute = false });

            for (int i = 0; !Accepts(port); i++)
            {
                if (i == 100 || _process.HasExited)
                {
                    Dispose();
                    throw new InvalidOperationException("lighttpd did not start on " + Url);
                }
                Thread.Sleep(50);
            }
        }

        /// <summary>The bytes of the file at that path under the served folder, or null.</summary>
        public byte[] GetFile(string path)
        {
            var file = Path.Combine(_folder, "root", path);
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        private static bool Accepts(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
            _process.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
