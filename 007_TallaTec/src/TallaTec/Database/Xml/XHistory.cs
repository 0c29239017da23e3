/*
 * Keeps string values in a JSON object keyed by modification time written as decimal text. Put
 * adds a value only for an unused time. Values returns the stored strings newest first, using this
 * class as the key comparer. ToJson serializes the object back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TallaTec.Support;

namespace TallaTec.Database.Xml
{
    public class XHistory : IComparer<string>
    {
        private JObject _object;

        public XHistory(string json)
        {
            try
            {
                if (!string.IsNullOrEmpty(json))
                {
                    _object = JObject.Parse(json);
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }
            finally
            {
                // Empty or unparseable input leaves an empty object, so no other member needs a
                // null check.
                if (_object == null)
                {
                    _object = new JObject();
                }
            }
        }

        public List<string> Values()
        {
            var keys = new List<string>();
            foreach (var item in _object)
            {
                keys.Add(item.Key);
            }

            // Numeric order matters here: compared as text, "99" would come before "100" in
            // descending order, but here "100" comes first.
            keys.Sort(this);

            var res = new List<string>();
            foreach (var key in keys)
            {
                var entry = _object[key].ToObject<string>();
                // Null or empty entries are skipped, so the result may be shorter than the key
                // count.
                if (!string.IsNullOrEmpty(entry))
                {
                    res.Add(entry);
                }
            }

            return res;
        }

        public bool Put(string value, long modificationTime)
        {
            var key = modificationTime.ToString();
            // The first value stored for a time is kept; a repeat returns false and changes
            // nothing.
            if (_object[key] == null)
            {
                _object[key] = value;
                return true;
            }

            return false;
        }

        public string ToJson()
        {
            return _object.ToString();
        }

        public int Compare(string key1, string key2)
        {
            // Keys that fail to parse count as 0 and so sort last.
            long.TryParse(key1, out var time1);
            long.TryParse(key2, out var time2);
            return time2.CompareTo(time1);
        }
    }
}
