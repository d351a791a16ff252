/*
 * Builds one uploadability entry for each order request delta in an upload and ties it to the
 * order entry that fulfills it. A delta's work-in-process reason is the one already worked out for
 * its fulfilling order, so the order entries must be computed first and passed in.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase {
  internal class MobileOrderRequestDeltaUploadability : UploadabilityInfo.UnfinishedItem {
    public RequestDelta RequestDelta { get; set; }
    private OrderUploadability FulfillingOrder;
    public bool IsWorkInProcess { get; set; }
    public string WorkInProcessReason { get; set; }

    public override string GetTitle(MobileCache cache) {
      // A null fulfilling order means the delta's fulfilling order number was zero or negative.
      if (FulfillingOrder == null)
        return eoLocale.Translated("Missing order");

      return eoLocale.Translated(string.Format("Order request for {0}", cache.GetCusRecName(FulfillingOrder.Order.ToCusNid)));
    }

    public override string GetSubtitle(MobileCache cache) {
      return WorkInProcessReason;
    }

    public static IEnumerable<MobileOrderRequestDeltaUploadability> GetUploadabilityEntries(MobileCache mobileCache,
        MobileUpload mobileUpload, IEnumerable<OrderUploadability> orderUploadability) {

      // ToDictionary throws if two supplied entries share an order number.
      var orderUploadabilityLookup = orderUploadability.ToDictionary(x => x.Order.OrderNumber);

      foreach (RequestDelta requestDelta in mobileUpload.OrderRequestDeltas) {
        string problem = null;
        OrderUploadability fulfillingOrder = null;

        // Only a positive number links a delta to an order; otherwise the delta gets no reason and
        // is not work in process.
        if (requestDelta.FulfillingOrderNumber > 0) {
          // The indexer throws if the fulfilling order number is not among the supplied entries.
          fulfillingOrder = orderUploadabilityLookup[requestDelta.FulfillingOrderNumber];
          problem = fulfillingOrder.WorkInProcessReason;
        }

        yield return new MobileOrderRequestDeltaUploadability {
          RequestDelta = requestDelta,
          FulfillingOrder = fulfillingOrder,
          IsWorkInProcess = problem != null,
          WorkInProcessReason = problem,
        };
      }
    }
  }
}
