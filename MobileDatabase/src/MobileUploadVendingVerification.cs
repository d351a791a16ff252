/*
 * Keeps one vending setup verification per EquipNid. Each add is journaled as "@I" first and then
 * replaces the entry for that equipment in place or is appended. The lookup returns the entry for
 * the equipment, or null.
 */
using System.Collections.Generic;
using sollevik.VendLib;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<VendSetupVerification> _VendSetupVerificationEntries = new List<VendSetupVerification>();

    public IEnumerable<VendSetupVerification> VendSetupVerificationEntries { get { return _VendSetupVerificationEntries; } }
    public int NbrOfVendSetupVerificationEntries { get { return _VendSetupVerificationEntries.Count; } }

    public void AddVendSetupVerificationEntry(VendSetupVerification entry)
    {
      AppendAndBackupVendSetupVerificationEntry(entry);

      for (int i = 0; i < _VendSetupVerificationEntries.Count; i++ )
      {
        if (_VendSetupVerificationEntries[i].EquipNid == entry.EquipNid)
        {
          _VendSetupVerificationEntries[i] = entry;
          return;
        }
      }

      _VendSetupVerificationEntries.Add(entry);
    }

    public VendSetupVerification GetVendSetupVerification(int EquipNid)
    {
      foreach (var vendEntry in _VendSetupVerificationEntries)
      {
        if (vendEntry.EquipNid == EquipNid)
        {
          return vendEntry;
        }
      }
      return null;
    }
  }
}
