/*
 * Keeps sample requests, one per customer when added through AddOrReplaceSampleRequest. That
 * method removes the customer's earlier request and journals "@t!!cusNid" before the new "@t"
 * line. Cancellation journals only when a request existed. RemoveSampleRequestCore replays removal
 * lines during loading.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private System.Collections.Generic.List<SampleRequest> _RecordedSampleRequests = new System.Collections.Generic.List<SampleRequest>();
    public IEnumerable<SampleRequest> RecordedSampleRequests { get { return _RecordedSampleRequests; } }

    public int NbrSampleRequests { get { return _RecordedSampleRequests.Count; } }
    /// <summary>
    /// Returns the first request for the customer, or null.
    /// </summary>
    public SampleRequest GetSampleRequestForCustomer(int cusNid)
    {
      foreach (var s in _RecordedSampleRequests)
      {
        if (s.CusNid == cusNid)
        {
          return s;
        }
      }
      return null;
    }
    public void CancelSampleRequestForCustomer(int cusNid)
    {
      if (GetSampleRequestForCustomer(cusNid) != null)
      {
        var arrayNum = -1;
        for (int i = 0; i < _RecordedSampleRequests.Count; i++)
        {
          var req = _RecordedSampleRequests[i];
          if (req.CusNid == cusNid)
          {
            arrayNum = i;
            break;
          }
        }
        if (arrayNum != -1)
        {
          _RecordedSampleRequests.RemoveAt(arrayNum);
        }
        AppendAndBackupSampleRequestRemoval(cusNid);
      }
    }
    public void AddOrReplaceSampleRequest(SampleRequest sampleRequest)
    {
      if (GetSampleRequestForCustomer(sampleRequest.CusNid) != null)
      {
        var arrayNum = -1;
        for (int i = 0; i < _RecordedSampleRequests.Count; i++)
        {
          var req = _RecordedSampleRequests[i];
          if (sampleRequest.CusNid == req.CusNid)
          {
            arrayNum = i;
            break;
          }
        }
        if (arrayNum != -1)
        {
          _RecordedSampleRequests.RemoveAt(arrayNum);
          AppendAndBackupSampleRequestRemoval(sampleRequest.CusNid);
        }
      }
      AppendAndBackupSampleRequest(sampleRequest);
      _RecordedSampleRequests.Add(sampleRequest);
    }
    /// <summary>
    /// Drops every request of the customer by building a filtered list.
    /// </summary>
    private void RemoveSampleRequestCore(int cusNid)
    {
      var newSampleRequests = new List<SampleRequest>(_RecordedSampleRequests.Count - 1);
      foreach (var request in _RecordedSampleRequests)
      {
        if (request.CusNid != cusNid)
        {
          newSampleRequests.Add(request);
        }
      }
      _RecordedSampleRequests = newSampleRequests;
    }
  }
}
