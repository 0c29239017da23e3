using System;
using System.IO;
using System.Threading;
using TallaTec.Database;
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
            DatabaseManager.Instance.Init();
        }

        public void Dispose()
        {
            DatabaseService.Instance.Terminate();
        }

        public static ProtectedString Password(string text) => ProtectedString.FromString(text);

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
