/*
 * Keeps in-memory dictionaries of labels, cards, ghosts and records keyed by id, mirroring the
 * items of an XDatabase. Populate rebuilds all four maps from the database. Each Put method writes
 * an item to both the database and the matching map, first removing the id from every map and from
 * the database, so after a Put the id belongs only to the new item. Deleting a label or card keeps
 * its id in use by replacing the item with a ghost that has the same id.
 */
using System.Collections.Generic;

namespace TallaTec.Models
{
  public class DatabaseAdapter
  {
    /// <summary>
    /// These are plain views over the dictionary values, with no sorting applied.
    /// </summary>
    public IEnumerable<XLabel> Labels => _labels.Values;
    public IEnumerable<XCard> Cards => _cards.Values;
    public IEnumerable<XRecord> Records => _records.Values;

    public DatabaseAdapter()
    {
      D.Func();
      _labels = new Dictionary<int, XLabel>();
      _cards = new Dictionary<int, XCard>();
      _ghosts = new Dictionary<int, XGhost>();
      _records = new Dictionary<int, XRecord>();
    }

    /// <summary>
    /// Each map is cleared just before it is refilled from the database items of its own type, so
    /// ids no longer in the database disappear from the adapter.
    /// </summary>
    public void Populate(XDatabase database)
    {
      D.Func();
      _labels.Clear();
      foreach (var item in database.GetItems("label"))
      {
        var label = new XLabel(item.Element);
        _labels.Put(label.Id, label);
      }

      _cards.Clear();
      foreach (var item in database.GetItems("card"))
      {
        var card = new XCard(item.Element);
        _cards.Put(card.Id, card);
      }

      _ghosts.Clear();
      foreach (var item in database.GetItems("ghost"))
      {
        var ghost = new XGhost(item.Element);
        _ghosts.Put(ghost.Id, ghost);
      }

      _records.Clear();
      foreach (var item in database.GetItems("record"))
      {
        var record = new XRecord(item.Element);
        _records.Put(record.Id, record);
      }
    }

    public XCard GetCard(int cardId)
    {
      // Returns null rather than throwing when the id is unknown; GetLabel and GetRecord follow
      // the same rule.
      return _cards.TryGetValue(cardId, out var card) ? card : null;
    }

    public XLabel GetLabel(int labelId)
    {
      return _labels.TryGetValue(labelId, out var label) ? label : null;
    }

    public XRecord GetRecord(int recordId)
    {
      return _records.TryGetValue(recordId, out var record) ? record : null;
    }

    /// <summary>
    /// Ghost ids count as used, so an id freed by DeleteLabel or DeleteCard is not handed out again
    /// while its ghost remains.
    /// </summary>
    public bool IsIdUsed(int id)
    {
      return _labels.ContainsKey(id) || _cards.ContainsKey(id) ||
             _ghosts.ContainsKey(id) || _records.ContainsKey(id);
    }

    public void PutLabel(XDatabase database, XLabel label)
    {
      D.Func(label.Id);

      // Removing first clears the id from every map, so the Add below cannot hit a duplicate key
      // and a label replaces whatever item held that id.
      RemoveItem(database, label.Id);
      database.AddItem(label);
      _labels.Add(label.Id, label);
    }

    private void RemoveItem(XDatabase database, int itemId)
    {
      _cards.Remove(itemId);
      _labels.Remove(itemId);
      _ghosts.Remove(itemId);
      _records.Remove(itemId);

      database.DeleteItem(itemId);
    }

    /// <summary>
    /// Returns false without touching anything when the id is not a known label; otherwise the
    /// label becomes a ghost with the same id.
    /// </summary>
    public bool DeleteLabel(XDatabase database, int labelId)
    {
      D.Func(labelId);
      if (_labels.ContainsKey(labelId))
      {
        AddGhost(database, labelId);
        return true;
      }

      return false;
    }

    private void AddGhost(XDatabase database, int ghostId)
    {
      // Only the id is set on the ghost.
      var ghost = new XGhost.Builder().SetId(ghostId).Build();
      PutGhost(database, ghost);
    }

    /// <summary>
    /// Uses the same remove-then-add order as PutLabel, so an id moved into the ghost map leaves
    /// every other map and the database.
    /// </summary>
    private void PutGhost(XDatabase database, XGhost ghost)
    {
      D.Func(ghost.Id);
      RemoveItem(database, ghost.Id);

      database.AddItem(ghost);
      _ghosts.Add(ghost.Id, ghost);
    }

    public void PutCard(XDatabase database, XCard card)
    {
      D.Func(card.Id);
      RemoveItem(database, card.Id);

      database.AddItem(card);
      _cards.Add(card.Id, card);
    }

    public bool DeleteCard(XDatabase database, int cardId)
    {
      D.Func(cardId);
      if (_cards.ContainsKey(cardId))
      {
        AddGhost(database, cardId);
        return true;
      }

      return false;
    }

    public void PutRecord(XDatabase database, XRecord record)
    {
      D.Func(record.Id);
      RemoveItem(database, record.Id);

      database.AddItem(record);
      _records.Add(record.Id, record);
    }

    private Dictionary<int, XLabel> _labels;
    private Dictionary<int, XCard> _cards;
    private Dictionary<int, XGhost> _ghosts;
    private Dictionary<int, XRecord> _records;
  }
}
