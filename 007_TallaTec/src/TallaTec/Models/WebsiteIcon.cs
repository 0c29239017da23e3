using System.Windows.Media.Imaging;

namespace TallaTec.Models
{
    /// <summary>A site's icon as shown on its cards; Color is the site's theme colour (#RRGGBB) when it names one.</summary>
    public class WebsiteIcon
    {
        public BitmapSource Image { get; set; }
        public string Color { get; set; }
    }
}
