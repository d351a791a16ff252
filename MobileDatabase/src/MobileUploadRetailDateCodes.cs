/*
 * Keeps retail date codes keyed by customer and item, one per pair, replacing in place and
 * journaling "@z" before storing. The per-customer count and sequence scan the list. The sequence
 * is lazy and sees the list as it is when enumerated.
 */
using System.Collections.Generic;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<RetailDateCode> _RecordedRetailDateCodes = new List<RetailDateCode>();

    public IEnumerable<RetailDateCode> RecordedRetailDateCodes { get { return _RecordedRetailDateCodes; } }
    public int NbrRecordedRetailDatecodes { get { return _RecordedRetailDateCodes.Count; } }

    public void AddOrReplaceMobileRetailDateCode(RetailDateCode retailDateCode)
    {
      AppendAndBackupRetailDateCode(retailDateCode);
      AddOrReplaceMobileRetailDateCodeCore(retailDateCode);
    }
    private void AddOrReplaceMobileRetailDateCodeCore(RetailDateCode retailDateCode)
    {
      for (var i = 0; i < _RecordedRetailDateCodes.Count; i++)
      {
        if ((_RecordedRetailDateCodes[i].CusNid == retailDateCode.CusNid)
          && (_RecordedRetailDateCodes[i].ItemNid == retailDateCode.ItemNid))
        {
          _RecordedRetailDateCodes[i] = retailDateCode;
          return;
        }
      }
      _RecordedRetailDateCodes.Add(retailDateCode);
    }
    /// <summary>
    /// Counts at most one date code per item for the customer, since each pair is stored once.
    /// </summary>
    public int GetNumberOfRetailDateCodesForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var p in _RecordedRetailDateCodes)
      {
        if (p.CusNid == cusNid)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }
    public IEnumerable<RetailDateCode> GetRetailDateCodesForCustomer(int cusNid)
    {
      foreach (var p in _RecordedRetailDateCodes)
      {
        if (p.CusNid == cusNid)
        {
          yield return p;
        }
      }
    }
  }
}
