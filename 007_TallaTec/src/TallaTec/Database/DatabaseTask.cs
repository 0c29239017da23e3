/*
 * Base for background database tasks, which find their model by name through DatabaseManager each
 * time they ask.
 */
namespace TallaTec.Database
{
    public abstract class DatabaseTask : DatabaseService.Task
    {
        protected DatabaseTask( string databaseName )
        {
            DatabaseName = databaseName;
        }

        protected DatabaseModel GetDatabaseModel()
        {
            return DatabaseManager.Instance.GetDatabaseModel( DatabaseName );
        }
    }
}
