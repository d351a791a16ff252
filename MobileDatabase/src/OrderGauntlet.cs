/*
 * Checks whether an order blob may be finished, reporting the first problem found as an eIssue, or
 * Ok if there is none. Run calls the PO number, minimum quantity, sales balancing and credit limit
 * checks in that order and stops at the first failure. GetIssueText wraps Run and turns its result
 * into localized text. Most checks return Ok at once for voided, delivered, vending replenishment
 * or held orders, and most also require a presell order. The parsed Order is built lazily from the
 * blob by GetOrder and cached until ResetOrderInfo supplies a new blob, so checks that skip early
 * never parse it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public class OrderGauntlet
  {
    /// <summary>
    /// Supplies the download tables and the order calculator cache that the checks read.
    /// </summary>
    private readonly MobileCache _cache;
    // Should always use GetOrder() rather than reference this directly.
    private Order _orderOrNull;
    /// <summary>
    /// The checks read flags and lines directly from here. GetOrder parses its Blob only when an
    /// Order is needed.
    /// </summary>
    public OrderBlob OrderBlob { get; private set; }

    // The return type is not nullable since we want to treat _orderOrNull as an optimization, but we never want it to
    // do the wrong thing.
    public Order GetOrder()
    {
      if (_orderOrNull == null)
      { _orderOrNull = MobileOrderParser.FromBlob(_cache, _cache.OrderCalculatorCache, OrderBlob.Blob); }

      return _orderOrNull;
    }

    /// <summary>
    /// cache and orderBlob are required. orderOrNull may be null, and then the first GetOrder call
    /// parses the blob.
    /// </summary>
    public OrderGauntlet(MobileCache cache, OrderBlob orderBlob, Order orderOrNull)
    {
      if (cache == null) throw new ArgumentNullException("cache");
      if (orderBlob == null) throw new ArgumentNullException("orderBlob");

      _cache = cache;
      OrderBlob = orderBlob;
      _orderOrNull = orderOrNull;
    }

    /// <summary>
    /// Replaces the blob and the cached order together, so an order built from an earlier blob does
    /// not outlive it. Pass null to make GetOrder reparse the new blob.
    /// </summary>
    public void ResetOrderInfo(OrderBlob orderBlob, Order orderOrNull)
    {
      if (orderBlob == null) throw new ArgumentNullException("orderBlob");

      OrderBlob = orderBlob;
      _orderOrNull = orderOrNull;
    }

    /// <summary>
    /// Result of a check, where Ok means no problem. Run can return only Ok, RequiresPoNumber,
    /// MissingMinimumQuantity, SalesBalancingFault or ExceededCreditLimit.
    /// </summary>
    public enum eIssue
    {
      Ok,
      RequiresPoNumber,
      NeedsUxSurveysAnswered,
      NeedsCuts,
      SwapOrderWithNonZeroBalance,
      InvalidCloseDateQuantities,
      MissingMinimumQuantity,
      SalesBalancingFault,
      ExceededCreditLimit,
      AdAlertsRequireCompliance
    }

    /// <summary>
    /// The first failing check wins and later checks are not run, so the call order sets priority:
    /// an order that lacks a PO number and also exceeds its credit limit reports RequiresPoNumber.
    /// </summary>
    public eIssue Run()
    {
      eIssue issue = CheckNeedsPoNumber();
      if (issue != eIssue.Ok) return issue;
      issue = CheckMinimumOrderQtyRequirements();
      if (issue != eIssue.Ok) return issue;
      issue = CheckSalesBalancingFaults();
      if (issue != eIssue.Ok) return issue;
      issue = CheckCreditLimit();
      if (issue != eIssue.Ok) return issue;

      return issue;
    }

    /// <summary>
    /// Unlike most checks, this one also applies to non-presell orders, and an order with no lines
    /// never needs a PO. A PO is demanded only when the customer requires one, except on presell
    /// orders whose PO is recorded by the driver.
    /// </summary>
    private eIssue CheckNeedsPoNumber()
    {
      if (OrderBlob.IsVoided)
      { return eIssue.Ok; }

      if (OrderBlob.IsDelivered)
      { return eIssue.Ok; }

      if (OrderBlob.IsVendingReplenishment)
      { return eIssue.Ok; }

      if (OrderBlob.HeldStatus)
      { return eIssue.Ok; }

      if (!OrderBlob.Lines.Any())
      { return eIssue.Ok; }

      if (!string.IsNullOrEmpty(OrderBlob.PoNumber))
      { return eIssue.Ok; }

      Customer customer = _cache.MobileDownload.Customer(OrderBlob.ToCusNid);
      if (!customer.RequiresPONumber)
      { return eIssue.Ok; }

      if (OrderBlob.IsPresell && customer.PONumberIsRecordedByDriver)
      { return eIssue.Ok; }

      return eIssue.RequiresPoNumber;
    }

    /// <summary>
    /// Only voided and held orders are skipped. Otherwise the result depends only on whether the
    /// customer still has mandatory surveys to complete, not on what the order contains.
    /// </summary>
    private eIssue CheckNeedsSurveys()
    {
      if (OrderBlob.IsVoided)
      { return eIssue.Ok; }

      if (OrderBlob.HeldStatus)
      { return eIssue.Ok; }

      UxSurveyHelper surveyHelper = new UxSurveyHelper(_cache);
      Customer customer = _cache.MobileDownload.Customer(OrderBlob.ToCusNid);

      bool mustComplete = surveyHelper.MustCompleteMandatorySurveys(customer);

      if (mustComplete)
      { return eIssue.NeedsUxSurveysAnswered; }

      return eIssue.Ok;
    }

    /// <summary>
    /// Turns the cut helper into an issue: any non-null helper means something must be cut.
    /// </summary>
    private eIssue CheckNeedsCuts()
    {
      OrderCutMobile cutObj = GetAutoCutHelper();

      if (cutObj == null)
      { return eIssue.Ok; }

      return eIssue.NeedsCuts;
    }

    /// <summary>
    /// Returns a ready cut object when auto-cut applies and the order has something to cut, and
    /// null otherwise. Auto-cut needs the handheld setting on and a presell order that is not
    /// voided, delivered, vending replenishment, in-market or held. These tests run before the
    /// Order is parsed.
    /// </summary>
    public OrderCutMobile GetAutoCutHelper()
    {
      if (OrderBlob.IsVoided)
      { return null; }

      if (!_cache.MobileDownload.HandheldRecord.AutoCutDuringOrderEntry)
      { return null; }

      if (!OrderBlob.IsPresell)
      { return null; }

      if (OrderBlob.IsDelivered)
      { return null; }

      if (OrderBlob.IsVendingReplenishment)
      { return null; }

      if (_cache.MobileDownload.HandheldRecord.IsInMarketOrderType(OrderBlob.OrderTypeNid))
      { return null; }

      if (OrderBlob.HeldStatus)
      { return null; }

      Order orderObj = GetOrder();

      var availableInventory = new AvailableInventory(
        _cache
        , orderObj.IsInventoryComingFromTheDeliveryTruck
        , orderObj.OrderNumber, 0, 0, 0
      );
      // The order's own ticket quantities are set on the availability before the cut object is
      // built from it.
      availableInventory.TicketQtys = new ItemQtys(orderObj, false); 
      
      OrderCutMobile cutObj = new OrderCutMobile(_cache, orderObj, OrderCut.CutMode.CutQtyOrderedAndShipped, false, availableInventory, orderObj.ToCusNid);
      
      // A cut object with nothing to cut is dropped, so callers can treat null as no work.
      bool hasSomethingToCut = cutObj.HasSomethingToCut();
      
      if (!hasSomethingToCut)
      { return null; }

      return cutObj;
    }

    /// <summary>
    /// Swap orders must net exactly zero: any charged or credited total other than 0, positive or
    /// negative, is an issue. Order types that are not swaps pass.
    /// </summary>
    private eIssue CheckSwapOrderType()
    {
      if (OrderBlob.IsVoided)
      { return eIssue.Ok; }

      if (!OrderBlob.IsPresell)
      { return eIssue.Ok; }

      if (OrderBlob.IsDelivered)
      { return eIssue.Ok; }

      if (OrderBlob.IsVendingReplenishment)
      { return eIssue.Ok; }

      if (OrderBlob.HeldStatus)
      { return eIssue.Ok; }

      OrderType orderType = _cache.MobileDownload.OrderType(OrderBlob.OrderTypeNid);

      if (!orderType.IsSwap)
      { return eIssue.Ok; }

      if (OrderBlob.TotalChargedOrCredited == 0)
      { return eIssue.Ok; }

      return eIssue.SwapOrderWithNonZeroBalance;
    }

    /// <summary>
    /// Runs only for presell orders that are not voided, delivered, vending replenishment or held,
    /// and only when the close date plugin is installed.
    /// </summary>
    private eIssue CheckCloseDateQuantities()
    {
      if (OrderBlob.IsVoided)
      { return eIssue.Ok; }

      if (!OrderBlob.IsPresell)
      { return eIssue.Ok; }

      if (OrderBlob.IsDelivered)
      { return eIssue.Ok; }

      if (OrderBlob.IsVendingReplenishment)
      { return eIssue.Ok; }

      if (!_cache.MobileDownload.HandheldRecord.IsCloseDatePluginInstalled)
      { return eIssue.Ok; }

      if (OrderBlob.HeldStatus)
      { return eIssue.Ok; }

      // Each line's close-date request must lie between 0 and the ordered quantity inclusive.
      // Ordered 5 allows 0 to 5, so 6 or -1 fails. Ordered -4 allows -4 to 0, so -5 or 1 fails.
      // Ordered 0 allows only 0. The first bad line ends the scan.
      foreach (OrderBlob.Line line in OrderBlob.Lines)
      {
        if (line.QtyOrdered == 0)
        {
          if (line.QtyCloseDateRequested != 0)
          { return eIssue.InvalidCloseDateQuantities; }
        }
        else if (line.QtyOrdered < 0)
        {
          if (line.QtyCloseDateRequested < line.QtyOrdered)
          { return eIssue.InvalidCloseDateQuantities; }

          if (0 < line.QtyCloseDateRequested)
          { return eIssue.InvalidCloseDateQuantities; }
        }
        else
        {
          if (line.QtyOrdered < line.QtyCloseDateRequested)
          { return eIssue.InvalidCloseDateQuantities; }
          
          if (line.QtyCloseDateRequested < 0)
          { return eIssue.InvalidCloseDateQuantities; }
        }
      }

      return eIssue.Ok;
    }

    /// <summary>
    /// Any unmet-minimum entry, whatever its content, becomes MissingMinimumQuantity.
    /// </summary>
    private eIssue CheckMinimumOrderQtyRequirements()
    {
      IEnumerable<Order.MinimumOrderQtyNotMetInfo> messages = GetMinimumOrderQtyRequirementMessages();
      if ( messages.Any() )
      { return eIssue.MissingMinimumQuantity; }
      return eIssue.Ok;
    }

    /// <summary>
    /// Public so callers can show each unmet minimum. An empty sequence means the order is skipped,
    /// no minimums apply, or the order meets them.
    /// </summary>
    public IEnumerable<Order.MinimumOrderQtyNotMetInfo> GetMinimumOrderQtyRequirementMessages()
    {
      if (OrderBlob.IsVoided)
      { return Enumerable.Empty<Order.MinimumOrderQtyNotMetInfo>(); }

      if (!OrderBlob.IsPresell)
      { return Enumerable.Empty<Order.MinimumOrderQtyNotMetInfo>(); }

      if (OrderBlob.IsDelivered)
      { return Enumerable.Empty<Order.MinimumOrderQtyNotMetInfo>(); }

      if (OrderBlob.IsVendingReplenishment)
      { return Enumerable.Empty<Order.MinimumOrderQtyNotMetInfo>(); }

      if (OrderBlob.HeldStatus)
      { return Enumerable.Empty<Order.MinimumOrderQtyNotMetInfo>(); }

      // optimization - only do the Order construction if the customer has order minimums
      OrderMinimum[] orderMinimums = OrderBlob.GetOrderMinimums(_cache).ToArray();
      // ToArray lets the minimums be tested for emptiness and then passed on without enumerating
      // the source twice.
      if (!orderMinimums.Any())
      { return Enumerable.Empty<Order.MinimumOrderQtyNotMetInfo>(); }

      Order orderObj = GetOrder();
      return orderObj.MeetsMinimumOrderQtyRequirements(_cache, orderMinimums);
    }

    /// <summary>
    /// Any non-null message, even an empty one, counts as a fault. CheckCreditLimit, by contrast,
    /// ignores empty text.
    /// </summary>
    private eIssue CheckSalesBalancingFaults()
    {
      string issue = GetSalesBalancingFaultMessage();

      if (issue != null)
      { return eIssue.SalesBalancingFault; }

      return eIssue.Ok;
    }

    /// <summary>
    /// Returns the error text of the first violated sales balancing rule, or null when no rule is
    /// violated or the order is skipped.
    /// </summary>
    public string GetSalesBalancingFaultMessage()
    {
      if (OrderBlob.IsVoided)
      { return null; }

      if (!OrderBlob.IsPresell)
      { return null; }

      if (OrderBlob.IsDelivered)
      { return null; }

      if (OrderBlob.IsVendingReplenishment)
      { return null; }

      if (OrderBlob.HeldStatus)
      { return null; }

      // The rules service is scoped to this order number, the sales history date converted to
      // ShortDate, the customer and the blob's SlsEmpNid.
      var rulesService =
        new SalesBalancingRulesService(
          _cache, OrderBlob.OrderNumber, (ShortDate)OrderBlob.SalesHistoryDate
          , OrderBlob.ToCusNid, OrderBlob.SlsEmpNid
        );

      SalesBalancingRulesService.SalesBalancingRuleInfo error =
        rulesService.GetFirstSalesBalancingRuleErrorOrNull(_cache, OrderBlob);

      if (error == null)
      { return null; }

      string message = error.GetErrorString(_cache);

      return message;
    }

    /// <summary>
    /// Null and empty text both mean the order is within the hard credit limit.
    /// </summary>
    private eIssue CheckCreditLimit()
    {
      string message = GetCreditLimitMessage();

      if (!string.IsNullOrEmpty(message))
      { return eIssue.ExceededCreditLimit; }

      return eIssue.Ok;
    }

    /// <summary>
    /// Returns the hard credit limit message from OrderHelper, or null for skipped orders.
    /// </summary>
    public string GetCreditLimitMessage()
    {
      if (OrderBlob.IsVoided)
      { return null; }

      if (!OrderBlob.IsPresell)
      { return null; }

      if (OrderBlob.IsDelivered)
      { return null; }

      if (OrderBlob.IsVendingReplenishment)
      { return null; }

      if (OrderBlob.HeldStatus)
      { return null; }

      string message = OrderHelper.ViolatesHardCreditLimit(_cache, OrderBlob);

      return message;
    }

    /// <summary>
    /// Any ad alert that still needs compliance yields AdAlertsRequireCompliance.
    /// </summary>
    private eIssue CheckAdAlerts()
    {
      IEnumerable<AdAlert> adAlerts = GetAdAlertsRequiringCompliance();
      if (adAlerts.Any())
      { return eIssue.AdAlertsRequireCompliance; }
      return eIssue.Ok;
    }

    /// <summary>
    /// Orders with no lines get no alerts. Otherwise the result depends only on the customer, not
    /// on which items are ordered.
    /// </summary>
    public IEnumerable<AdAlert> GetAdAlertsRequiringCompliance()
    {
      if (OrderBlob.IsVoided)
      { return Enumerable.Empty<AdAlert>(); }

      if (!OrderBlob.IsPresell)
      { return Enumerable.Empty<AdAlert>(); }

      if (OrderBlob.IsDelivered)
      { return Enumerable.Empty<AdAlert>(); }

      if (OrderBlob.IsVendingReplenishment)
      { return Enumerable.Empty<AdAlert>(); }

      if (OrderBlob.HeldStatus)
      { return Enumerable.Empty<AdAlert>(); }

      if ( !OrderBlob.Lines.Any() )
      { return Enumerable.Empty<AdAlert>(); }

      var regularlyRequiredAdAlerts = AdAlertsHelper.GetAdAlertsRequiringCompliance(_cache, OrderBlob.ToCusNid);
      return regularlyRequiredAdAlerts;
    }

    /// <summary>
    /// Builds a new gauntlet for each call, so nothing is cached between calls. Returns null for Ok
    /// and for any issue that has no case here.
    /// </summary>
    public static string GetIssueText(MobileCache cache, OrderBlob orderBlob, Order orderOrNull)
    {
      var orderGauntlet = new OrderGauntlet(cache, orderBlob, orderOrNull);
      eIssue issue = orderGauntlet.Run();

      switch (issue)
      {
        case eIssue.SwapOrderWithNonZeroBalance:
          return eoLocale.GetText("Swap order has non-zero balance");
        case eIssue.RequiresPoNumber:
          return eoLocale.GetText("PO number required");
        case eIssue.SalesBalancingFault:
          return eoLocale.GetText("Sales balancing rules exceeded");
        case eIssue.MissingMinimumQuantity:
          return eoLocale.GetText("Minimum order qty not met");
        case eIssue.ExceededCreditLimit:
          return eoLocale.GetText("Exceeds hard credit limit");
      }

      return null;
    }
  }
}
