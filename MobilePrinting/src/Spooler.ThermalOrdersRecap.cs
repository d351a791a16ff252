/*
 * Builds the thermal "Orders Recap" report for a handheld. It takes orders grouped by upload
 * location and then by order type, groups each type by customer, and prints one row per order with
 * its charged amount, paid amount and delivery status. Money totals roll up from orders into type
 * subtotals, and case, keg and misc counts roll up from customer subtotals. Both then go into
 * location subtotals and a grand total. The finished report is wrapped in a PrintRequest named
 * after the report.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sollevik;
using sollevik.PricingLogic;

using MobileDatabase;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobilePrinting
{
  public static partial class Spooler
  {
    static class ThermalOrdersRecap
    {
      /// <summary>
      /// Used both as the report's title text and as the name given to the returned PrintRequest.
      /// </summary>
      const String ReportName = "Orders Recap";

      public static PrintRequest Generate(MobileCache mobileCache, PrintInfo pi)
      {
        Dictionary<int, decimal> nPayOrderTotals;
        Dictionary<eOrderLocation, Dictionary<eOrderType, List<OrderBlob>>> customersOfOrders;
        // nPayOrderTotals maps an order number to its paid amount. customersOfOrders nests orders
        // by location and then by order type. Both drive everything printed below.
        CollectOrdersRecapInfo(mobileCache, out nPayOrderTotals, out customersOfOrders);

        // Grand totals, fed only from the per-location subtotals at the end of each location pass.
        decimal accumulatedTotalCost = 0.0M;
        decimal accumulatedTotalOnLine = 0.0M;
        CaseQty accumulatedTotalCases = 0;
        CaseQty accumulatedTotalKegs = 0;
        CaseQty accumulatedTotalMisc = 0;

        var rReport = new PrintReport(PrintReportType.OrdersRecap);

        var rHeader = rReport.AddSection("L1", "R38", "L39", "R80");
        // The "t" format gives just the first letter of the AM/PM marker, so 2:30 PM prints as
        // "02:30P".
        rHeader.Add(ReportName, "Handheld:", mobileCache.MobileDownload.HandheldRecord.RecKey, String.Format("{0:MM/dd/yy hh:mmt}", DateTime.Now));
        rHeader.Add(String.Empty, "Driver:", pi.CurrentEmployeeRecName);
        rHeader.Add();

        var rDataLines = rReport.AddSection("L1", "R20", "R30", "L33");
        rDataLines.Add(EightyProportionalUnders);

        foreach (var kvpByLocation in customersOfOrders)
        {
          var sectionCost = 0.0M;
          var sectionOnLine = 0.0M;
          var sectionCases = (CaseQty)0;
          var sectionKegs = (CaseQty)0;
          var sectionMisc = (CaseQty)0;

          var orderLocation = kvpByLocation.Key;

          // Any location other than UploadedAlready gets the waiting heading.
          String orderLocationHeader = (orderLocation == eOrderLocation.UploadedAlready) ? "UPLOADED ORDERS" : "WAITING TO BE UPLOADED";

          rDataLines.Add();
          rDataLines.Add(EightyProportionalUnders, String.Empty, String.Empty, orderLocationHeader);
          rDataLines.Add();

          foreach (var kvpByType in kvpByLocation.Value)
          {
            var typeCost = 0.0M;
            var typeOnLine = 0.0M;
            var typeCases = (CaseQty)0;
            var typeKegs = (CaseQty)0;
            var typeMisc = (CaseQty)0;

            var orderType = kvpByType.Key;
            String orderTypeHeader;
            // Order types not listed get an empty heading, but their orders are still printed and
            // totalled.
            switch (orderType)
            {
              case eOrderType.FreshPresellOrder: orderTypeHeader = @"Pre-Sold Sales"; break;
              case eOrderType.FreshOfftruckOrder: orderTypeHeader = @"Off-Truck Sales"; break;
              case eOrderType.DownloadedOrderToBeDelivered: orderTypeHeader = @"To Be Delivered"; break;
              case eOrderType.DeliveryOfDownloadedOrder: orderTypeHeader = @"Delivered Sales"; break;
              default: orderTypeHeader = String.Empty; break;
            }

            rDataLines.Add(EightyProportionalUnders, String.Empty, String.Empty, orderTypeHeader);
            rDataLines.Add();


            // orders grouped by customer
            foreach (var kvpOrders in kvpByType.Value.GroupBy(x => x.ToCusNid))
            {
              // GroupBy keeps customers in the order their first order appears within this type.
              var cusNid = kvpOrders.Key;

              // ToArray parses each blob once. Without it, every enumeration would parse fresh
              // objects, and the one-stop grouping and recompute below would not reach the orders
              // that get printed.
              var orders = (from x in kvpOrders
                            select MobileOrderParser.FromBlob(mobileCache, mobileCache.OrderCalculatorCache, x.Blob)
                           ).ToArray();

              // With this handheld setting on, the customer's orders are grouped as one stop. Only
              // undelivered orders are then recomputed, so delivered orders keep their existing
              // totals.
              if (mobileCache.MobileDownload.HandheldRecord.UseDeliverStopForMultiInvoiceCustomers)
              {
                TriggerQtys.OneStopTriggers.SetOneStopOrders(mobileCache, orders);

                foreach (var rOrder in orders)
                {
                  if (rOrder.IsDelivered == false)
                  {
                    rOrder.Recompute();
                  }
                }
              }

              rDataLines.Add(String.Format("Customer {0}", mobileCache.GetCusRecKey(cusNid)));
              rDataLines.Add(mobileCache.GetCusRecName(cusNid), string.Empty, string.Empty, string.Empty);

              // Removes newline characters and trims the ends so the address fits on one printed
              // row.
              string shipAddr = (mobileCache.GetCusShipAdr2(cusNid) + "/" + mobileCache.GetCusShipCity(cusNid) + " " +
                                 mobileCache.GetCusShipState(cusNid) + " " + mobileCache.GetCusShipZip(cusNid)).Replace("\n", "").Trim();
              rDataLines.Add(shipAddr, string.Empty, string.Empty, string.Empty);
              rDataLines.Add();
              rDataLines.Add("Order #", "Invoice", "Paid", "Delivery Date");

              var subtotalCases = (CaseQty)0;
              var subtotalKegs = (CaseQty)0;
              var subtotalMisc = (CaseQty)0;

              // the orders for this customer
              foreach (var order in orders)
              {
                decimal totalChargedOrCredited = order.TotalChargedOrCredited;

                decimal nPayOrderTotal = new decimal(0.0);
                // TryGetValue sets the out value to zero when the order number is missing, so such
                // orders print 0.00 in the Paid column.
                nPayOrderTotals.TryGetValue(order.OrderNumber, out nPayOrderTotal);

                string deliveryStatus = String.Empty;
                string pushOffReasonText = string.Empty;

                // Presold and to-be-delivered orders show the ship date as the planned delivery
                // date. Off-truck and delivery orders check push-off date first, then delivered
                // date, then ship date. DateTime.MinValue counts as not set. Any other type leaves
                // the status empty.
                switch (order.OrderType)
                {
                  case eOrderType.FreshPresellOrder:
                  case eOrderType.DownloadedOrderToBeDelivered:
                    deliveryStatus = string.Format("For delivery on {0:MM/dd/yy}", order.ShippedDate);
                    break;
                  case eOrderType.FreshOfftruckOrder:
                  case eOrderType.DeliveryOfDownloadedOrder:
                    if (order.PushOffDate != DateTime.MinValue)
                    {
                      deliveryStatus = string.Format("Pushed Off to {0:MM/dd/yy}", order.PushOffDate);

                      if (!String.IsNullOrEmpty(order.PushOffReason))
                      {
                        pushOffReasonText = string.Format("Because: {0}", order.PushOffReason);
                      }
                    }
                    else if (order.DeliveredDate != DateTime.MinValue)
                    {
                      // "tt" prints the full AM/PM marker, unlike the header's single letter.
                      deliveryStatus = string.Format("Delivered {0:MM/dd/yy hh:mmtt}", order.DeliveredDate);
                    }
                    else
                    {
                      deliveryStatus = string.Format("Delivered {0:MM/dd/yy hh:mmtt}", order.ShippedDate);
                    }
                    break;
                }

                rDataLines.Add(
                  order.OrderNumber.ToString(),
                  totalChargedOrCredited.ToString("0.00"), nPayOrderTotal.ToString("0.00"), deliveryStatus);
                // Only a pushed-off order with a non-empty reason gets this extra row.
                if (pushOffReasonText != string.Empty)
                  rDataLines.Add(
                  string.Empty, string.Empty, string.Empty,
                    pushOffReasonText);

                // Money goes straight into the type totals. Quantities go through the customer
                // subtotal first.
                typeCost += totalChargedOrCredited;
                typeOnLine += nPayOrderTotal;

                // Net quantity is sold minus returned, so 10 cases sold and 3 returned add 7 to
                // the customer subtotal.
                var qtyAsCases = order.XSoldCasesQty - order.XReturnedCasesQty;
                var qtyAsKegs = order.XSoldKegsQty - order.XReturnedKegsQty;
                var qtyAsMisc = order.XSoldOtherQty - order.XReturnedOtherQty;

                subtotalCases += qtyAsCases;
                subtotalKegs += qtyAsKegs;
                subtotalMisc += qtyAsMisc;
              }

              // Prints the customer's case/keg/misc totals after all of that customer's order
              // rows.
              String orderCkmSubtotal = String.Format("Cases={0} Kegs={1} Misc={2}", subtotalCases, subtotalKegs, subtotalMisc);
              rDataLines.Add("C/K/M", string.Empty, string.Empty, orderCkmSubtotal);
              rDataLines.Add(EightyProportionalUnders);
              rDataLines.Add();

              // Customer quantity subtotals roll into the order-type totals.
              typeCases += subtotalCases;
              typeKegs += subtotalKegs;
              typeMisc += subtotalMisc;
            }

            rDataLines.Add();
            // The type's heading labels its subtotal row. An unlisted type gets a blank label here
            // too.
            rDataLines.Add("Subtotal", typeCost.ToString("0.00"), typeOnLine.ToString("0.00"), orderTypeHeader);

            var typeCkmSubtotal = String.Format("Cases={0} Kegs={1} Misc={2}", typeCases, typeKegs, typeMisc);
            rDataLines.Add("C/K/M", string.Empty, string.Empty, typeCkmSubtotal);
            rDataLines.Add();
            rDataLines.Add();

            // Type totals roll into the location totals.
            sectionCost += typeCost;
            sectionOnLine += typeOnLine;

            sectionCases += typeCases;
            sectionKegs += typeKegs;
            sectionMisc += typeMisc;
          }

          

          rDataLines.Add();
          // Location subtotals use the same column layout as the order rows: invoice total, then
          // paid total.
          rDataLines.Add("Subtotal", sectionCost.ToString("0.00"), sectionOnLine.ToString("0.00"), orderLocationHeader);
          var sectionCkmSubtotal= String.Format("Cases={0} Kegs={1} Misc={2}", sectionCases, sectionKegs, sectionMisc);
          rDataLines.Add("C/K/M", string.Empty, string.Empty, sectionCkmSubtotal);
          rDataLines.Add();
          rDataLines.Add();

          // Location totals roll into the grand totals printed after all locations.
          accumulatedTotalCost += sectionCost;
          accumulatedTotalOnLine += sectionOnLine;

          accumulatedTotalCases += sectionCases;
          accumulatedTotalKegs += sectionKegs;
          accumulatedTotalMisc += sectionMisc;
        }

        rDataLines.Add();
        rDataLines.Add();
        rDataLines.Add("TOTAL", accumulatedTotalCost.ToString("0.00"), accumulatedTotalOnLine.ToString("0.00"), "All Orders Uploaded and Pending Upload");
        var totalCkmSubtotal = String.Format("Cases={0} Kegs={1} Misc={2}", accumulatedTotalCases, accumulatedTotalKegs, accumulatedTotalMisc);
        rDataLines.Add("C/K/M", string.Empty, string.Empty, totalCkmSubtotal);
        rDataLines.Add();
        rDataLines.Add();

        return new PrintRequest(pi, rReport, ReportName);
      }
    }
  }
}
