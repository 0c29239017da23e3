using System;
using System.IO;
using System.Text;
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;

namespace TallaTec.Imports
{
    // WinAuth's text export: one authenticator a line, as a key URI:
    // otpauth://totp/Issuer:account?secret=...&issuer=Issuer
    public class WinAuthFormat : ImportFormat
    {
        private const string NAME = "WinAuth";
        private const string DEFAULT_EXT = ".txt";
        private const string EXPORT_INSTRUCTION =
            "- Start WinAuth on your computer\r\n" +
            "- Open the menu (the cog icon) and select 'Export'\r\n" +
            "- Leave the password and PGP protection off and save the file as a .txt file";

        private const string SCHEME = "otpauth://";

        public override string Name => NAME;
        public override string DefaultExt => DEFAULT_EXT;
        public override string ExportInstruction => EXPORT_INSTRUCTION;

        public override void Convert(XDatabase database, Stream stream)
        {
            D.Func();

            string text;
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                text = reader.ReadToEnd();
            }

            foreach (var line in SplitLines(text, StringSplitOptions.RemoveEmptyEntries))
            {
                var uri = line.Trim();
                if (uri.StartsWith(SCHEME, StringComparison.OrdinalIgnoreCase))
                {
                    AddLine(database, uri);
                }
            }
        }

        private void AddLine(XDatabase database, string uri)
        {
            D.Func();

            var query = uri.IndexOf('?');
            var path = query < 0 ? uri : uri.Substring(0, query);
            var label = Uri.UnescapeDataString(path.Substring(path.IndexOf('/', SCHEME.Length) + 1));

            string issuer = null;
            if (query >= 0)
            {
                foreach (var pair in uri.Substring(query + 1).Split('&'))
                {
                    if (pair.StartsWith("issuer=", StringComparison.OrdinalIgnoreCase))
                    {
                        issuer = Uri.UnescapeDataString(pair.Substring(7).Replace('+', ' '));
                    }
                }
            }

            var colon = label.IndexOf(':');
            var account = (colon < 0 ? label : label.Substring(colon + 1)).Trim();
            var title = !string.IsNullOrEmpty(issuer) ? issuer : colon < 0 ? label : label.Substring(0, colon);

            var builder = new XCard.Builder().SetTitle(title);
            if (account.Length > 0 && account != title)
            {
                builder.AddField(StringModel.GetString("login_field"), account, XTypeUtils.LOGIN_TYPE);
            }
            builder.AddField(StringModel.GetString("one_time_password_field"), uri, XTypeUtils.ONE_TIME_PASSWORD_TYPE);

            AddToDatabase(database, builder.Build());
        }
    }
}
