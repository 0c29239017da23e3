/*
 * Registers Dropbox under the "dropbox2" key, keeps "Dropbox" as the old settings prefix, and
 * gives it a DropboxDriver.
 */
using TallaTec.Database;
using TallaTec.Support;

namespace TallaTec.Clouds.Dropbox
{
    public class DropboxCloud : Cloud
    {
        protected override string OldSettingsPrefix => "Dropbox";

        public DropboxCloud(SyncModel databaseModel, bool shouldMigrate)
            : base("dropbox2", databaseModel, shouldMigrate)
        {
            D.Func();
            _driver = new DropboxDriver(this, shouldMigrate);
        }
    }
}
