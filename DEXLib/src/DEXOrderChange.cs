/*
 * Describes one proposed edit to an order line, holding the old and new quantity and price-related
 * values, and applies or summarises a batch of such edits. The HasNew properties compare each
 * old/new pair, and HasRelevantChange chooses the comparison that matters for AdjustmentType.
 * ApplyChanges walks an array of edits in order and updates an Order and its lines for each edit
 * not marked RejectChange. GetAdjustmentSummary renders the same array as text, using item key and
 * name lookups. Line edits find their line through SequenceMap, so SequenceMap must be set before
 * OrderlineIndex is read.
 */
using System;
using System.Linq;
using System.Text;

using sollevik.PricingLogic;

namespace DEXLib
{
  public class DEXOrderChange
  {
    public string OrderNumber { get; set; }
    public int SollevikOrderNumber { get; set; }

    /// <summary>
    /// The edit type, used to apply changes 
    /// </summary>
    public DEXAdjustmentType AdjustmentType { get; set; }

    /// <summary>
    /// The edit sequence number.
    /// </summary>
    public int DexSeqNum { get; set; }

    public string DEXPackName { get; set; }

    public int ItemNid { get; set; }
    /// <summary>
    /// Reads through SequenceMap, so this throws a NullReferenceException while SequenceMap is
    /// null.
    /// </summary>
    public int OrderlineIndex { get { return SequenceMap.NonAutoLineIndex; } }
    public DEXSequenceMap SequenceMap { get; set; }
    public int OldQty { get; set; }
    public int NewQty { get; set; }

    public decimal OldDiscount { get; set; }
    public decimal NewDiscount { get; set; }

    public decimal OldDeposit { get; set; }
    public decimal NewDeposit { get; set; }

    public decimal OldCRV { get; set; }
    public decimal NewCRV { get; set; }

    public decimal OldDelivery { get; set; }
    public decimal NewDelivery { get; set; }

    public decimal OldFreight { get; set; }
    public decimal NewFreight { get; set; }

    public decimal OldPrice { get; set; }
    public decimal NewPrice { get; set; }

    public string ProductDescription { get; set; }

    public string RetailUPC { get; set; }
    public string CaseUPC { get; set; }

    /// <summary>
    /// Each HasNew property is true only when the old and new values differ; for example, OldQty 5
    /// with NewQty 3 makes HasNewQty true, while equal values make it false.
    /// </summary>
    public bool HasNewDeposit { get { return OldDeposit != NewDeposit; } }
    public bool HasNewDiscount { get { return OldDiscount != NewDiscount; } }
    public bool HasNewDelivery { get { return OldDelivery != NewDelivery; } }
    public bool HasNewFreight { get { return OldFreight != NewFreight; } }
    public bool HasNewCRV { get { return OldCRV != NewCRV; } }
    public bool HasNewQty { get { return OldQty != NewQty; } }
    public bool HasNewPrice { get { return OldPrice != NewPrice; } }
    /// <summary>
    /// Has only price related changes
    /// </summary>
    public bool HasChangedPrices { get { return HasNewCRV || HasNewDelivery || HasNewDeposit || HasNewDiscount || HasNewFreight || HasNewPrice; } }

    public bool HasCaseAmountRoundDown { get; set; }

    /// <summary>
    /// Picks the comparison that counts for the edit's type. NewItem, UnknownAllowanceOrChargeType
    /// and AdjustmentReset always count, and None and UnexpectedOrderNumberNeedingResponse never
    /// do. Types with no case, namely UnexpectedOrderNumberNeedsNoResponse and OrderNotRespondedTo,
    /// fall through to false.
    /// </summary>
    public bool HasRelevantChange
    {
      get
      {
        switch (AdjustmentType)
        {
          case DEXAdjustmentType.DeliveryChargeChange: return HasNewDelivery;
          case DEXAdjustmentType.DepositChange: return HasNewDeposit;
          case DEXAdjustmentType.DiscountChange: return HasNewDiscount;
          case DEXAdjustmentType.FreightChargeChange: return HasNewFreight;
          case DEXAdjustmentType.NewItem: return true;
          case DEXAdjustmentType.None: return false;
          case DEXAdjustmentType.PriceChange: return HasNewPrice;
          case DEXAdjustmentType.QtyChange: return HasNewQty;
          case DEXAdjustmentType.UnknownAllowanceOrChargeType: return true;
          case DEXAdjustmentType.UnexpectedOrderNumberNeedingResponse: return false;
          case DEXAdjustmentType.AdjustmentReset: return true;
        }
        return false;
      }
    }

    public bool RejectChange { get; set; }

    public string RejectReason { get; set; }

    public string IntegrityCheckValue { get; set; }

    /// <summary>
    /// The Nid of the discrepency reason selected by the user in Delivery Ticket Select
    /// </summary>
    public int DeliveryDiscrepencyNid { get; set; }

    /// <summary>
    /// Set when this object is saved, so when the user hits 'Cancel Bill Presentation' we'll
    /// know we already sent it because the order has been voided and we'll not allow DSD to
    /// create another invoice for this order.
    /// </summary>
    public bool VoidRespondedTo { get; set; }

    /// <summary>
    /// No longer used. Should always be false. These try again values were used to try to get around
    /// edi software problems with empty allowance values.
    /// </summary>
    public bool TryAgain { get; set; }

    /// <summary>
    /// Return a shallow copy of this object
    /// </summary>
    /// <returns></returns>
    public DEXOrderChange GetClone()
    {
      // MemberwiseClone copies field values only, so the clone and the original share the same
      // SequenceMap object.
      return (DEXOrderChange) MemberwiseClone();
    }

    /// <summary>
    /// Applies edits in array order directly to the order and its lines. Types with no case here,
    /// such as UnknownAllowanceOrChargeType and both unexpected-order types, change nothing.
    /// </summary>
    public static void ApplyChanges (Order Order, DEXOrderChange[] Changes)
    {
      // An empty or null batch returns before the order is checked, so a null order is an error
      // only when there is something to apply.
      if (Changes == null || Changes.Length == 0)
        return;

      if (Order == null)
        throw new Exception("Missing order to apply changes");

      OrderLine line;

      foreach (var change in Changes)
      {
        // Rejected edits are skipped here, but GetAdjustmentSummary still reports them.
        if (change.RejectChange)
          continue;

        switch (change.AdjustmentType)
        {
          case DEXAdjustmentType.None:
            break;
          case DEXAdjustmentType.OrderNotRespondedTo:
            // Voids the whole order, passing the order's DeliveredByNid and the current local
            // time.
            Order.Void (Order.DeliveredByNid, DateTime.Now, "Voided by DEX");
            break;
          case DEXAdjustmentType.AdjustmentReset:
            // Discount and deposit are cleared through the Force methods and only when they are
            // non-zero. Freight, delivery charge and CRV are set to zero unconditionally.
            line = Order.OrderLines [change.OrderlineIndex];
            if (line.UnitDisc != 0)
              line.ForceUnitDisc (0);
            if (line.UnitDeposit != 0)
              line.ForceUnitDeposit (0);
            line.UnitFreight = 0;
            line.UnitDeliveryCharge = 0;
            line.UnitCRV = 0;
            break;
          case DEXAdjustmentType.NewItem:
            // Builds the new line from the edit's new quantity, price, discount, freight and
            // deposit; the delivery charge and CRV are not taken from the edit.
            var newline = new OrderLine (Order.DatabaseCache);
            newline.QtyOrderedAndShipped = change.NewQty;
            newline.ItemNid = change.ItemNid;
            newline.SetUnitPrice (change.NewPrice, 0, false, true);
            newline.ForceUnitDisc (change.NewDiscount);
            newline.UnitFreight = change.NewFreight;
            newline.UnitDeposit = change.NewDeposit;

            Order.OrderLines.Add (newline);
            break;
          case DEXAdjustmentType.QtyChange:
            line = Order.OrderLines [change.OrderlineIndex];
            // Only the shipped quantity changes; the ordered quantity keeps its value.
            line.QtyShipped = change.NewQty;

            // The database cache routes the user's discrepancy nid. A nid it recognises as a
            // delivery adjustment reason is set that way; any other nid is stored as the line's
            // write-off.
            if (Order.DatabaseCache.ItemWriteoffNidIsDeliveryAdjustmentReason(change.DeliveryDiscrepencyNid))
              line.SetDeliveryAdjustmentReason(change.DeliveryDiscrepencyNid);
            else
              line.ItemWriteoffNid = change.DeliveryDiscrepencyNid;
            break;
          case DEXAdjustmentType.PriceChange:
            line = Order.OrderLines [change.OrderlineIndex];
            line.SetUnitPrice (change.NewPrice, 0, false, true);
            break;
          case DEXAdjustmentType.DiscountChange:
            line = Order.OrderLines [change.OrderlineIndex];
            line.ForceUnitDisc (change.NewDiscount);
            break;
          case DEXAdjustmentType.DeliveryChargeChange:
            line = Order.OrderLines [change.OrderlineIndex];
            line.UnitDeliveryCharge = change.NewDelivery;
            break;
          case DEXAdjustmentType.DepositChange:
            line = Order.OrderLines [change.OrderlineIndex];
            line.ForceUnitDeposit (change.NewDeposit);
            break;
          case DEXAdjustmentType.FreightChargeChange:
            line = Order.OrderLines [change.OrderlineIndex];
            line.UnitFreight = change.NewFreight;
            break;
        }
      }
    }

    /// <summary>
    /// Values are numbered from 0 in declaration order, so None is also the value AdjustmentType
    /// holds on a newly created object.
    /// </summary>
    public enum DEXAdjustmentType
    {
      None, // This is a filler value used before an Order Edit has been built. It indicates no value
      PriceChange, // DEXAdjustment.XMLInvoiceEditPriceChange
      QtyChange, // DEXAdjustment.XMLInvoiceEditQtyChange
      DiscountChange, // DEXAdjustment.XMLInvoiceEditAmountDiscount
      DepositChange, // XMLInvoiceEditAmountDeposit
      DeliveryChargeChange, // XMLInvoiceEditAmountDeliveryService
      FreightChargeChange, // XMLInvoiceEditAmountFreight
      NewItem, // XMLInvoiceEditItemNotOrderd
      AdjustmentReset,
      UnknownAllowanceOrChargeType, // An unknown allowance or charge came in, so reject it, but send a response
      UnexpectedOrderNumberNeedingResponse, // This order was unexpected, so reject / respond to it.
      UnexpectedOrderNumberNeedsNoResponse, // This order was unexpected - no response required.
      OrderNotRespondedTo // The invoice has been customized in this software, and DEX was sent a residual invoice.
    }

    /// <summary>
    /// Overload that builds the item name and key lookups from the database cache and defers to the
    /// delegate-based version.
    /// </summary>
    public static string GetAdjustmentSummary (IDatabaseCache databaseCache, DEXOrderChange[] changes)
    {
      return GetAdjustmentSummary (changes,
        itemNid => databaseCache.GetItemRecName (itemNid),
        itemNid => databaseCache.GetItemRecKey (itemNid));
    }

    /// <summary>
    /// Builds one text block for the whole batch. For example, a QtyChange from 5 to 3 on an item
    /// with key K and name N adds "Item K (N) Qty changed from 5 to 3" followed by a line break.
    /// </summary>
    public static string GetAdjustmentSummary (DEXOrderChange[] Changes, Func<int, string> getItemRecName,
      Func<int, string> getItemRecKey)
    {
      // A null or empty array gives the same text as a batch with nothing counted.
      if (Changes == null || Changes.Length == 0)
        return "No adjustments";

      StringBuilder builder = new StringBuilder ();
      int totalChanges = 0;

      foreach (DEXOrderChange change in Changes)
      {
        string itemKey;
        string itemName;

        // The rejection note comes before the edit's own text, and the edit is still summarised by
        // the switch below.
        if (change.RejectChange)
          builder.Append (String.Format ("The following change was automatically rejected because '{0}'\r\n", change.RejectReason));

        // Both lookups run for every edit, including types whose text shows no item.
        itemKey = getItemRecKey (change.ItemNid);
        itemName = getItemRecName (change.ItemNid);

        switch (change.AdjustmentType)
        {
          case DEXAdjustmentType.None:
            break;
          case DEXAdjustmentType.OrderNotRespondedTo:
            totalChanges++;
            builder.AppendFormat ("Voided order {0}", change.SollevikOrderNumber);
            break;
          case DEXAdjustmentType.AdjustmentReset:
            totalChanges++;
            builder.AppendFormat ("Item {0} ({1}) adjustment reset\r\n", itemKey, itemName);
            break;
          case DEXAdjustmentType.UnexpectedOrderNumberNeedingResponse:
            totalChanges++;
            builder.AppendFormat ("Unexpected order number received: {0}", change.OrderNumber);
            break;
          case DEXAdjustmentType.NewItem:
            totalChanges++;
            // Money amounts use the "c" currency format of the current culture.
            builder.AppendFormat ("Item {0} ({1}) Qty={2}, UnitPrice={3:c}, UnitDisc={4:c}, UnitDeposit={5:c} is to be added to the invoice\r\n", 
              itemKey, itemName, change.NewQty, change.NewPrice, change.NewDiscount, change.NewDeposit);
            break;
          case DEXAdjustmentType.QtyChange:
            totalChanges++;
            builder.AppendFormat ("Item {0} ({1}) Qty changed from {2} to {3}\r\n",
              itemKey, itemName, change.OldQty, change.NewQty);
            break;
          case DEXAdjustmentType.PriceChange:
            totalChanges++;
            builder.AppendFormat ("Item {0} ({1}) Unit Price changed from {2:c} to {3:c}\r\n", 
              itemKey, itemName, change.OldPrice, change.NewPrice);
            break;
          case DEXAdjustmentType.DiscountChange:
            totalChanges++;
            builder.AppendFormat ("Item {0} ({1}) Unit Discount changed from {2:c} to {3:c}\r\n", 
              itemKey, itemName, change.OldDiscount, change.NewDiscount);
            break;
          case DEXAdjustmentType.DeliveryChargeChange:
            totalChanges++;
            builder.AppendFormat ("Item {0} ({1}) Delivery Charge changed from {2:c} to {3:c}\r\n", 
              itemKey, itemName, change.OldDelivery, change.NewDelivery);
            break;
          case DEXAdjustmentType.DepositChange:
            totalChanges++;
            builder.AppendFormat ("Item {0} ({1}) Unit Deposit changed from {2:c} to {3:c}\r\n", 
              itemKey, itemName, change.OldDeposit, change.NewDeposit);
            break;
          case DEXAdjustmentType.FreightChargeChange:
            totalChanges++;
            builder.AppendFormat ("Item {0} ({1}) Unit Freight Charge changed from {2:c} to {3:c}\r\n", 
              itemKey, itemName, change.OldFreight, change.NewFreight);
            break;
          case DEXAdjustmentType.UnknownAllowanceOrChargeType:
            totalChanges++;
            builder.AppendFormat ("Item {0} ({1}) Automatically rejected change to allowance: {2}\r\n", 
              itemKey, itemName, change.RejectReason);
            break;
        }
      }

      // Only the types counted in the switch decide the result. A batch holding only None or
      // UnexpectedOrderNumberNeedsNoResponse edits returns "No adjustments", even if rejection
      // notes were appended to the builder.
      return totalChanges == 0 ? "No adjustments" : builder.ToString ();
    }
  }
}
