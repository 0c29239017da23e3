/*
 * Holds a single, lazily created list of labels and tracks which one is selected, saving the
 * selection to settings. Label edits are passed to the Model instance inside ExecuteTransaction,
 * and the transaction's result is returned as a bool. Those calls never touch the list directly.
 * Instead, the constructor subscribes to model data updates and recent-item updates, and both
 * handlers rebuild the list through UpdateLabels. UpdateLabels raises DataUpdated and, when the
 * selected label has gone, picks a neighbouring label and raises CurrentLabelUpdated.
 */
using TallaTec.Properties;
using TallaTec.Support;
using System.Linq;
using System;

namespace TallaTec.Models
{
  public class LabelListModel
  {
    /// <summary>
    /// The lazy field builds the instance on first access, and the event subscriptions in the
    /// constructor take effect only at that point.
    /// </summary>
    public static LabelListModel Instance => lazy.Value;
    public event Action DataUpdated;
    public event Action CurrentLabelUpdated;

    public MLabelList Labels { get; private set; }

    // currently selected label
    public int CurrentLabelId { get; private set; }

    /// <summary>
    /// Looks the label up on every get and yields null when the current id is not in the list.
    /// </summary>
    public MLabel CurrentLabel
    {
      get { return Labels.Find(label => label.Id == CurrentLabelId); }
    }


    private LabelListModel()
    {
      D.Func();

      Labels = new MLabelList();
      // -1 means no label is selected.
      CurrentLabelId = -1;

      Model.Instance.DataUpdated += OnModelDataUpdated;
      RecentModel.Instance.RecentsUpdated += OnRecentsUpdated;
    }

    public bool AddLabel(string name, string color, bool isPinToTop)
    {
      D.Func();
      // AddLabel has no result of its own, so the lambda returns true to give the transaction a
      // bool; EmptyTrash and RestoreTemplates do the same.
      return Model.Instance.ExecuteTransaction(() =>
      {
        Model.Instance.AddLabel(name, color, isPinToTop);
        return true;
      });
    }

    public bool DeleteCurrentLabel()
    {
      D.Func();
      // The lambda reads CurrentLabelId when the transaction runs it; rename, color and pin work
      // the same way.
      return Model.Instance.ExecuteTransaction(() => Model.Instance.DeleteLabel(CurrentLabelId));
    }

    public bool RenameCurrentLabel(string name)
    {
      D.Func();
      return Model.Instance.ExecuteTransaction(() => Model.Instance.RenameLabel(CurrentLabelId, name));
    }

    public bool SetCurrentLabelColor(string color)
    {
      D.Func();
      return Model.Instance.ExecuteTransaction(() => Model.Instance.SetLabelColor(CurrentLabelId, color));
    }

    public bool PinCurrentLabelToTop(bool isPinToTop)
    {
      D.Func();
      return Model.Instance.ExecuteTransaction(() => Model.Instance.PinLabelToTop(CurrentLabelId, isPinToTop));
    }

    public bool EmptyTrash()
    {
      D.Func();
      return Model.Instance.ExecuteTransaction(() =>
      {
        Model.Instance.EmptyTrash();
        return true;
      });
    }

    public bool RestoreTemplates()
    {
      D.Func();
      return Model.Instance.ExecuteTransaction(() =>
      {
        Model.Instance.RestoreTemplates();
        return true;
      });
    }

    public void SetCurrentLabelId(int labelId)
    {
      D.Func(labelId);

      // Unknown ids and a repeat selection of the current label are ignored, so settings are saved
      // and listeners notified only on a real change.
      if (Labels.Find(label => label.Id == labelId) == null || CurrentLabelId == labelId)
        return;

      CurrentLabelId = labelId;
      Settings.Default.LastUsedLabel = labelId;
      Settings.Default.Save();
      ObservableUtils.NotifyUpdateSync(CurrentLabelUpdated);
    }
    private void UpdateLabels()
    {
      D.Func();

      var newLabels = new MLabelList();

      // If the new list equals the old one item by item, nothing changes and no event is raised.
      // MLabel.Equals compares id, name, color and card count, so a changed count counts as a
      // difference.
      if (Labels.SequenceEqual(newLabels))
        return;


      // lets remember position of current label in list
      var currentLabelIndex = Labels.FindIndex(label => label.Id == CurrentLabelId);

      // lets update list
      Labels = newLabels;

      // Set inside the branch below and checked after DataUpdated, so selection listeners hear
      // about the change only when the selected id vanished.
      bool isCurrentLabelWasDeleted = false;

      // if current label was deleted
      if (Labels.Find(label => label.Id == CurrentLabelId) == null)
      {
        isCurrentLabelWasDeleted = true;


        // lets select label in position currentLabelIndex or last available if current was last
        if (currentLabelIndex >= Labels.Count)
        {
          // Example: the selected label sat last at index 4 of five and is gone, leaving four;
          // index 4 is clamped to 3, the new last label.
          currentLabelIndex = Labels.Count - 1;
        }

        // if selection available
        if (currentLabelIndex >= 0 && currentLabelIndex < Labels.Count)
        {
          // An empty list leaves the index out of range and the selection falls back to -1.
          CurrentLabelId = Labels.ElementAt(currentLabelIndex).Id;
        }
        else
        {
          // otherwise deselect label
          CurrentLabelId = -1;
        }

        // save setting
        Settings.Default.LastUsedLabel = CurrentLabelId;
        Settings.Default.Save();
      }

      // notify about change
      ObservableUtils.NotifyUpdateSync(DataUpdated);

      // if current label was deleted notify about that
      if (isCurrentLabelWasDeleted)
      {
        // Raised after DataUpdated, so listeners see the new list before the new selection.
        ObservableUtils.NotifyUpdateSync(CurrentLabelUpdated);
      }
    }

    /// <summary>
    /// isSimulated is not used; every model update triggers a rebuild.
    /// </summary>
    private void OnModelDataUpdated(bool isSimulated)
    {
      D.Func();
      UpdateLabels();
    }

    private void OnRecentsUpdated()
    {
      D.Func();
      UpdateLabels();
    }

    static readonly Lazy<LabelListModel> lazy = new Lazy<LabelListModel>(() => new LabelListModel());
  }
}
