/*
 * Stand-in for the parts of WPF's PresentationFramework that the program's core touches, so that
 * the core runs in the tests under Mono, where WPF is absent. It is copied into the test output
 * only, never beside the program. It behaves as WPF does with no running Application: Current is
 * null, and GetResourceStream reads the program's own resources (its .g.resources). No window,
 * control or other UI behaviour is here: Window is a bare type, named by the cloud drivers' sign-in
 * methods (Authenticate(Window)), which the tests never call, and by the autofill prompts (Show).
 */
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application : DispatcherObject
    {
        public static Application Current => null;

        public void Shutdown()
        {
            throw new InvalidOperationException("No application is running.");
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var name = uriResource.OriginalString.TrimStart('/').ToLowerInvariant();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                var resources = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(".g.resources"));
                if (resources == null)
                {
                    continue;
                }

                using (var reader = new ResourceReader(assembly.GetManifestResourceStream(resources)))
                {
                    var entry = reader.Cast<System.Collections.DictionaryEntry>().FirstOrDefault(e => (string) e.Key == name);
                    if (entry.Value is Stream stream)
                    {
                        var copy = new MemoryStream();
                        stream.CopyTo(copy);
                        copy.Position = 0;
                        return new StreamResourceInfo(copy, null);
                    }
                }
            }
            throw new IOException($"Cannot locate resource '{name}'.");
        }
    }

    public class Window
    {
        /// <summary>Named by the autofill prompts (form_submit's "ask" branch), which the tests don't take.</summary>
        public void Show()
        {
            throw new InvalidOperationException("No window opens here.");
        }
    }

    public enum GridUnitType
    {
        Auto,
        Pixel,
        Star
    }

    [TypeConverter(typeof(GridLengthConverter))]
    public struct GridLength
    {
        public GridLength(double value, GridUnitType type)
        {
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public override string ToString()
        {
            return GridUnitType == GridUnitType.Auto ? "Auto"
                : Value.ToString(CultureInfo.InvariantCulture) + (GridUnitType == GridUnitType.Star ? "*" : "");
        }
    }

    public class GridLengthConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = ((string) value).Trim();
            if (text.Equals("Auto", StringComparison.OrdinalIgnoreCase))
            {
                return new GridLength(1, GridUnitType.Auto);
            }
            if (text.EndsWith("*"))
            {
                var number = text.TrimEnd('*');
                return new GridLength(number.Length == 0 ? 1 : double.Parse(number, CultureInfo.InvariantCulture), GridUnitType.Star);
            }
            return new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
        }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; }
        public string ContentType { get; }
    }
}
