/*
 * Creates DataSource objects bound to either the main database or the current one. Each property
 * reads DatabaseManager's static members on every access, so a source follows later switches of
 * the current database. Each call returns a new instance, and each instance tracks its own
 * last-seen name for IsDatabaseChanged.
 */
namespace TallaTec.Database
{
    public static class DataSourceFactory
    {
        public static DataSource GetMainSource()
        {
            return new MainDataSource();
        }

        public static DataSource GetCurrentSource()
        {
            return new CurrentDataSource();
        }

        private class MainDataSource : DataSource
        {
            /// <summary>
            /// Starting from "" means IsDatabaseChanged reports no change while the resolved name
            /// is also empty.
            /// </summary>
            public MainDataSource() : base( "" )
            {
            }

            public override DatabaseModel DatabaseModel => DatabaseManager.MainDatabaseModel;
            public override DatabaseModel.Proxy DatabaseModelProxy => DatabaseManager.MainDatabaseModelProxy;
            public override Model.Proxy ModelProxy => DatabaseManager.MainModelProxy;
        }

        private class CurrentDataSource : DataSource
        {
            public override DatabaseModel DatabaseModel => DatabaseManager.CurrentDatabaseModel;
            public override DatabaseModel.Proxy DatabaseModelProxy => DatabaseManager.CurrentDatabaseModelProxy;
            public override Model.Proxy ModelProxy => DatabaseManager.CurrentModelProxy;
        }
    }
}
