using System.Collections.Generic;
using System.Linq;

namespace TallaTec.Models
{
    public static class AppearanceModel
    {
        private const int TEXTURE_COUNT = 4;

        /// <summary>The lock screen's textures (Settings.LockScreenTexture is an index): images shipped in Resources/Textures.</summary>
        public static List<string> Textures { get; } = Enumerable.Range(1, TEXTURE_COUNT)
            .Select(i => $"pack://application:,,,/Resources/Textures/texture{i}.png").ToList();
    }
}
