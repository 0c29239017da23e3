/*
 * Adds an insert-or-overwrite extension for Dictionary, so callers need not check whether the key
 * already exists.
 */
namespace TallaTec.Models
{
	public static class DictionaryExtensions
	{
		public static void Put<TKey, TValue>(
			this System.Collections.Generic.Dictionary<TKey, TValue> dictionary, TKey key, TValue value)
		{
        	if (dictionary.ContainsKey(key))
			{
        		dictionary[key] = value;
			}
        	else
			{
        		dictionary.Add(key, value);
			}
        }		
	}
}   
