using TallaTec.Properties;

namespace TallaTec.Models
{
    public static class EntryStateModel
    {
        /// <summary>True when the database is the one the program was set to open by default (Settings.DefaultDatabase).</summary>
        public static bool IsDefaultDatabase(string databaseName) => Settings.Default.DefaultDatabase == databaseName;
    }
}
