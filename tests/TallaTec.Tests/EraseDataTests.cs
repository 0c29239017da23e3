using System.IO;
using System.Linq;
using TallaTec.Database;
using TallaTec.Models;
using TallaTec.Properties;
using Xunit;
using static TallaTec.Tests.ProgramFixture;

namespace TallaTec.Tests
{
    [Collection("Program")]
    public class EraseDataTests
    {
        private static void NewData()
        {
            NewMainDatabase();
            NewExtraDatabase("Work");
            RecentModel.Instance.AddRecent(1001, "cards", 10);
            PasswordGenerator.Instance.AddToHistory("generated");
        }

        private static void AssertErased()
        {
            Assert.Empty(Directory.GetFiles(DataDir, "TallaTec*.db").Concat(Directory.GetFiles(DataDir, "TallaTec*.cfg")));
            Assert.Equal(new[] {""}, DatabaseManager.Instance.DatabaseModels.Select(m => m.Name));
            Assert.False(RecentModel.Instance.IsRecent(1001, "cards"));
            Assert.Empty(PasswordGenerator.Instance.History);
        }

        [Fact]
        public void EraseDataRemovesTheDatabasesTheirConfigsAndTheModelsData()
        {
            NewData();
            EraseDataModel.Instance.EraseData(false);
            AssertErased();
        }

        [Fact]
        public void TooManyWrongPasswordsEraseTheDataAndFewerDoNot()
        {
            NewData();
            Settings.Default.PasswordAttempts = 3;
            Settings.Default.WrongPasswordAttempts = 0;

            Assert.False(UnlockModel.OnWrongPasswordAttempt());
            UnlockModel.Instance.OnUnlocked(true);
            for (var i = 0; i < 3; i++)
            {
                Assert.False(UnlockModel.OnWrongPasswordAttempt());
            }
            Assert.True(DatabaseManager.MainDatabaseModel.DatabaseExists);

            Assert.True(UnlockModel.OnWrongPasswordAttempt());
            AssertErased();
            Assert.Equal(0, Settings.Default.WrongPasswordAttempts);
            Settings.Default.PasswordAttempts = 0;
        }
    }
}
