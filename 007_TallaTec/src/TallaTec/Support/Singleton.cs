using System;

namespace TallaTec.Support
{
    /// <summary>
    /// One lazily created instance of T, made through its parameterless constructor, which may be
    /// private.
    /// </summary>
    public class Singleton<T> where T : class
    {
        private static readonly Lazy<T> LAZY = new Lazy<T>(() => (T) Activator.CreateInstance(typeof(T), true));

        public static T Instance => LAZY.Value;
    }
}
