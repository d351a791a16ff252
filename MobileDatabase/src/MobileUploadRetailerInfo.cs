/*
 * Keeps one RetailerInfo per customer. A new one for a customer already present is merged into the
 * stored object with ModifyWith rather than replacing it. Each add is journaled as "@N".
 * AddOrReplaceRetailerLists wraps a set of retailer lists in a RetailerInfo for the first list's
 * customer.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using sollevik;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private Dictionary<int, RetailerInfo> _RetailerInfos = new Dictionary<int, RetailerInfo>();

    public IEnumerable<RetailerInfo> RetailerInfos { get { return _RetailerInfos.Values; } }
    public int NbrRetailerInfos { get { return _RetailerInfos.Count; } }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
    public RetailerInfo GetRetailerInfoForCustomer(int cusNid)
    {
      if (_RetailerInfos.ContainsKey(cusNid))
      {
        return _RetailerInfos[cusNid];
      }
      return null;
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
    internal void AddOrReplaceRetailerLists(params RetailerList[] RetailerLists)
    {
      // An empty call does nothing, and all the lists are attached to the customer of the first
      // one.
      if (!RetailerLists.Any())
      {
        return;
      }
      var rt = new RetailerInfo(RetailerLists[0].CusNid);
      rt.AddRetailerLists(RetailerLists);
      AddOrReplaceRetailerInfo(rt);
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
    public void AddOrReplaceRetailerInfo(RetailerInfo retailerInfo)
    {
      AppendAndBackupRetailerInfo(retailerInfo);
      AddOrReplaceRetailerInfoCore(retailerInfo);
    }

    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
    private void AddOrReplaceRetailerInfoCore(RetailerInfo newRetailerInfo)
    {
      if (_RetailerInfos.ContainsKey(newRetailerInfo.CusNid))
      {
        // The stored object stays and is changed by ModifyWith, so references handed out earlier
        // see the merge.
        _RetailerInfos[newRetailerInfo.CusNid].ModifyWith(newRetailerInfo);
        return;
      }
      _RetailerInfos[newRetailerInfo.CusNid] = newRetailerInfo;
    }

    public void RemoveAllDuplicatesInRetailerLists()
    {
    }
  }
}
