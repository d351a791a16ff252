/*
 * Keeps retail price overrides keyed by customer and item, one per pair. An override for an
 * existing pair replaces it in place; otherwise it is appended. Each public add journals the
 * override as "@y" before memory changes, and the loader replays through the Core method.
 */
using System.Collections.Generic;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<RetailPriceOverride> _RecordedRetailPriceOverrides = new List<RetailPriceOverride>();

    public IEnumerable<RetailPriceOverride> RecordedRetailPriceOverrides { get { return _RecordedRetailPriceOverrides; } }
    public int NbrRecordedRetailPriceOverrides { get { return _RecordedRetailPriceOverrides.Count; } }

    public void AddOrReplaceMobileRetailPriceOverride(RetailPriceOverride RetailPriceOverride)
    {
      AppendAndBackupRetailPriceOverride(RetailPriceOverride);
      AddOrReplaceMobileRetailPriceOverrideCore(RetailPriceOverride);
    }
    private void AddOrReplaceMobileRetailPriceOverrideCore(RetailPriceOverride RetailPriceOverride)
    {
      for (var i = 0; i < _RecordedRetailPriceOverrides.Count; i++)
      {
        if ((_RecordedRetailPriceOverrides[i].CusNid == RetailPriceOverride.CusNid)
          && (_RecordedRetailPriceOverrides[i].ItemNid == RetailPriceOverride.ItemNid))
        {
          _RecordedRetailPriceOverrides[i] = RetailPriceOverride;
          return;
        }
      }
      _RecordedRetailPriceOverrides.Add(RetailPriceOverride);
    }
    /// <summary>
    /// Counts the customer's overrides, which is the number of items with an override, since each
    /// pair is stored once.
    /// </summary>
    public int GetNumberOfRetailPriceOverridesForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var p in _RecordedRetailPriceOverrides)
      {
        if (p.CusNid == cusNid)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }
    public IEnumerable<RetailPriceOverride> GetRetailPriceOverridesForCustomer(int cusNid)
    {
      foreach (var p in _RecordedRetailPriceOverrides)
      {
        if (p.CusNid == cusNid)
        {
          yield return p;
        }
      }
    }
  }
}
