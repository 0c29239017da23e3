/*
 * Stores application settings as an indented JSON list of key, value and type-name entries in
 * TallaTec.config under the database directory. SaveSettings records the runtime type name of each
 * value, so that LoadSettings can convert the deserialized value back to that type; entries that
 * fail to convert are dropped. Migrate runs only when that file is missing. It finds the most
 * recently written user.config, parses its XML with the nested Configuration classes and converts
 * each value using the type of the matching Settings.Default property. LoadSettings, SaveSettings
 * and Migrate log failures through D.Error instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using TallaTec.Database;
using TallaTec.Properties;
using Formatting = Newtonsoft.Json.Formatting;

namespace TallaTec.Support
{
    public static class SettingsUtils
    {
        /// <summary>
        /// Held only around the file write in SaveSettings, so saves within this process don't
        /// interleave; serialization happens before the lock is taken, and LoadSettings reads
        /// without it.
        /// </summary>
        private static object sLock = new object();

        /// <summary>
        /// Building the path also creates the settings directory if it does not exist yet.
        /// </summary>
        public static bool HasSettings()
        {
            return File.Exists(GetPath());
        }

        /// <summary>
        /// One JSON entry; Type is the full type name the value had when it was saved.
        /// </summary>
        private class Item
        {
            public string Key;
            public object Value;
            public string Type;

            public object GetValue()
            {
                try
                {
                    // Json.NET reads an object field back as its own JSON type: a saved Int32 of
                    // 42, for example, returns as an Int64 of 42, so a mismatch falls through to
                    // conversion.
                    if (Value.GetType().FullName.Equals(Type))
                    {
                        return Value;
                    }

                    // Type.GetType given a bare full name searches only mscorlib and the calling
                    // assembly, so a GridLength is parsed here from its text form.
                    if (Type == "System.Windows.GridLength")
                    {
                        return new System.Windows.GridLengthConverter().ConvertFromInvariantString(Value.ToString());
                    }

                    var type = System.Type.GetType(Type);
                    if (type != null)
                    {
                        return Convert.ChangeType(Value, type);
                    }
                }
                catch (Exception ex)
                {
                    D.Error(ex);
                }

                return null;
            }
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read or parsed. Otherwise it returns
        /// a dictionary of the entries that converted; a repeated key keeps its last value.
        /// </summary>
        public static Dictionary<string, object> LoadSettings()
        {
            D.Func();

            try
            {
                var path = GetPath();
                var data = File.Exists(path) ? File.ReadAllBytes(path) : null;
                if (data != null)
                {
                    List<Item> items = JsonConvert.DeserializeObject<List<Item>>(Encoding.UTF8.GetString(data));
                    var result = new Dictionary<string, object>();
                    foreach (var item in items)
                    {
                        var value = item.GetValue();
                        if (value != null)
                        {
                            result[item.Key] = value;
                        }
                    }

                    return result;
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Rewrites the whole file. Null values are skipped, so a key set to null is absent after
        /// the next load. Errors, including a null dictionary, are logged and not passed to the
        /// caller.
        /// </summary>
        public static void SaveSettings(Dictionary<string, object> settings)
        {
            D.Func();

            try
            {
                var path = GetPath();
                var items = new List<Item>();
                foreach (var key in settings.Keys)
                {
                    var value = settings[key];
                    if (value != null)
                    {
                        var item = new Item()
                        {
                            Key = key,
                            Value = value,
                            Type = value.GetType().FullName
                        };
                        items.Add(item);
                    }
                }

                var json = JsonConvert.SerializeObject(items, Formatting.Indented);
                var data = Encoding.UTF8.GetBytes(json);
                lock (sLock)
                {
                    System.IO.File.WriteAllBytes(path, data);
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }
        
        private static string GetDir()
        {
            var dir = DatabaseUtils.Dir;
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            return dir;
        }

        private static string GetPath()
        {
            return Path.Combine(GetDir(), "TallaTec.config");
        }

        /// <summary>
        /// Returns null when a settings file already exists, when no old user.config is found, or
        /// when anything fails; otherwise it returns the migrated values without writing them to
        /// disk.
        /// </summary>
        public static Dictionary<string, object> Migrate()
        {
            D.Func();

            try
            {
                if (!HasSettings())
                {
                    var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                    // The per-user config path ends in a hash-named folder, a version folder and
                    // the file, so three GetDirectoryName calls climb to the folder that holds the
                    // sibling TallaTec.exe* folders.
                    var root = Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(config.FilePath)));

                    var latest = DateTime.MinValue;
                    string res = null;

                    foreach (var dir in Directory.GetDirectories(root))
                    {
                        var name = Path.GetFileName(dir);
                        if (name.StartsWith("TallaTec.exe"))
                        {
                            foreach (var innerDir in Directory.GetDirectories(dir))
                            {
                                foreach (var file in Directory.GetFiles(innerDir))
                                {
                                    var fileName = Path.GetFileName(file);
                                    if (fileName == "user.config")
                                    {
                                        // Across all version folders of all matching folders, the
                                        // user.config written most recently wins.
                                        var time = File.GetLastWriteTime(file);
                                        if (time > latest)
                                        {
                                            res = file;
                                            latest = time;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (res != null)
                    {
                        return Migrate(res);
                    }
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Exceptions here propagate to Migrate(), which then returns null for the whole migration;
        /// they include a duplicate setting name rejected by Add and a missing userSettings
        /// element.
        /// </summary>
        private static Dictionary<string, object> Migrate(string fileName)
        {
            D.Func(fileName);

            var result = new Dictionary<string, object>();

            using (var stream = File.OpenRead(fileName))
            {
                System.Xml.Serialization.XmlSerializer reader = new System.Xml.Serialization.XmlSerializer(typeof(Configuration));
                var configuration = (Configuration)reader.Deserialize(stream);

                foreach (var setting in configuration.userSettings.tallaTecSettings.settings)
                {
                    var value = GetSettingValue(setting);
                    if (value != null)
                    {
                        result.Add(setting.name, value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The current default in Settings.Default decides how the stored text is parsed; an
        /// unknown name throws, which is caught and yields null.
        /// </summary>
        private static object GetSettingValue(Setting setting)
        {
            try
            {
                var value = Settings.Default[setting.name];
                if (setting.value != null)
                {
                    if (value is DateTime)
                    {
                        // Tries an invariant-culture parse first, then the round-trip "O" format;
                        // if both fail, the exception is caught and the setting is dropped.
                        if (DateTime.TryParse(setting.value, System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.None, out var result))
                        {
                            return result;
                        }
                        else
                        {
                            return DateTime.ParseExact(setting.value, "O", System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }

                    if (value is System.Windows.GridLength)
                    {
                        return new System.Windows.GridLengthConverter().ConvertFromInvariantString(setting.value);
                    }

                    if (value is int)
                    {
                        return int.Parse(setting.value);
                    }

                    if (value is bool)
                    {
                        return bool.Parse(setting.value);
                    }

                    // Defaults of any other type, and settings without a value element, return
                    // null and are left out of the migration.
                    if (value is string)
                    {
                        return setting.value;
                    }
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }

            return null;
        }

        /// <summary>
        /// Maps the user.config layout
        /// configuration/userSettings/TallaTec.Properties.Settings/setting, where each setting has
        /// a name attribute and a value child element.
        /// </summary>
        [System.Xml.Serialization.XmlRoot("configuration")]
        public sealed class Configuration
        {
            [System.Xml.Serialization.XmlElement("userSettings")]
            public UserSettings userSettings;
        }

        public sealed class UserSettings
        {
            [System.Xml.Serialization.XmlElement("TallaTec.Properties.Settings")]
            public TallaTecSettings tallaTecSettings;
        }

        public sealed class TallaTecSettings
        {
            [System.Xml.Serialization.XmlElement("setting")]
            public Setting[] settings;
        }

        public sealed class Setting
        {
            [System.Xml.Serialization.XmlAttribute("name")]
            public string name;

            [System.Xml.Serialization.XmlAttribute("serializeAs")]
            public string serializeAs;

            [System.Xml.Serialization.XmlElement("value")]
            public string value;
        }
    }
}
