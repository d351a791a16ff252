/*
 * Keeps at most one order request delta per RequestLineNid. A delta with status DeletedByUser
 * removes that line's delta and is journaled as "@@b!!" plus the number. Any other delta replaces
 * by number and is journaled whole. In both cases memory changes before the journal line is
 * written.
 */
using System.Collections.Generic;
using sollevik;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private Dictionary<int, RequestDelta> _orderRequestDeltas = new Dictionary<int, RequestDelta>();

    public int NbrOrderRequestDeltasToUpload { get { return _orderRequestDeltas.Count; } }
    public IEnumerable<RequestDelta> OrderRequestDeltas { get { return _orderRequestDeltas.Values; } }

    public void AddOrReplaceMobileOrderRequestDelta(RequestDelta requestDelta)
    {
      if (requestDelta.Status == eOrderRequestStatus.DeletedByUser)
      {
        RemoveMobileOrderRequestDeltaCore(requestDelta.RequestLineNid);
        AppendAndBackupRequestDeltaRemoval(requestDelta);
      }
      else
      {
        AddOrReplaceMobileOrderRequestDeltaCore(requestDelta);
        AppendAndBackupRequestDelta(requestDelta);
      }
    }
    private void AddOrReplaceMobileOrderRequestDeltaCore(RequestDelta requestDelta)
    {
      _orderRequestDeltas[requestDelta.RequestLineNid] = requestDelta;
    }
    private void RemoveMobileOrderRequestDeltaCore(int requestLineNid)
    {
      _orderRequestDeltas.Remove(requestLineNid);
    }
  }
}
