using System.Linq;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Properties;
using TallaTec.Support;
using TallaTec.Ui.Models;

namespace TallaTec.Models
{
    /// <summary>
    /// Whether to warn, after unlocking, about the cards of the current database that expire within
    /// the days set in WarnExpiringCards (0: never warn). The warning comes once for each set of
    /// expiring cards: ExpiringCardsHash keeps the set last warned about.
    /// </summary>
    public static class ExpiringCardsModel
    {
        public static bool ShouldWarnExpiringCards()
        {
            D.Func();

            if (Settings.Default.WarnExpiringCards == 0)
            {
                return false;
            }

            var databaseModel = DatabaseManager.CurrentDatabaseModel;
            var cards = new XCardList(databaseModel.Model, MLabelFactory.CreateLabel(databaseModel.Model, -8));
            if (cards.Count == 0)
            {
                return false;
            }

            var hash = XUtils.GetMD5Hash(databaseModel.Name + ":" + string.Join(",", cards.Select(c => c.Id).OrderBy(id => id)));
            if (hash == Settings.Default.ExpiringCardsHash)
            {
                return false;
            }

            Settings.Default.ExpiringCardsHash = hash;
            Settings.Default.Save();
            return true;
        }
    }
}
