using TallaTec.Support;

namespace TallaTec.Models
{
    /// <summary>Opens the online help, at the section named by an anchor (e.g. "windows_export").</summary>
    public class HelpModel
    {
        private const string HELP_URL = "https://vault-app.example/help";

        public static HelpModel Instance { get; } = new HelpModel();

        private HelpModel() { }

        public void ShowHelp(string anchor)
        {
            D.Func(anchor);
            MiscUtils.OpenUrl(string.IsNullOrEmpty(anchor) ? HELP_URL : $"{HELP_URL}#{anchor}");
        }
    }
}
