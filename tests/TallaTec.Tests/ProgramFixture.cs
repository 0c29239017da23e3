using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TallaTec.Database;
using TallaTec.Properties;
using TallaTec.Support;
using Xunit;

namespace TallaTec.Tests
{
    /// <summary>
    /// The program's core as it starts: a portable data folder beside the program (so the tests keep
    /// their databases to themselves) and the DatabaseManager; its service threads end with the run.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        public static readonly string DataDir =
            Path.Combine(Path.GetDirectoryName(typeof(DatabaseManager).Assembly.Location), "Data");

        public ProgramFixture()
        {
            if (Directory.Exists(DataDir))
            {
                Directory.Delete(DataDir, true);
            }
            Directory.CreateDirectory(DataDir);
            // Settings.Save also saves through Mono's settings provider, which writes each setting not
            // read yet as empty and reads it back so, in this run and the next: it gets a folder of
            // its own, and every setting is read once first, so the defaults hold as on Windows.
            var monoData = Path.Combine(DataDir, "..", "MonoData");
            if (Directory.Exists(monoData))
            {
                Directory.Delete(monoData, true);
            }
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", monoData);
            foreach (var setting in typeof(Settings).GetProperties().Where(p => p.DeclaringType == typeof(Settings) && p.GetIndexParameters().Length == 0))
            {
                setting.GetValue(Settings.Default);
            }
            DatabaseManager.Instance.Init();
        }

        public void Dispose()
        {
            DatabaseService.Instance.Terminate();
        }

        public static ProtectedString Password(string text) => ProtectedString.FromString(text);

        /// <summary>The main database created anew, loaded and saved.</summary>
        public static DatabaseModel NewMainDatabase(string password = "secret")
        {
            var db = DatabaseManager.MainDatabaseModel;
            db.DeleteDatabase();
            db.CreateDatabase(Password(password));
            Flush(db.Name);
            return db;
        }

        /// <summary>A new extra database, loaded: its Model holds only the cards added after this.</summary>
        public static DatabaseModel NewExtraDatabase(string name, string password = "secret")
        {
            if (DatabaseManager.Instance.GetDatabaseModel(name) != null)
            {
                DatabaseManager.Instance.DeleteExtraDatabase(name);
            }
            DatabaseManager.Instance.CreateExtraDatabase(name, Password(password));
            Flush(name);
            return DatabaseManager.Instance.GetDatabaseModel(name);
        }

        /// <summary>Waits until the tasks posted so far for the database have run.</summary>
        public static void Flush(string databaseName)
        {
            var marker = new MarkerTask(databaseName);
            DatabaseService.Instance.PostTask(marker);
            Assert.True(marker.Done.Wait(TimeSpan.FromSeconds(60)), "database tasks did not finish");
        }

        private class MarkerTask : DatabaseTask
        {
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim();

            public MarkerTask(string databaseName) : base(databaseName)
            {
                What = -1;
            }

            public override void Run() => Done.Set();
        }
    }

    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
