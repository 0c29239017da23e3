using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using TallaTec.Database;
using TallaTec.Support;

namespace TallaTec.Models
{
    /// <summary>
    /// The ids used last, per category ("cards", "templates"), most recent last, kept in
    /// TallaTecRecent.json beside the databases. A higher index is more recent; -1 is not recent.
    /// </summary>
    public class RecentModel
    {
        private const string FILE_NAME = "TallaTecRecent.json";

        public static RecentModel Instance { get; } = new RecentModel();

        public event Action RecentsUpdated;

        private Dictionary<string, List<int>> _recents;

        private RecentModel() { }

        private Dictionary<string, List<int>> Recents
        {
            get
            {
                if (_recents == null)
                {
                    try
                    {
                        var data = FileUtils.LoadFile(DatabaseUtils.GetPath(FILE_NAME));
                        _recents = data == null ? null : JsonConvert.DeserializeObject<Dictionary<string, List<int>>>(System.Text.Encoding.UTF8.GetString(data));
                    }
                    catch (Exception e)
                    {
                        D.Error(e);
                    }
                    _recents = _recents ?? new Dictionary<string, List<int>>();
                }
                return _recents;
            }
        }

        private List<int> GetList(string category)
        {
            if (!Recents.TryGetValue(category, out var list))
            {
                list = new List<int>();
                Recents[category] = list;
            }
            return list;
        }

        /// <summary>Makes the id the most recent of its category, which keeps the last max ids.</summary>
        public void AddRecent(int id, string category, int max)
        {
            lock (this)
            {
                var list = GetList(category);
                list.Remove(id);
                list.Add(id);
                if (list.Count > max)
                {
                    list.RemoveRange(0, list.Count - max);
                }
                Save();
            }
            NotifyUtils.Async(RecentsUpdated);
        }

        public bool IsRecent(int id, string category) => GetIndex(id, category) >= 0;

        public int GetIndex(int id, string category)
        {
            lock (this)
            {
                return GetList(category).IndexOf(id);
            }
        }

        public void ClearRecent(string category)
        {
            lock (this)
            {
                GetList(category).Clear();
                Save();
            }
            NotifyUtils.Async(RecentsUpdated);
        }

        public void EraseData()
        {
            lock (this)
            {
                _recents = new Dictionary<string, List<int>>();
                DatabaseUtils.Delete(FILE_NAME);
            }
            NotifyUtils.Async(RecentsUpdated);
        }

        private void Save()
        {
            FileUtils.SaveFile(DatabaseUtils.GetPath(FILE_NAME), System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Recents)));
        }
    }
}
