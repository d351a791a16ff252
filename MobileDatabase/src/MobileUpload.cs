/*
 * Makes shallow copies of an upload and lets the caller swap single collections on the copy.
 * MemberwiseClone shares every list and dictionary with the original. Each Set...OnClone method
 * gives the copy a new collection built from the given items and leaves the original's collection
 * unchanged. None of these methods writes to the journal files.
 */
using System;
using System.Linq;
using sollevik;
using sollevik.VendLib;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    public MobileUpload GetClone()
    {
      var clo = (MobileUpload)MemberwiseClone();
      return clo;
    }
    /// <summary>
    /// Same shallow copy with a new GUID, so the copy saves as a separate upload while still
    /// sharing every collection not yet replaced.
    /// </summary>
    public MobileUpload GetCloneWithNewGuid()
    {
      var clo = (MobileUpload)MemberwiseClone();
      clo._MobileUploadGUID = Guid.NewGuid().ToString();
      return clo;
    }
    public void SetOrdersOnClone(System.Collections.Generic.IEnumerable<OrderBlob> orders)
    {
      // ToDictionary throws when two orders share an OrderNumber, whereas AddOrReplaceOrder would
      // keep the last one.
      _Orders = orders.ToDictionary(x => x.OrderNumber);
    }
    public void SetMobileOrderRequestDeltasOnClone(System.Collections.Generic.IEnumerable<RequestDelta> entries)
    {
      _orderRequestDeltas = entries.ToDictionary(delta => delta.RequestLineNid);
    }
    public void SetPurchasesOnClone(System.Collections.Generic.IEnumerable<sollevik.PricingLogic.Purchase> purchases)
    {
      _Purchases = purchases.ToList();
    }
    public void SetTruckInspectionsOnClone(System.Collections.Generic.IEnumerable<Upload.TruckInspection> inspections)
    {
      _RecordedTruckInspections = inspections.ToList();
    }
    public void SetTruckCountOnClone(sollevik.PricingLogic.TruckCount count)
    {
      TruckCount = count;
    }
    public void SetPaymentsOnClone(System.Collections.Generic.IEnumerable<MobilePayment> payments)
    {
      _RecordedPayments = payments.ToList();
    }
    public void SetCusPaymentAppliesOnClone(System.Collections.Generic.IEnumerable<sollevik.PricingLogic.CusPaymentApply> applyLines)
    {
      _RecordedCusPaymentApplies = applyLines.ToList();
    }
    public void SetUxSurveyResultsOnClone(System.Collections.Generic.IEnumerable<MobileUxSurveyResults> uxSurveyResults)
    {
      _RecordedUxSurveyResults = uxSurveyResults.ToList();
    }
    public void SetTransfersOnClone(System.Collections.Generic.IEnumerable<sollevik.PricingLogic.ItemTransfer> transfers)
    {
      _itemTransfers = transfers.ToDictionary(t => t.TicketNumber);
    }
    public void SetDisplayLocationsOnClone(System.Collections.Generic.IEnumerable<DisplayLocation> displayLocations)
    {
      // A new dictionary is created before adding, so the original's dictionary is not changed.
      // Locations that share a DisplayLocationNid keep the last one.
      _displayLocations = new System.Collections.Generic.Dictionary<int, DisplayLocation>();
      foreach (var loc in displayLocations)
      {
        AddOrReplaceDisplayLocationCore(loc);
      }
    }
  }
}
