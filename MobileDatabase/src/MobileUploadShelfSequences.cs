/*
 * Keeps one modified shelf sequence per customer, replacing in place on a repeat and journaling
 * "@d" before storing. HasShelfSequence and GetShelfSequence scan the list for the customer.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private System.Collections.Generic.List<MobileShelfSequence> _ModifiedShelfSequences = new System.Collections.Generic.List<MobileShelfSequence>();

    public IEnumerable<MobileShelfSequence> ModifiedShelfSequences { get { return _ModifiedShelfSequences; } }
    public int NbrModifiedShelfSequences { get { return _ModifiedShelfSequences.Count; } }

    public bool HasShelfSequence(int CusNid)
    {
      {
        foreach (var MobileShelfSequence in ModifiedShelfSequences)
        {
          if (MobileShelfSequence.CusNid == CusNid)
          {
            return true;
          }
        }
        return false;
      }
    }

    public MobileShelfSequence GetShelfSequence(int cusNid)
    {
      foreach (var MobileShelfSequence in ModifiedShelfSequences)
      {
        if (MobileShelfSequence.CusNid == cusNid)
        {
          return MobileShelfSequence;
        }
      }
      return null;
    }
    public void AddOrReplaceShelfSequence(MobileShelfSequence ShelfSequence)
    {
      AppendAndBackupShelfSequence(ShelfSequence);
      AddOrReplaceShelfSequenceCore(ShelfSequence);
    }
    private void AddOrReplaceShelfSequenceCore(MobileShelfSequence ShelfSequence)
    {
      for (int i = 0; i < _ModifiedShelfSequences.Count; i++)
      {
        if (_ModifiedShelfSequences[i].CusNid == ShelfSequence.CusNid)
        {
          _ModifiedShelfSequences[i] = ShelfSequence;
          return;
        }
      }
      _ModifiedShelfSequences.Add(ShelfSequence);
    }
  }
}
