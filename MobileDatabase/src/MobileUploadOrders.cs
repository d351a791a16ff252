/*
 * Keeps order blobs keyed by OrderNumber. Adds, replacements and removals run under a lock on the
 * dictionary and are journaled as "@a" lines. Orders are stored with their blob text, and queries
 * that need full orders parse that text again through MobileOrderParser. The overcommitment query
 * runs the order gauntlet's auto-cut on each order.
 */
using System;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private System.Collections.Generic.Dictionary<int, OrderBlob> _Orders = new System.Collections.Generic.Dictionary<int, OrderBlob>();

    public System.Collections.Generic.IEnumerable<OrderBlob> Orders { get { return _Orders.Values; } }

    public int NbrOrders { get { return _Orders.Count; } }
    /// <summary>
    /// Two orders with three and two lines give 5.
    /// </summary>
    public int NbrOrderLines { get { return Orders.SelectMany(x => x.Lines).Count(); } }

    /// <summary>
    /// The lines of this upload's orders that the order gauntlet's auto-cut finds overcommitted,
    /// with the quantity it would cut; worked out anew on each enumeration.
    /// </summary>
    public System.Collections.Generic.IEnumerable<MobileCache.OvercommittedQuantityInfo> OvercommittedQtyInfos
    {
      get
      {
        foreach (OrderBlob orderBlob in Orders)
        {
          // The cast requires databaseCache to be a MobileCache. An order with no auto-cut helper
          // is skipped.
          OrderCutMobile cut = new OrderGauntlet((MobileCache)databaseCache, orderBlob, null).GetAutoCutHelper();
          if (cut == null) continue;
          foreach (OrderCut.OrderLineWithCuts line in cut.OvercommittedLines())
          {
            yield return new MobileCache.OvercommittedQuantityInfo
            {
              ItemNid = line.OriginalLine.ItemNid,
              OrderNumber = orderBlob.OrderNumber,
              WhseNid = orderBlob.HostWhseNid,
              QtyOvercommitted = line.OriginalLine.QtyOrdered - line.CutQtyOrdered
            };
          }
        }
      }
    }

    /// <summary>
    /// The blob is parsed to build the OrderBlob, and the raw text is passed along with it.
    /// </summary>
    private void AddOrderCore(string blob)
    {
      var mobileOrder = MobileOrderParser.FromBlob(databaseCache, OrderCalculatorCache, blob);
      var OrderBlob = new OrderBlob(databaseCache, mobileOrder, blob);
      AddOrReplaceOrderCore(OrderBlob);
    }
    private void AddOrReplaceOrderCore(OrderBlob OrderBlob)
    {
      _Orders[OrderBlob.OrderNumber] = OrderBlob;
    }
    public void AddOrReplaceOrder(OrderBlob OrderBlob)
    {
      // The lock covers both the journal write and the dictionary change, so concurrent calls
      // through AddOrReplaceOrder and RemoveOrder cannot interleave their lines and changes.
      lock (_Orders)
      {
        AppendAndBackupOrder(OrderBlob);
        AddOrReplaceOrderCore(OrderBlob);
      }
    }
    public void RemoveOrder(int OrderNumber)
    {
      lock (_Orders)
      {
        AppendAndBackupOrderRemoval(OrderNumber);
        RemoveOrderCore(OrderNumber);
      }
    }
    private void RemoveOrderCore(int OrderNumber)
    {
      _Orders.Remove(OrderNumber);
    }
    public System.Collections.Generic.IEnumerable<sollevik.PricingLogic.Order> GetOrdersMissingPONumber()
    {
      foreach (var o in Orders)
      {
        // Vending replenishment orders are skipped. An order counts as missing a PO number when
        // PoNumber is null or empty.
        sollevik.PricingLogic.Order mobileOrder = MobileOrderParser.FromBlob(databaseCache, OrderCalculatorCache, o.Blob);
        if (!mobileOrder.IsVendingReplenishment && string.IsNullOrEmpty(mobileOrder.PoNumber))
        {
          yield return mobileOrder;
        }
      }
    }
    public int GetNumberOfOrdersOnHoldForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var o in Orders)
      {
        if ((o.ToCusNid == cusNid) && o.HeldStatus)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }
    public System.Collections.Generic.IEnumerable<OrderBlob> GetOrdersOnHoldForCustomer(int cusNid)
    {
      foreach (var o in Orders)
      {
        if ((o.ToCusNid == cusNid) && o.HeldStatus)
        {
          yield return o;
        }
      }
    }
    /// <summary>
    /// Throws when the order is not in the upload, rather than returning 0.
    /// </summary>
    public int GetOrderCusNid(int orderNumber)
    {
      var order = _Orders.GetOrDefault(orderNumber);
      if (order != null)
      {
        return order.ToCusNid;
      }
      throw new Exception(string.Format("Order {0} not found in the MobileUpload", orderNumber));
    }
    public System.Collections.Generic.IEnumerable<OrderBlob> GetOrdersForCustomer(int cusNid)
    {
      return _Orders.Values.Where(o => o.ToCusNid == cusNid);
    }
    public int GetNumberOfOfOrdersForCustomer(int cusNid)
    {
      return _Orders.Values.Count(o => o.ToCusNid == cusNid);
    }
  }
}
