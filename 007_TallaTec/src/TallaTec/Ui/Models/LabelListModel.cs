/*
 * Holds the list of labels and tracks the current label. Its id is stored in the data source's
 * config and, for the main database, in the application settings. A single lazily built instance
 * rebuilds the list when the model reports new data or the recent-cards model changes, then raises
 * DataUpdated and after it CurrentLabelUpdated. The edit methods for the current label read
 * CurrentLabelId from config at call time and pass it into a model transaction.
 */
using System;
using System.Linq;
using TallaTec.Database;
using TallaTec.Database.Xml;
using TallaTec.Models;
using TallaTec.Support;

namespace TallaTec.Ui.Models
{
    public class LabelListModel
    {
        public static LabelListModel Instance => LAZY.Value;

        /// <summary>
        /// The SHOW_ constants expose MLabel's reserved ids under this class's name.
        /// </summary>
        public const int SHOW_ALL = MLabel.ALL_CARDS_ID;
        public const int SHOW_TEMPLATES = MLabel.TEMPLATES_ID;
        public const int SHOW_TRASH = MLabel.TRASH_ID;
        public const int SHOW_RECENT = MLabel.RECENT_ID;
        public const int SHOW_ARCHIVED = MLabel.ARCHIVED_ID;

        public event Action DataUpdated;
        public event Action CurrentLabelUpdated;

        public MLabelList Labels { get; private set; }

        private const string CURRENT_LABEL_SETTING = "current_label";

        private static readonly DataSource DS = DataSourceFactory.GetCurrentSource();

        private static readonly Lazy<LabelListModel> LAZY = new Lazy<LabelListModel>(() => new LabelListModel());

        public int CurrentLabelId => GetCurrentLabelId();

        /// <summary>
        /// Falls back to the all-cards label when the stored id matches no label. The result is
        /// null only if that label is also missing from the list.
        /// </summary>
        public MLabel CurrentLabel
        {
            get
            {
                var currentLabel = Labels.Find(label => label.Id == CurrentLabelId);
                return (currentLabel ?? Labels.Find(label => label.Id == MLabel.ALL_CARDS_ID));
            }
        }

        private LabelListModel()
        {
            D.Func();

            Labels = new MLabelList(DS.Model);

            // Model data updates and recents updates both lead to UpdateLabels.
            DS.ModelProxy.DataUpdated += OnModelDataUpdated;
            RecentModel.Instance.RecentsUpdated += OnRecentsUpdated;
        }

        public void Init()
        {
            D.Func();
        }

        public bool AddLabel(string name, string color, bool isPinToTop)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                model.AddLabel(name, color, isPinToTop);
                return true;
            });
        }

        public bool DeleteCurrentLabel()
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model => { return model.DeleteLabel(CurrentLabelId); });
        }

        public bool RenameCurrentLabel(string name)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model => { return model.RenameLabel(CurrentLabelId, name); });
        }

        public bool SetCurrentLabelColor(string color)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model => { return model.SetLabelColor(CurrentLabelId, color); });
        }

        public bool PinCurrentLabelToTop(bool isPinToTop)
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model => { return model.PinLabelToTop(CurrentLabelId, isPinToTop); });
        }

        public bool EmptyTrash()
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                model.EmptyTrash();
                return true;
            });
        }

        public bool RestoreTemplates()
        {
            D.Func();

            return DS.Model.ExecuteTransaction(model =>
            {
                model.RestoreTemplates();
                return true;
            });
        }

        private int GetCurrentLabelId()
        {
            // Defaults to the all-cards id when nothing is stored.
            return DS.Config.GetValue(CURRENT_LABEL_SETTING, MLabel.ALL_CARDS_ID);
        }

        /// <summary>
        /// Unknown ids are ignored. CurrentLabelUpdated fires before the settings save, and
        /// CardListModel reacts to it by rebuilding its card list for the new label.
        /// </summary>
        public void SetCurrentLabelId(int labelId)
        {
            D.Func(labelId);

            if (Labels.Find(label => label.Id == labelId) != null)
            {
                if (GetCurrentLabelId() != labelId)
                {
                    DS.Config.SetValue(CURRENT_LABEL_SETTING, labelId);
                    NotifyUtils.Sync(CurrentLabelUpdated);

                    SaveLastUsedLabel();
                }
            }
        }

        /// <summary>
        /// Only the main database's choice is kept in application settings.
        /// </summary>
        private void SaveLastUsedLabel()
        {
            D.Func();

            if (DS.DatabaseModel.IsMainDatabase)
            {
                Properties.Settings.Default.LastUsedLabel = CurrentLabelId;
                Properties.Settings.Default.Save();
            }
        }

        private void UpdateLabels(bool isSimulated = false)
        {
            D.Func();

            var isDatabaseChanged = DS.IsDatabaseChanged();
            // Positions are kept unless the database changed.
            var keepCurrentIndex = true;
            if (isDatabaseChanged)
            {
                keepCurrentIndex = false;
            }

            var labels = new MLabelList(DS.Model);

            if ((isSimulated) || (isDatabaseChanged) || !labels.SequenceEqual(Labels))
            {
                var currentLabelId = GetCurrentLabelId();
                // Taken from the old list before it is replaced; -1 if the label was not in it.
                var currentIndex = keepCurrentIndex ? Labels.FindIndex(label => label.Id == currentLabelId) : -1;

                Labels = labels;

                var isChanged = isDatabaseChanged;
                if (Labels.Find(label => label.Id == currentLabelId) == null)
                {
                    isChanged = true;

                    // Example: the current label at index 7 is deleted, leaving 7 labels. The
                    // index is clamped to 6 and that label becomes current. With an empty list the
                    // clamp gives -1 and the all-cards id is used.
                    if (keepCurrentIndex && (currentIndex >= Labels.Count))
                    {
                        currentIndex = Labels.Count - 1;
                    }

                    if ((currentIndex >= 0) && (currentIndex < Labels.Count))
                    {
                        currentLabelId = Labels.ElementAt(currentIndex).Id;
                    }
                    else
                    {
                        currentLabelId = MLabel.ALL_CARDS_ID;
                    }

                    // Only a replaced current label is written and saved.
                    DS.Config.SetValue(CURRENT_LABEL_SETTING, currentLabelId);
                    SaveLastUsedLabel();
                }

                NotifyUtils.Sync(DataUpdated);
                // CurrentLabelUpdated follows DataUpdated, and fires only when the label was
                // replaced or the database changed.
                if (isChanged)
                {
                    NotifyUtils.Sync(CurrentLabelUpdated);
                }
            }
        }

        private void OnModelDataUpdated(bool isSimulated)
        {
            D.Func();

            UpdateLabels(isSimulated);
        }

        /// <summary>
        /// Recents updates are never simulated, so the rebuilt list is adopted only if the labels
        /// differ.
        /// </summary>
        private void OnRecentsUpdated()
        {
            D.Func();

            UpdateLabels();
        }
    }
}
