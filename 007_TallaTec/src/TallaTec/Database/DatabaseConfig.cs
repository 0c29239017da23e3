/*
 * Keeps one database's settings as a JSON object in memory and persists it to a file encrypted
 * with Windows DPAPI for the current user. The constructor resolves the file name and loads the
 * file. SetValue, Remove and Reset then change the object under a lock and write the whole object
 * back through SaveConfig. The lock guards only the in-memory object; encryption and file writes
 * run outside it.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TallaTec.Support;

namespace TallaTec.Database
{
    public class DatabaseConfig
    {
        private string       _fileName;
        private JObject      _json;
        private readonly object _lock = new object();

        public DatabaseConfig(string databaseName)
        {
            D.Func(databaseName);

            // Starting with an empty object means a missing, undecryptable or malformed file
            // leaves the config empty rather than unset.
            this._fileName = DatabaseUtils.GetConfigFileName(databaseName);
            this._json     = new JObject();
            LoadConfig();
        }

        /// <summary>
        /// Derived from the current file name, so it follows RenameConfig.
        /// </summary>
        public string DatabaseName => DatabaseUtils.GetSuffix(this._fileName);

        public void RenameConfig(string newName)
        {
            D.Func(newName);

            var fileName = DatabaseUtils.GetConfigFileName(newName);
            // The file moves first, and the stored name changes only after Rename returns.
            DatabaseUtils.Rename(this._fileName, fileName);
            this._fileName = fileName;
        }

        public void DeleteConfig()
        {
            D.Func();

            DatabaseUtils.Delete(this._fileName);
            lock (this._lock)
            {
                // Memory is cleared but not saved, so no new file is written until the next
                // change.
                this._json = new JObject();
            }
        }


        private void LoadConfig()
        {
            D.Func();

            var encryptedData = FileUtils.LoadFile(DatabaseUtils.GetPath(this._fileName));
            // A null load, such as for a missing file, keeps the empty object set by the
            // constructor.
            if (encryptedData != null)
            {
                try
                {
                    // CurrentUser scope means only the same Windows account can decrypt the file.
                    var data = ProtectedData.Unprotect(encryptedData, null, DataProtectionScope.CurrentUser);
                    var json = Encoding.UTF8.GetString(data);
                    this._json = JObject.Parse(json);
                }
                catch (Exception ex)
                {
                    D.Error(ex);
                }
            }
        }

        public void SaveConfig()
        {
            D.Func();
            
            var fileName = DatabaseUtils.GetPath(this._fileName);

            string json;

            lock (this._lock)
            {
                // Serialization is the only step under the lock, so the text written is a
                // consistent snapshot of the object.
                json = this._json.ToString(Formatting.Indented);
            }

            var encryptedData = ProtectedData.Protect(Encoding.UTF8.GetBytes(json), null, DataProtectionScope.CurrentUser);
            FileUtils.SaveFile(fileName, encryptedData);
        }

        public void SetValue<T>(string key, T value)
        {
            lock (this._lock)
            {
                // Removing first lets Add succeed for an existing key, since JObject.Add throws on
                // a duplicate property name; a null value therefore just deletes the key.
                this._json.Remove(key);
                if (value != null)
                {
                    this._json.Add(new JProperty(key, JToken.FromObject(value)));
                }
            }

            SaveConfig();
        }

        public T GetValue<T>(string key)
        {
            return GetValue(key, default(T));
        }

        /// <summary>
        /// Missing keys and values that fail ToObject&lt;T&gt; both yield defaultValue. For
        /// example, after SetValue("int", 123), GetValue&lt;int&gt;("int") gives 123, while
        /// GetValue&lt;int&gt;("other") gives 0.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue)
        {
            try
            {
                lock (this._lock)
                {
                    if (this._json.TryGetValue(key, out var val))
                    {
                        return val.ToObject<T>();
                    }
                }
            }
            catch (Exception)
            {
            }
            return defaultValue;
        }

        public void Remove(string key)
        {
            lock (this._lock)
            {
                this._json.Remove(key);
            }

            SaveConfig();
        }

        public void Reset()
        {
            D.Func();

            lock (this._lock)
            {
                this._json = new JObject();
            }
            SaveConfig();
        }

        public List<string> GetKeys()
        {
            // Builds a new list in the object's property order, so callers can change it without
            // touching the config.
            var keys = new List<string>();

            lock (this._lock)
            {
                foreach (var pair in this._json.Properties())
                {
                    keys.Add(pair.Name);
                }
            }

            return keys;
        }

        public static void Test()
        {
            var config = new DatabaseConfig("test");
            config.SetValue("int", 123);
            var v = config.GetValue<int>("int");
        }
    }
}
