/*
 * Stand-in for the program's update feed (Settings.UpdatesUrl, https://updates.example/TallaTec_Updates.xml): it
 * serves at Url the feed last given to Publish, the list of released versions signed (enveloped XML-DSig) with the
 * private key kept beside it in UpdateFeedKey.xml, whose public half the program ships as Resources/PubKey.xml.
 * A server made with another key signs with that one, as a forged feed would be.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Stubs
{
    public class UpdateFeedServer : LocalServer
    {
        private readonly RSA _key;
        private byte[] _feed;

        public UpdateFeedServer(RSA key = null)
        {
            _key = key ?? LoadKey();
        }

        private static RSA LoadKey()
        {
            using (var reader = new StreamReader(typeof(UpdateFeedServer).Assembly.GetManifestResourceStream("UpdateFeedKey.xml")))
            {
                var key = new RSACryptoServiceProvider();
                key.FromXmlString(reader.ReadToEnd());
                return key;
            }
        }

        public void Publish(string downloadLink, params Version[] versions)
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("updates"));
            root.AppendChild(doc.CreateElement("downloadLink")).InnerText = downloadLink;
            var list = root.AppendChild(doc.CreateElement("versions"));
            foreach (var version in versions)
            {
                var element = (XmlElement) list.AppendChild(doc.CreateElement("version"));
                element.SetAttribute("major", version.Major.ToString());
                element.SetAttribute("minor", version.Minor.ToString());
                element.SetAttribute("build", Math.Max(version.Build, 0).ToString());
            }

            var signed = new SignedXml(doc) {SigningKey = _key};
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.ComputeSignature();
            root.AppendChild(doc.ImportNode(signed.GetXml(), true));

            lock (this)
            {
                _feed = Encoding.UTF8.GetBytes(doc.OuterXml);
            }
        }

        protected override void Handle(HttpListenerContext context)
        {
            if (_feed == null)
            {
                Reply(context, 404, "No feed published");
                return;
            }

            Reply(context, 200, _feed, "application/xml");
        }
    }
}
