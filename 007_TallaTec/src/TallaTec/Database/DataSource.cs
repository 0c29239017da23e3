/*
 * An abstract handle on a database model whose subclasses choose which model it is. Name, model,
 * config and cloud are all read through that model on each access. IsDatabaseChanged compares the
 * model's name with the last name it recorded, then stores the new one.
 */
using TallaTec.Clouds;

namespace TallaTec.Database
{
    public abstract class DataSource
    {
        private string _prevDatabaseName;

        public string DatabaseName => DatabaseModel.Name;

        public Model Model => DatabaseModel.Model;

        public abstract DatabaseModel DatabaseModel { get; }
        public abstract DatabaseModel.Proxy DatabaseModelProxy { get; }

        public DatabaseConfig Config => DatabaseModel.Config;

        public Cloud Cloud => DatabaseModel.Cloud;

        public abstract Model.Proxy ModelProxy { get; }

        protected DataSource()
        {
        }

        protected DataSource( string databaseName )
        {
            _prevDatabaseName = databaseName;
        }

        public bool IsDatabaseChanged()
        {
            var databaseName = DatabaseModel.Name;
            // This reports each change once: a second call with the same name returns false. With
            // the parameterless constructor the stored name starts as null, so the first call
            // returns true unless the name is also null.
            if (databaseName != _prevDatabaseName)
            {
                _prevDatabaseName = databaseName;
                return true;
            }

            return false;
        }
    }
}
