using TallaTec.Properties;

namespace TallaTec.Models
{
    public static class EntryStateModel
    {
        /// <summary>
        /// True when the database is the one the program was set to open alone (Settings.DefaultDatabase);
        /// the setting is empty until one is set.
        /// </summary>
        public static bool IsDefaultDatabase(string databaseName) =>
            !string.IsNullOrEmpty(Settings.Default.DefaultDatabase) && Settings.Default.DefaultDatabase == databaseName;
    }
}
