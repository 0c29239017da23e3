/*
 * Adds or overwrites a dictionary entry, setting a value by key without the exception Add throws
 * on a duplicate.
 */
using System.Collections.Generic;

namespace TallaTec.Database
{
    public static class DictionaryExtensions
    {
        public static void Put<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
        {
            if (dictionary.ContainsKey(key))
                dictionary[key] = value;
            else
                dictionary.Add(key, value);
        }
    }
}
