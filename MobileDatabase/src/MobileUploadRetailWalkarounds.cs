/*
 * Keeps walkarounds keyed by WalkaroundKey and journals each one as "@@a". A walkaround with no
 * counts and no restocks removes its key instead of being stored, both live and on replay.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private Dictionary<int, Walkaround> _Walkarounds = new Dictionary<int, Walkaround>();

    public IEnumerable<Walkaround> Walkarounds { get { return _Walkarounds.Values; } }
    public int NbrWalkarounds { get { return _Walkarounds.Count; } }
    
    public void AddOrReplaceWalkaround(Walkaround Walkaround)
    {
      AppendAndBackupWalkaround(Walkaround);
      AddOrReplaceWalkaroundCore(Walkaround);
    }

    private void AddOrReplaceWalkaroundCore(Walkaround Walkaround)
    {
      if (!Walkaround.Counts.Any() && !Walkaround.Restocks.Any())
      {
        // Total Delete
        _Walkarounds.Remove(Walkaround.WalkaroundKey);
      }
      else
      {
        _Walkarounds[Walkaround.WalkaroundKey] = Walkaround;
      }
    }
    
    /// <summary>
    /// Rebuilds the dictionary without the customer's walkarounds.
    /// </summary>
    public void RemoveWalkaroundForCustomer(int CusNid)
    {
      var newWorkarounds = _Walkarounds.Where(x => !(x.Value.CusNid == CusNid));
      _Walkarounds = newWorkarounds.ToDictionary(x => x.Key, x => x.Value);
    }
  }
}
