/*
 * Decides, for each order in a mobile upload, whether it can be uploaded and, if not, gives a
 * localized reason; a null reason means it can be uploaded. Orders from prior uploads never get a
 * reason. Orders in the current upload are checked only while that upload is Open and the order is
 * not a vending replenishment. GetHoldReason applies its checks in a fixed order and returns the
 * first failure it finds. It looks at void status, then holds, then app and order-type exemptions,
 * then delivery finalization for the order and its customer, and finally the OrderGauntlet result.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase {
  public class OrderUploadability : UploadabilityInfo.UnfinishedItem {
    public eMobileUploadStatus UploadStatus { get; private set; }
    public OrderBlob Order { get; private set; }
    public bool IsWorkInProcess { get; private set; }
    public string WorkInProcessReason { get; private set; }

    public override string GetTitle(MobileCache cache) {
      return eoLocale.Translated(string.Format("Order #{0} for {1}", this.Order.OrderNumber, cache.GetCusRecName(this.Order.ToCusNid)));
    }

    public override string GetSubtitle(MobileCache cache) {
      return this.WorkInProcessReason;
    }

    public OrderUploadability(eMobileUploadStatus uploadStatus, OrderBlob orderBlob, string workInProcessReason) {
      UploadStatus = uploadStatus;
      Order = orderBlob;
      // The work-in-process flag is derived from the reason, so the two can never disagree.
      IsWorkInProcess = workInProcessReason != null;
      WorkInProcessReason = workInProcessReason;
    }

    public static IEnumerable<OrderUploadability> GetUploadabilityEntries(MobileCache mobileCache, MobileUpload mobileUpload,
        bool isMerchandiserApp, bool isDeliveryApp) {
      // Passes ignoreHeldStatus as false, so held orders are reported.
      return GetUploadabilityEntries(mobileCache, mobileUpload, isMerchandiserApp, isDeliveryApp, false);
    }

    public static IEnumerable<OrderUploadability> GetUploadabilityEntriesFromPriorMobileUploads(MobileCache mobileCache) {
      foreach (MobileUpload prior in mobileCache.PriorMobileUploads) {
        foreach (OrderBlob orderBlob in prior.Orders) {
          // Orders already in prior uploads are passed through with a null reason.
          yield return new OrderUploadability(prior.UploadStatus, orderBlob, null);
        }
      }
    }

    public static IEnumerable<OrderUploadability> GetUploadabilityEntriesFromCurrentMobileUpload(MobileCache mobileCache,
        bool isMerchandiserApp, bool isDeliveryApp, bool ignoreHeldStatus) {
      return GetUploadabilityEntries(mobileCache, mobileCache.MobileUpload, isMerchandiserApp, isDeliveryApp, ignoreHeldStatus);
    }

    public static IEnumerable<OrderUploadability> GetUploadabilityEntries(MobileCache mobileCache, MobileUpload upload,
        bool isMerchandiserApp, bool isDeliveryApp, bool ignoreHeldStatus) {
      foreach (OrderBlob orderBlob in upload.Orders) {
        string holdReason = null;

        // Vending replenishment orders are never held, whatever the upload's status.
        if (orderBlob.IsVendingReplenishment) {
          holdReason = null;
        }

        else if (upload.UploadStatus == eMobileUploadStatus.Open) {
          // Only an Open upload is evaluated; orders in an upload with any other status keep a
          // null reason.
          holdReason = GetHoldReason(mobileCache, orderBlob, isMerchandiserApp, isDeliveryApp, ignoreHeldStatus);
        }

        yield return new OrderUploadability(upload.UploadStatus, orderBlob, holdReason);
      }
    }

    public static string GetHoldReason(MobileCache mobileCache, OrderBlob orderBlob,
        bool isMerchandiserApp, bool isDeliveryApp, bool ignoreHeldStatus) {

      // A voided order returns null before any other check runs.
      if (orderBlob.IsVoided)
        return null;

      string cusName = mobileCache.GetCusRecName(orderBlob.ToCusNid);
      int ordNum = orderBlob.OrderNumber;
      string prefixCus = string.Format("{0}: ", cusName);
      // prefixOrder names the order and is used for order-level problems; prefixCus names only the
      // customer and is used for customer-level problems.
      string prefixOrder = eoLocale.Format("{0} Order #{1}: ", cusName, ordNum);

      // A hold outranks every later check unless ignoreHeldStatus is set. An automatic hold and a
      // manual hold produce different messages.
      if (!ignoreHeldStatus && orderBlob.HeldStatus) {
        if (!orderBlob.ManualHold)
          return prefixOrder + eoLocale.Format("order has an automatic hold");

        return prefixOrder + eoLocale.Format("you have placed a hold on this order");
      }

      // The merchandiser app skips all remaining checks. Outside the delivery app, hotshot order
      // types skip them too; in the delivery app, hotshot orders continue to the checks below.
      if (isMerchandiserApp || (!isDeliveryApp && mobileCache.MobileDownload.OrderType(orderBlob.OrderTypeNid).IsHotshotFlag))
        return null;

      // If it is an in-market swap or it is a delivery order, we want to check for an incomplete
      // delivery order and return that value first if it exists. Otherwise, we would not warn the
      // user if they pulled a page up in the middle of counting.

      bool isInMarketSwap = mobileCache.MobileDownload.HandheldRecord.IsInMarketOrderType(orderBlob.OrderTypeNid);

      // In the delivery app, presell orders skip the finalization check unless the order type is
      // an in-market swap.
      if ((isDeliveryApp && !orderBlob.IsPresell) || isInMarketSwap) {
        string bgMissingMessage = isInMarketSwap ? eoLocale.GetText("the in-market swap is not finalized") : eoLocale.GetText("the delivery stop is not finalized");

        // If this order itself is not finalized, it is reported before the customer's other orders
        // are searched.
        if (!DeliveryOrderCanBeUploaded(orderBlob))
          return prefixOrder + bgMissingMessage;

        // In the off-chance that there is still a background update missing, we check to see
        // that there isn't an unfinished background update on the customer.
        var cusBackgroundNotUploadableOrder = mobileCache.GetAllDownloadedAndUploadedOrders(orderBlob.ToCusNid)
                                                         .FirstOrDefault((o) => !DeliveryOrderCanBeUploaded(o));

        if (cusBackgroundNotUploadableOrder != null) {
          // The prefix is rebuilt so the message names the blocking order, not the order being
          // evaluated.
          prefixOrder = eoLocale.Format("{0} Order #{1}: ", cusName, cusBackgroundNotUploadableOrder.OrderNumber);

          return prefixOrder + bgMissingMessage;
        }
      }

      // Every order that reaches this point gets a full gauntlet run, and its issue code picks the
      // message.
      OrderGauntlet og = new OrderGauntlet(mobileCache, orderBlob, null);
      var orderError = og.Run();
      switch (orderError) {
        case OrderGauntlet.eIssue.Ok:
          return null;
        case OrderGauntlet.eIssue.RequiresPoNumber:
          return prefixOrder + eoLocale.Translated("order needs a PO number");
        case OrderGauntlet.eIssue.NeedsCuts:
          return prefixOrder + eoLocale.Translated("order has overcommitted items");
        case OrderGauntlet.eIssue.SwapOrderWithNonZeroBalance:
          return prefixOrder + eoLocale.Translated("swap order has a non-zero balance");
        case OrderGauntlet.eIssue.InvalidCloseDateQuantities:
          return prefixOrder + eoLocale.Translated("a close date quantity is inconsistent with the quantity ordered on order");
        case OrderGauntlet.eIssue.MissingMinimumQuantity:
          return prefixOrder + eoLocale.Translated("order does not meet the minimum order quantity");
        case OrderGauntlet.eIssue.SalesBalancingFault:
          return prefixOrder + eoLocale.Translated("order exceeds sales balancing rules");
        case OrderGauntlet.eIssue.ExceededCreditLimit:
          // Credit limit, ad alerts and surveys are customer-level issues, so they use the
          // customer prefix.
          return prefixCus + eoLocale.Translated("customer exceeds their hard-credit-limit");
        case OrderGauntlet.eIssue.AdAlertsRequireCompliance:
          return prefixCus + eoLocale.Translated("customer has ad-alerts that must be confirmed");
        case OrderGauntlet.eIssue.NeedsUxSurveysAnswered:
          return prefixCus + eoLocale.Translated("customer has a mandatory survey that must be completed");
        default:
          // Any issue value without a case here throws, so new gauntlet issues must be mapped.
          throw new System.Exception("Unexpected value: " + orderError);
      }
    }

    /// <summary>
    /// Returns true if the order is delivered, voided, presell, or pushed off to a strictly later
    /// day. For example, an undelivered, non-presell order whose push-off date is today returns
    /// false.
    /// </summary>
    internal static bool DeliveryOrderCanBeUploaded(OrderBlob order) {
      return order.IsDelivered ||
             order.IsVoided ||
             order.PushOffDate > ShortDate.Today ||
             order.IsPresell;
    }
  }
}
