/*
 * Stores the password of an extra database as a card in the main database. SavePassword looks for
 * a card whose title contains the database's display name and which has a field equal to its file
 * name. It updates that card's password if one is found, and otherwise adds a new card. Nothing
 * happens while the main database is unloaded, or when the name or password is empty.
 */
using TallaTec.Database.Xml;
using TallaTec.Strings;
using TallaTec.Support;
using TallaTec.Ui.Models;

namespace TallaTec.Database
{
    public static class ExtraPasswordUtils
    {
        /// <summary>
        /// Bound to the main data source once, when the type is first used.
        /// </summary>
        private static readonly DataSource DS = DataSourceFactory.GetMainSource();

        public static void SavePassword(string databaseName, ProtectedString password)
        {
            D.Func(databaseName);

            if (!DS.DatabaseModel.IsLoaded || databaseName == "" ||
                ProtectedString.IsNullOrEmpty(password))
            {
                return;
            }

            var cardId = FindCard(databaseName);
            // FindCard returns 0 to mean no matching card.
            if (cardId != 0)
            {
                UpdatePassword(password, cardId);
            }
            else
            {
                AddCard(databaseName, password);
            }
        }

        private static int FindCard(string databaseName)
        {
            D.Func();

            var model = DS.Model;
            var label = MLabelFactory.CreateLabel(model, -1);
            var xCardList = new XCardList(model, label);
            var fileName = DatabaseUtils.GetDatabaseFileName(databaseName);
            // The title match narrows the search and the file name field confirms it, so a card
            // that only mentions the name in its title does not match.
            foreach (var xCard in xCardList)
            {
                if (xCard.Title.Contains(MDatabase.GetDisplayName(databaseName)))
                {
                    foreach (var xField in xCard.Fields)
                    {
                        if (xField.Value == fileName)
                        {
                            return xCard.Id;
                        }
                    }
                }
            }

            return 0;
        }

        private static void AddCard(string databaseName, ProtectedString password)
        {
            D.Func();

            var builder = new XCard.Builder()
                          .SetTitle(StringModel.GetString("database_title") + ": " +
                                    MDatabase.GetDisplayName(databaseName))
                          .SetColor("0xffeca402")
                          .SetSymbol("safe");
            // The file name field added next is the value FindCard looks for on later calls, which
            // lets those calls update this card instead of adding another.
            builder.AddField(StringModel.GetString("database_name_field"), databaseName, "text");
            builder.AddField(StringModel.GetString("file_name_field"), DatabaseUtils.GetDatabaseFileName(databaseName),
                             "text");
            builder.AddField(StringModel.GetString("password_field"), password.GetString(), "password");
            builder.SetAutofill(false);

            DS.Model.ExecuteTransaction(delegate(Model model)
            {
                model.SaveCard(builder.Build());
                return true;
            });
        }

        private static void UpdatePassword(ProtectedString password, int cardId)
        {
            D.Func();

            DS.Model.ExecuteTransaction(delegate(Model model)
            {
                // The card is read again inside the transaction; if it no longer exists, nothing
                // is saved.
                var card = model.GetCard(cardId);
                if (card != null)
                {
                    var builder = new XCard.Builder(card);
                    builder.UpdatePassword(password.GetString());
                    model.SaveCard(builder.Build());
                }

                return true;
            });
        }
    }
}
