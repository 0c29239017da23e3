/*
 * Keeps a list of URLs persisted as a JSON string array in a file under the database directory.
 * The constructor loads it, AddUrl writes the whole list back after each addition, and Reset
 * clears memory and deletes the file.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using TallaTec.Support;
using System;

namespace TallaTec.Autofill
{
    public class AutofillIgnoreList
    {
        private List<string> _urls;

        // ReSharper disable once InconsistentNaming
        private const string IGNORE_LIST_FILE = "ignorelist.dat";
        
        private string Path => System.IO.Path.Combine(Database.DatabaseUtils.Dir, IGNORE_LIST_FILE);

        public AutofillIgnoreList ()
        {
            D.Func();
            Load();
        }


        public void Reset()
        {
            D.Func();
            _urls.Clear();
            File.Delete(Path);
        }


        public bool HasUrl(string url)
        {
            // Exact, case-sensitive string match against the stored entries.
            return _urls.Contains(url);
        }


        public void AddUrl(string url)
        {
            D.Func();
            // No duplicate check is made, so adding a URL twice stores it twice.
            _urls.Add(url);
            Save();
        }
        
        private void Load()
        {
            D.Func();
            _urls = new List<string>();
            // Any read or parse failure, including a missing file, leaves an empty list; a JSON
            // null also yields an empty list.
            try
            {
                using (var reader = new StreamReader(File.OpenRead(Path)))
                {
                    _urls = JsonConvert.DeserializeObject<List<string>>(reader.ReadToEnd()) ?? new List<string>();
                }
            }
            catch (Exception)
            {
                // Ignore
            }
        }


        private void Save()
        {
            D.Func();

            try
            {
                using (var writer = new StreamWriter(File.Create(Path)))
                {
                    writer.Write(JsonConvert.SerializeObject(_urls));
                }
            }
            catch (Exception e)
            {
                D.Error(e);
            }
        }
    }
}
