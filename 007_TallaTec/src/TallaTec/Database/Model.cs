/*
 * Keeps an in-memory view of the cards and labels in a DatabaseModel's database and applies edits
 * to it through transactions. UpdateModel fills the DatabaseAdapter from the database at
 * construction and whenever DatabaseUpdated fires, then recounts cards per label and raises
 * DataUpdated. Edits run inside ExecuteTransaction. It takes the database from DatabaseModel and
 * runs a delegate that calls the mutating methods. Then it releases and saves the database and,
 * when CanSync allows, schedules a sync. The mutating methods write through the _database field
 * that only a transaction sets, and those that can change label membership or visibility clear the
 * count cache so it is rebuilt when the transaction ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using TallaTec.Database.Xml;
using TallaTec.Support;
using TallaTec.Strings;

namespace TallaTec.Database
{
    public class Model
    {
        /// <summary>
        /// The flag is true only when raised by SimulateUpdate; reloads and transactions pass
        /// false.
        /// </summary>
        public event Action<bool> DataUpdated;

        private DatabaseModel _databaseModel;

        private DatabaseAdapter _adapter;

        /// <summary>
        /// Database taken for the open transaction, null otherwise; BeginTransaction expects it
        /// null, so transactions cannot nest.
        /// </summary>
        private XDatabase _database;
        
        /// <summary>
        /// Live cards per label id; an empty dictionary is treated as stale and rebuilt by
        /// UpdateCardCounts after the next transaction.
        /// </summary>
        private Dictionary<int /*labelId*/, int /*count*/> _cardCounts;

        public IEnumerable<XLabel> Labels => _adapter.Labels;

        public IEnumerable<XCard> Cards => _adapter.Cards;

        /// <summary>
        /// UpdateModel runs before the DatabaseUpdated subscription, so the adapter and counts are
        /// already filled when the first external update arrives.
        /// </summary>
        public Model(DatabaseModel databaseModel)
        {
            D.Func();
            _databaseModel = databaseModel;
            _adapter = new DatabaseAdapter();
            _cardCounts = new Dictionary<int, int>();
            UpdateModel();
            _databaseModel.DatabaseUpdated += OnDatabaseUpdated;
        }

        private void OnDatabaseUpdated()
        {
            D.Func();
            UpdateModel();
        }

        public XLabel GetLabel(int labelId)
        {
            return _adapter.GetLabel(labelId);
        }

        public XCard GetCard(int cardId)
        {
            return _adapter.GetCard(cardId);
        }
        
        public XRecord GetRecord(int recordId)
        {
            return _adapter.GetRecord(recordId);
        }

        /// <summary>
        /// Reads four random bytes as an Int32 and retries until the value is at least 1000 and
        /// unused by the adapter. Negative draws (about half of them) and 0 to 999 are rejected, so
        /// 0 is never returned and SaveCard can treat 0 as "no id yet". Example: a draw of 573 or
        /// -42 is skipped, and 1200345 is returned if free.
        /// </summary>
        public int GetFreeId()
        {
            // We should have a loop here, because theoretically
            // the generated id can be already used
            const int FIRST_USER_ID = 1000;
            var bytes = new byte[sizeof(int)];
            var random = new RNGCryptoServiceProvider();
            for (;;)
            {
                random.GetBytes(bytes);
                var id = BitConverter.ToInt32(bytes, 0);
                if (id >= FIRST_USER_ID && !_adapter.IsIdUsed(id))
                {
                    return id;
                }
            }
        }

        /// <summary>
        /// Label ids with no matching label are skipped, so the list can be shorter than
        /// card.LabelIds.
        /// </summary>
        public List<string> GetLabelNames(XCard card)
        {
            var list = new List<string>();
            foreach (var labelId in card.LabelIds)
            {
                var label = GetLabel(labelId);
                if (label != null)
                {
                    list.Add(label.Name);
                }
            }

            return list;
        }

        /// <summary>
        /// A label with no counted cards, or an unknown id, gives 0.
        /// </summary>
        public int GetCardCount(int labelId)
        {
            return _cardCounts.TryGetValue(labelId, out var count) ? count : 0;
        }
        
        private void ResetCardCounts()
        {
            _cardCounts.Clear();
        }
        
        /// <summary>
        /// Cards in trash, archive or templates are not counted, and a card adds one to each of its
        /// labels. Example: cards with labels {1001, 1002} and {1001} give 1001→2 and 1002→1.
        /// </summary>
        private void CalcCardCounts()
        {
            D.Func();
            _cardCounts.Clear();
            foreach (var card in _adapter.Cards)
            {
                if (card.IsDeleted || card.IsTemplate || card.IsArchived)
                {
                    continue;
                }

                foreach (var labelId in card.LabelIds)
                {
                    IncrementCardCount(labelId);
                }
            }
        }
        
        private void IncrementCardCount(int labelId)
        {
            if (_cardCounts.ContainsKey(labelId))
            {
                _cardCounts[labelId] += 1;
            }
            else
            { 
                _cardCounts.Add(labelId, 1);
            }
        }

        /// <summary>
        /// Recounts only after a reset. Methods that change trash, archive, labels or card
        /// existence clear the cache first, while star, colour or icon edits keep it.
        /// </summary>
        private void UpdateCardCounts()
        {
            if (_cardCounts.Count == 0)
            {
                CalcCardCounts();
            }
        }

        /// <summary>
        /// Must be called with no transaction open; that also applies to WebAccountsLabelId, which
        /// opens its own.
        /// </summary>
        private void BeginTransaction()
        {
            D.Func();
            D.Assert(_database == null);
            _database = _databaseModel.GetDatabase();
        }

        private void EndTransaction()
        {
            D.Func();
            D.Assert(_database != null);

            // Important: null before ReleaseDatabase!
            _database = null;
            // The database is saved only after it is released, and a sync is scheduled only when
            // CanSync allows it.
            _databaseModel.ReleaseDatabase(false);
            _databaseModel.SaveDatabase();
            if (_databaseModel.CanSync)
            {
                _databaseModel.SyncDatabaseAfterDelay();
            }
        }

        /// <summary>
        /// Raises DataUpdated with true without reloading or touching the database.
        /// </summary>
        public void SimulateUpdate()
        {
            D.Func();
            NotifyUtils.Async(DataUpdated, true);
        }

        public delegate bool Transaction(Model model);

        /// <summary>
        /// Returns the delegate's result. An exception becomes false, but the finally block still
        /// ends the transaction, so anything the delegate wrote before throwing goes through the
        /// same release and save. Counts are refreshed and DataUpdated(false) is raised after every
        /// transaction, even one that returned false.
        /// </summary>
        public bool ExecuteTransaction(Transaction transaction)
        {
            D.Func();
            BeginTransaction();
            try
            {
                return transaction(this);
            }
            catch (Exception e)
            {
                D.Error(e);
                return false;
            }
            finally
            {
                EndTransaction();
                UpdateCardCounts();
                NotifyDataUpdate(false);
            }
        }

        /// <summary>
        /// Always gives the label a fresh id, whatever label.Id holds, and returns that id.
        /// </summary>
        public int AddLabel(XLabel label)
        {
            D.Func();
            D.Assert(_database != null);
            ResetCardCounts();
            var newLabel = new XLabel.Builder(label).SetId(GetFreeId()).Build();
            _adapter.PutLabel(_database, newLabel);
            return newLabel.Id;
        }

        public int AddLabel(string labelName, string color, bool isPinToTop)
        {
            D.Func(labelName);
            var label = new XLabel.Builder().SetName(labelName).SetColor(color).SetPinToTop(isPinToTop).Build();
            return AddLabel(label);
        }

        /// <summary>
        /// Renaming, recolouring and pinning leave card membership unchanged, so these methods keep
        /// the count cache; each returns false for an unknown label id.
        /// </summary>
        public bool RenameLabel(int labelId, string labelName)
        {
            D.Func(labelId);
            D.Assert(_database != null);
            var label = _adapter.GetLabel(labelId);
            if (label != null)
            {
                var newLabel = new XLabel.Builder(label).SetName(labelName).Build();
                _adapter.PutLabel(_database, newLabel);
                return true;
            }

            return false;
        }

        public bool SetLabelColor(int labelId, string color)
        {
            D.Func(labelId);
            D.Assert(_database != null);
            var label = _adapter.GetLabel(labelId);
            if (label != null)
            {
                var newLabel = new XLabel.Builder(label).SetColor(color).Build();
                _adapter.PutLabel(_database, newLabel);
                return true;
            }

            return false;
        }

        public bool PinLabelToTop(int labelId, bool isPinToTop)
        {
            D.Func(labelId);
            D.Assert(_database != null);
            var label = _adapter.GetLabel(labelId);
            if (label != null)
            {
                var newLabel = new XLabel.Builder(label).SetPinToTop(isPinToTop).Build();
                _adapter.PutLabel(_database, newLabel);
                return true;
            }

            return false;
        }

        public bool DeleteLabel(int labelId)
        {
            D.Func(labelId);
            D.Assert(_database != null);
            ResetCardCounts();
            return _adapter.DeleteLabel(_database, labelId);
        }

        /// <summary>
        /// Deletion takes two steps. The first call on a card sets IsDeleted, which moves it to
        /// trash. A call on a card already in trash removes it through the adapter. An unknown id
        /// returns false.
        /// </summary>
        public bool DeleteCard(int cardId)
        {
            D.Func();
            D.Assert(_database != null);
            ResetCardCounts();
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                if (card.IsDeleted)
                {
                    return _adapter.DeleteCard(_database, cardId);
                }

                var deletedCard = new XCard.Builder(card).SetIsDeleted(true).Build();
                _adapter.PutCard(_database, deletedCard);
                return true;
            }

            return false;
        }

        /// <summary>
        /// IsDeleted is cleared as well, so archiving a card from trash takes it out of trash.
        /// </summary>
        public bool ArchiveCard(int cardId)
        {
            D.Func();
            D.Assert(_database != null);
            ResetCardCounts();
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                var deletedCard = new XCard.Builder(card)
                    .SetIsDeleted(false)
                    .SetIsArchived(true)
                    .Build();
                _adapter.PutCard(_database, deletedCard);
                return true;
            }

            return false;
        }

        public void EmptyTrash()
        {
            D.Func();
            D.Assert(_database != null);
            ResetCardCounts();
            // Loops over a snapshot so that removing cards does not change the sequence being
            // enumerated.
            var cards = new List<XCard>(_adapter.Cards);
            foreach (var card in cards)
            {
                if (card.IsDeleted)
                {
                    _adapter.DeleteCard(_database, card.Id);
                }
            }
        }

        /// <summary>
        /// Looks the id up in a freshly populated XDatabase, not the user's store, so it needs no
        /// transaction; returns null when no card there has that id.
        /// </summary>
        public XCard RestoreTemplate(int templateId)
        {
            D.Func(templateId);
            var database = new XDatabase();
            database.Populate();
            foreach (var item in database.GetItems("card"))
            {
                var card = new XCard.Builder(item.Element).Build();
                if (card.Id == templateId)
                {
                    return card;
                }
            }

            return null;
        }

        /// <summary>
        /// Must run inside a transaction, since it calls RestoreCard, DuplicateCard and SaveCard.
        /// Each template in a freshly populated XDatabase is matched by id against the user's
        /// cards. A matching user template is taken out of trash if it is there. A missing one is
        /// added. A non-template user card holding that id is first copied to a new id, and the
        /// template then replaces it at the original id.
        /// </summary>
        public void RestoreTemplates()
        {
            D.Func();

            var database = new XDatabase();
            database.Populate();
            foreach (var item in database.GetItems("card"))
            {
                var card = new XCard.Builder(item.Element).Build();
                if (!card.IsTemplate)
                {
                    continue;
                }

                var card2 = GetCard(card.Id);
                if (card2 != null)
                {
                    if (card2.IsTemplate)
                    {
                        if (card2.IsDeleted)
                        {
                            RestoreCard(card2.Id);
                        }
                    }
                    else
                    {
                        // The copy keeps the user's card under a new id, because SaveCard then
                        // overwrites this id with the template.
                        DuplicateCard(card2);
                        SaveCard(card);
                    }
                }
                else
                {
                    SaveCard(card);
                }
            }
        }

        /// <summary>
        /// Clears only IsDeleted; an archived card stays archived.
        /// </summary>
        public bool RestoreCard(int cardId)
        {
            D.Func();
            D.Assert(_database != null);
            ResetCardCounts();
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                var restoredCard = new XCard.Builder(card).SetIsDeleted(false).Build();
                _adapter.PutCard(_database, restoredCard);
                return true;
            }

            return false;
        }

        public bool UnarchiveCard(int cardId)
        {
            D.Func();
            D.Assert(_database != null);
            ResetCardCounts();
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                var restoredCard = new XCard.Builder(card).SetIsArchived(false).Build();
                _adapter.PutCard(_database, restoredCard);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts from an empty builder, so only the given title, the symbol, and each field's name
        /// and type carry over; field values are blank, and the template gets a new id.
        /// </summary>
        public int SaveCardAsTemplate(XCard card, string title)
        {
            D.Func();
            D.Assert(_database != null);
            ResetCardCounts();
            var templateBuilder = new XCard.Builder()
                .SetTitle(title)
                .SetId(GetFreeId())
                .SetSymbol(card.Symbol)
                .ResetUseWebsiteIcon()
                .SetIsTemplate(true);
            foreach (var field in card.Fields)
            {
                templateBuilder.AddField(field.Name, "", field.Type);
            }

            templateBuilder.SetAutofill(null);

            var template = templateBuilder.Build();
            _adapter.PutCard(_database, template);
            return template.Id;
        }

        /// <summary>
        /// Copies everything but the id, including the trash and archive flags, so duplicating a
        /// trashed card gives a trashed copy.
        /// </summary>
        public int DuplicateCard(XCard card)
        {
            D.Func();
            D.Assert(_database != null);
            ResetCardCounts();
            var copy = new XCard.Builder(card).SetId(GetFreeId()).Build();
            _adapter.PutCard(_database, copy);
            return copy.Id;
        }

        /// <summary>
        /// Id 0 marks a new card and gets a fresh id; any other id is written as given, replacing a
        /// card with that id.
        /// </summary>
        public int SaveCard(XCard card)
        {
            D.Func();
            D.Assert(_database != null);
            ResetCardCounts();
            if (card.Id == 0)
            {
                card = new XCard.Builder(card).SetId(GetFreeId()).Build();
            }

            _adapter.PutCard(_database, card);
            return card.Id;
        }

        public bool SetCardStar(int cardId, bool hasStar)
        {
            D.Func(cardId, hasStar);
            D.Assert(_database != null);
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                var updatedCard = new XCard.Builder(card).SetHasStar(hasStar).Build();
                _adapter.PutCard(_database, updatedCard);
                return true;
            }

            return false;
        }

        public bool SetCardLabels(int cardId, IEnumerable<int> labelIds)
        {
            D.Func(cardId);
            D.Assert(_database != null);
            ResetCardCounts();
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                var updatedCard = new XCard.Builder(card).SetLabels(labelIds).Build();
                _adapter.PutCard(_database, updatedCard);
                return true;
            }

            return false;
        }

        /// <summary>
        /// For templates the website-icon setting is also reset; regular cards keep theirs.
        /// </summary>
        public bool SetCardColor(int cardId, string color)
        {
            D.Func(cardId, color);
            D.Assert(_database != null);
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                var builder = new XCard.Builder(card).SetColor(color);
                if (card.IsTemplate)
                {
                    builder.ResetUseWebsiteIcon();
                }

                var updatedCard = builder.Build();
                _adapter.PutCard(_database, updatedCard);
                return true;
            }

            return false;
        }

        public bool SetCardSymbol(int cardId, string symbol)
        {
            D.Func(cardId, symbol);
            D.Assert(_database != null);
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                var builder = new XCard.Builder(card).SetSymbol(symbol);
                if (card.IsTemplate)
                {
                    builder.ResetUseWebsiteIcon();
                }

                var updatedCard = builder.Build();
                _adapter.PutCard(_database, updatedCard);
                return true;
            }

            return false;
        }

        public bool SetCardUseWebsiteIcon(int cardId)
        {
            D.Func(cardId);
            D.Assert(_database != null);
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                // Remove custom icon
                var updatedCard = new XCard.Builder(card).SetUseWebsiteIcon().Build();
                _adapter.PutCard(_database, updatedCard);
                return true;
            }

            return false;
        }

        public bool SetCardAutofill(int cardId, bool autofill)
        {
            D.Func(cardId);
            D.Assert(_database != null);
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                var updatedCard = new XCard.Builder(card).SetAutofill(autofill).Build();
                _adapter.PutCard(_database, updatedCard);
                return true;
            }

            return false;
        }

        public bool SetCardCustomIcon(int cardId, byte[] icon)
        {
            D.Func(cardId);
            D.Assert(_database != null);
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                var updatedCard = new XCard.Builder(card).SetCustomIcon(icon).Build();
                _adapter.PutCard(_database, updatedCard);
                return true;
            }

            return false;
        }
        
        public bool ClearFieldHistory(int cardId, int fieldIndex)
        {
            D.Func(cardId);
            D.Assert(_database != null);
            var card = _adapter.GetCard(cardId);
            if (card != null)
            {
                var updatedCard = new XCard.Builder(card).ClearFieldHistory(fieldIndex).Build();
                _adapter.PutCard(_database, updatedCard);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Unlike SaveCard, assigns no id, so the record must already carry a non-zero one.
        /// </summary>
        public void SaveRecord(XRecord record)
        {
            D.Func();
            D.Assert(_database != null);
            D.Assert(record.Id != 0);
            _adapter.PutRecord(_database, record);
        }

        /// <summary>
        /// Needs at least two cards inside a transaction. The first card seeds the builder with id
        /// 0, so SaveCard gives the result a fresh id. Every source card, the first included, goes
        /// through DeleteCard, which trashes it, or removes it if it was already in trash. Later
        /// cards fill an empty title, upgrade a note to a card, set a star if any card has one,
        /// replace the custom icon with the last one present, and add their labels, fields, images
        /// and files if those are not already present.
        /// </summary>
        public int MergeCards(List<XCard> cards)
        {
            D.Func();
            D.Assert(_database != null);
            D.Assert(cards.Count > 1);

            XCard.Builder builder = null;
            foreach (var card in cards)
            {
                if (builder == null)
                {
                    builder = new XCard.Builder(card).SetId(0);
                }
                else
                {
                    // Rebuilt on each pass so the checks below see what earlier cards contributed.
                    var mergedCard = builder.Build();

                    // Merge title & type
                    if (mergedCard.Type == "note" && card.Type == "card")
                    {
                        builder.SetType("card");
                    }

                    if (string.IsNullOrEmpty(mergedCard.Title))
                    {
                        builder.SetTitle(card.Title);
                    }

                    if (card.CustomIcon != null)
                    {
                        builder.SetCustomIcon(card.CustomIcon);
                    }

                    if (!mergedCard.HasStar && card.HasStar)
                    {
                        builder.SetHasStar(true);
                    }

                    // Merge notes
                    if (card.HasNotes && !mergedCard.Notes.Contains(card.Notes))
                    {
                        builder.SetNotes(mergedCard.HasNotes ? $"{mergedCard.Notes}\n---\n{card.Notes}" : card.Notes);
                    }

                    // Merge labels
                    foreach (var labelId in card.LabelIds)
                    {
                        if (!mergedCard.LabelIds.Contains(labelId))
                        {
                            builder.AddLabel(labelId);
                        }
                    }

                    // Merge fields
                    foreach (var field in card.Fields)
                    {
                        // A field already in the merged card, as judged by the list's Contains, is
                        // not added again; other fields are added as copies.
                        if (!mergedCard.Fields.Contains(field))
                        {
                            builder.AddField(new XField.Builder(field).Build());
                        }
                    }

                    // Merge images
                    foreach (var image in card.Images)
                    {
                        if (!mergedCard.Images.Contains(image))
                        {
                            builder.AddImage(image.Data);
                        }
                    }

                    // Merge files
                    foreach (var file in card.Files)
                    {
                        if (!mergedCard.Files.Contains(file))
                        {
                            builder.AddFile(file.Name, file.Data);
                        }
                    }
                }

                DeleteCard(card.Id);
            }

            var newCard = builder.ScoreAndBuild();
            return SaveCard(newCard);
        }

        /// <summary>
        /// Returns the first label of type web_accounts. If there is none, creates one in its own
        /// transaction, so it must be called outside a transaction. Returns 0 if that transaction
        /// does not run the delegate to completion.
        /// </summary>
        public int WebAccountsLabelId()
        {
            foreach (var label in Labels)
            {
                if (label.Type == "web_accounts")
                {
                    return label.Id;
                }
            }

            var builder = new XLabel.Builder();
            builder.SetName(StringModel.GetString("web_accounts_label"));
            builder.SetType("web_accounts");
            var labelId = 0;
            ExecuteTransaction(model =>
            {
                labelId = model.AddLabel(builder.Build());
                return true;
            });
            return labelId;
        }

        /// <summary>
        /// The database is released in the finally block even if Populate throws, and the counts
        /// and DataUpdated still follow.
        /// </summary>
        private void UpdateModel()
        {
            D.Func();
            var database = _databaseModel.GetDatabase();
            try
            {
                _adapter.Populate(database);
            }
            finally
            {
                _databaseModel.ReleaseDatabase(false);
                CalcCardCounts();
                NotifyDataUpdate(false);
            }
        }

        private void NotifyDataUpdate(bool isSimulated)
        {
            D.Func();
            NotifyUtils.Sync(DataUpdated, isSimulated);
        }

        /// <summary>
        /// Forwards the observed Model's DataUpdated to its own subscribers; NotifyUpdate raises it
        /// with false without the model.
        /// </summary>
        public class Proxy : ObservableProxy<Model>
        {
            public event Action<bool> DataUpdated;

            protected override void ObserveModel(Model model)
            {
                model.DataUpdated += OnDataUpdated;
            }

            protected override void UnobserveModel(Model model)
            {
                model.DataUpdated -= OnDataUpdated;
            }

            public override void NotifyUpdate()
            {
                NotifyUtils.Async(DataUpdated, false);
            }

            private void OnDataUpdated(bool isSimulated)
            {
                NotifyUtils.Sync(DataUpdated, isSimulated);
            }
        }
    }
}
