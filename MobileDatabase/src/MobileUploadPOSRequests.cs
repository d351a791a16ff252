/*
 * Keeps POS requests, one per customer when added through AddPOSRequest. That method removes the
 * customer's earlier request and journals "@u!!cusNid" before the new "@u" line. Cancellation
 * journals only when a request existed. RemovePOSRequestCore replays removal lines during loading.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<POSRequest> _RecordedPOSRequests = new List<POSRequest>();

    public IEnumerable<POSRequest> RecordedPOSRequests { get { return _RecordedPOSRequests; } }
    public int NbrPOSRequests { get { return _RecordedPOSRequests.Count; } }

    /// <summary>
    /// Returns the first request for the customer, or null.
    /// </summary>
    public POSRequest GetPOSRequestForCustomer(int cusNid)
    {
      foreach (var p in _RecordedPOSRequests)
      {
        if (p.CusNid == cusNid)
        {
          return p;
        }
      }
      return null;
    }

    public void CancelPOSRequestForCustomer(int cusNid)
    {
      if (GetPOSRequestForCustomer(cusNid) != null)
      {
        var arrayNum = -1;
        for (int i = 0; i < _RecordedPOSRequests.Count; i++)
        {
          var req = _RecordedPOSRequests[i];
          if (req.CusNid == cusNid)
          {
            arrayNum = i;
            break;
          }
        }
        if (arrayNum != -1)
        {
          _RecordedPOSRequests.RemoveAt(arrayNum);
        }
        AppendAndBackupPOSRequestRemoval(cusNid);
      }
    }

    public void AddPOSRequest(POSRequest posRequest)
    {
      if (GetPOSRequestForCustomer(posRequest.CusNid) != null)
      {
        var arrayNum = -1;
        for (int i = 0; i < _RecordedPOSRequests.Count; i++)
        {
          var req = _RecordedPOSRequests[i];
          if (posRequest.CusNid == req.CusNid)
          {
            arrayNum = i;
            break;
          }
        }
        if (arrayNum != -1)
        {
          _RecordedPOSRequests.RemoveAt(arrayNum);
          AppendAndBackupPOSRequestRemoval(posRequest.CusNid);
        }
      }
      AppendAndBackupPOSRequest(posRequest);
      _RecordedPOSRequests.Add(posRequest);
    }
    /// <summary>
    /// Drops every request of the customer by building a filtered list.
    /// </summary>
    private void RemovePOSRequestCore(int cusNid)
    {
      var allRequests = new List<POSRequest>(_RecordedPOSRequests.Count - 1);
      foreach (var request in _RecordedPOSRequests)
      {
        if (request.CusNid != cusNid)
        {
          allRequests.Add(request);
        }
      }
      _RecordedPOSRequests = allRequests;
    }
  }
}
