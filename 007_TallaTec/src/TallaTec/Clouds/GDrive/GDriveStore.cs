/*
 * Implements the Google auth library's data store on top of the database config, so OAuth tokens
 * are kept alongside the other settings. Each value is stored as a JSON string under its key with
 * the prefix gdrive_store- added, and ClearSync removes every config key that carries that prefix.
 * Each async method runs its synchronous twin on a new task that it starts at once.
 */
using Newtonsoft.Json;
using TallaTec.Database;
using TallaTec.Support;
using System.Threading.Tasks;
using IO = System.IO;
using Google.Apis.Util.Store;

namespace TallaTec.Clouds.GDrive
{
    class GDriveStore : IDataStore
    {
        private DatabaseConfig _config;

        public GDriveStore(DatabaseConfig config) {
            D.Func();
            _config = config;
        }

        public Task ClearAsync()
        {
            D.Func();
            var task = new Task(()=> {
                ClearSync();
            });
            task.Start();
            return task;
        }

        private void ClearSync()
        {
            D.Func();
            foreach ( var key in _config.GetKeys())
            {
                // Only keys with the prefix are removed; all other config entries stay untouched.
                if( key.StartsWith( SETTING_PREFIX))
                {
                    _config.Remove(key);
                }
            }
        }

        public Task DeleteAsync<T>(string key)
        {
            D.Func();
            var task = new Task(() => {
                DeleteSync<T>(key);
            });
            task.Start();
            return task;
        }

        private void DeleteSync<T>(string key)
        {
            D.Func();
            _config.Remove(GetTrueKey<T>( key));
        }

        private string GetTrueKey<T>(string key)
        {
            // The type parameter is not part of the key, so values of different types stored under
            // the same key share one entry.
            return SETTING_PREFIX + key;
        }

        public Task<T> GetAsync<T>(string key)
        {
            D.Func();
            var task = new Task<T>(() =>
            {
                return GetSync<T>(key);
            });
            task.Start();
            return task;
        }

        private T GetSync<T>(string key)
        {
            D.Func();
            var data = _config.GetValue<string>(GetTrueKey<T>(key));
            // A missing or empty entry returns default(T) without deserializing anything.
            if( !string.IsNullOrEmpty(data))
            {
                return JsonConvert.DeserializeObject<T>(data);
            }
            return default(T);
        }

        public Task StoreAsync<T>(string key, T value)
        {
            D.Func();
            var task = new Task(() =>
            {
                StoreSync(key, value);
            });
            task.Start();
            return task;
        }

        private void StoreSync<T>(string key, T value)
        {
            D.Func();
            _config.SetValue( GetTrueKey<T>( key), JsonConvert.SerializeObject(value));
        }


        private const string SETTING_PREFIX = "gdrive_store-";

    }
}
