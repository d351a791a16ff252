using System;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase;
using MobileDatabase.Download;

namespace MobilePrinting
{
 public static partial class Spooler
  {
   private class ThermalStopSequence
    {
     private const string ReportName = "STOP SEQUENCE";
     internal ThermalStopSequence()
      {
      }
     public PrintRequest Generate(MobileCache mobileCache, PrintInfo pi)
      {
       PrintReport report = new PrintReport(PrintReportType.StopSequence);

       PrintReport.SectionLines sectionHeader = report.AddSection(new string[] { "L1", "R79" });

       var today = DateTime.Now.ToString("ddd M/d/yy");
       var now = DateTime.Now.ToString("h:mm tt");
       // The handheld record is cast to PlusOptionRecord to read its key; today's date goes in the
       // second column of the title line.
       sectionHeader.Add(("STOP SEQUENCE FOR " + pi.CurrentEmployeeRecName.ToUpper().Trim() + ", HANDHELD " + ((PlusOptionRecord)mobileCache.MobileDownload.HandheldRecord).RecKey), today);
       sectionHeader.Add(new string[]{string.Empty, now});
       sectionHeader.Add(EightyProportionalUnders);

       decimal totalAmount = 0;
       int totalToDeliver = 0;
       int totalQty = 0;
       bool anyPushOffs = false;

       var todoDic = mobileCache.GetTodoEntries(DateTime.Today).ToDictionary(t => ((PlusOptionRecord)t.Customer).RecNid);
       var customerSequences = mobileCache.MobileDownload.GetCustomerSequences(DateTime.Today);

       var orders = mobileCache.DownloadedDeliveries.Where(x => x.ShippedDate <= DateTime.Today).ToLookup(x => x.ToCusNid);

       // Customers with a delivery but no sequence entry are added with 9999 so they still print,
       // sorting by that value.
       foreach (var g in orders)
        {
         var cusNid = g.Key;
         if (!customerSequences.ContainsKey(cusNid))
          {
           customerSequences.Add(cusNid,9999);
          }
        }

       foreach (var kvp in todoDic)
        {
         var cusNid = kvp.Key;
         if (!customerSequences.ContainsKey(cusNid))
          {
           customerSequences.Add(cusNid, 9999);
          }
        }

       // Ties on sequence value fall back to customer id; for example, A with sequence 2 and
       // unsequenced ids 5 and 3 print as A, 3, 5.
       foreach (var c in customerSequences.OrderBy(x => x.Value).ThenBy(x => x.Key))
        {
         var cusNid = c.Key;
         bool isOnlyFSV = false;
         foreach (var o in orders[cusNid])
          {
           MobileDatabase.eOrderLocation vOrderLocation = default(MobileDatabase.eOrderLocation);
           var vOrdHdr = mobileCache.GetMobileOrder(o.OrderNumber , out vOrderLocation);
           // Prints orders ready to upload, plus downloaded deliveries that were pushed off or
           // voided; an unchanged downloaded delivery, or an order at any other location, prints
           // nothing.
           bool drawLine = (vOrderLocation == (eOrderLocation.ReadyToUpload) ||
                                      (vOrderLocation == (eOrderLocation.DownloadedDelivery) && vOrdHdr.PushOffDate != DateTime.MinValue)) ||
                                     (vOrderLocation == (eOrderLocation.DownloadedDelivery) && vOrdHdr.IsVoided);

           if (drawLine)
            {
             // A nonzero equipment id marks a vending-machine delivery.
             bool isFSV = o.ToEquipNid != 0;

             string orderStatus = "Expected: " + vOrdHdr.ShippedDate.ToString("ddd M/d/yy");
             bool isChangedDelivery = false;
             // Vending deliveries keep the "Expected" status and do not set anyPushOffs, although
             // a void or push-off still keeps them out of the totals.
             if (isFSV)
              {
               isChangedDelivery = vOrdHdr.IsVoided || vOrdHdr.PushOffDate != DateTime.MinValue;
              }
             else
              {
               if (vOrdHdr.IsVoided)
                {
                 orderStatus = "DELIVERY VOIDED";
                 isChangedDelivery = true;
                 anyPushOffs = true;
                }
               else if (vOrdHdr.PushOffDate != DateTime.MinValue)
                {
                 orderStatus = "PUSHED TO " + vOrdHdr.PushOffDate.ToString("ddd M/d/yy");
                 isChangedDelivery = true;
                 anyPushOffs = true;
                }
              }
             if (!isChangedDelivery)
              {
               totalToDeliver++;
              }

             int qty = 0;
             foreach (sollevik.PricingLogic.OrderLine ol in vOrdHdr.OrderLines)
              {
               if (ol.QtyShipped > 0 && !ol.IsDiscountOnlyLine && !ol.IsUsedOnServiceTicket)
                {
                 // Counts primary packs: shipped quantity times the item's pack count, cast to
                 // int, e.g. 2 shipped of a 24-pack item adds 48. Unshipped, discount-only and
                 // service-ticket lines are skipped.
                 qty += (int)(((decimal)ol.QtyShipped) * sollevik.Numbers.Round0(mobileCache.GetItemInfo(ol.ItemNid).NbrPrimaryPacks));
                }
              }
             // A changed delivery still shows its own amount and quantity on its line, but neither
             // reaches the summary totals.
             if (!isChangedDelivery)
              {
               totalQty += qty;
               totalAmount += vOrdHdr.TotalChargedOrCredited;
              }

             PrintReport.SectionLines orderHeader = report.AddSection(new string[] { "L1", "R79" });
             orderHeader.Add();
             if (!isFSV)
              {
               orderHeader.Add(("Order # " + vOrdHdr.OrderNumber) + "   " + vOrdHdr.TotalChargedOrCredited.ToString("C") + "   Qty: " + qty , orderStatus);
               orderHeader.Add(new string[] { "Payment terms: " + vOrdHdr.PaymentTermsRecName });
              }
             else
              {
               isOnlyFSV = true;
               orderHeader.Add(("Vending machine " + mobileCache.GetEquipRecName(o.ToEquipNid) + "   (# " + mobileCache.GetEquipRecKey(o.ToEquipNid) + ")   Qty: " + qty), orderStatus);
              }
             orderHeader.Add();

             var invNote = vOrdHdr.InvoiceNote;
             // A note section prints only when the invoice note has non-blank text, split with
             // width 60 between two underline rules.
             if (!string.IsNullOrEmpty(invNote) && invNote.Trim() != "")
              {
               PrintReport.SectionLines orderFooter = report.AddSection(new string[] { "L5" });
               orderFooter.Add(EightyProportionalUnders);
               var invNoteSplitLines = GetSplitLines(60, invNote.Trim());
               foreach (var ln in invNoteSplitLines)
                {
                 orderFooter.Add(ln);
                }
               orderFooter.Add(EightyProportionalUnders);
              }
            }
          }

         TodoEntry entry;
         if (todoDic.TryGetValue(cusNid, out entry))
          {

           PrintReport.SectionLines d = report.AddSection(new string[] { "L1", "R79" });
           d.Add();
           if (entry.DoFullServiceVending && !isOnlyFSV)
            {
             d.Add("*** Full service vending");
            }
           if (entry.DoPresell)
            {
             d.Add("*** Pre-sell");
            }
           if (entry.DoOffTruck)
            {
             d.Add("*** Off truck");
            }
           if (entry.SurveyRecords.Any())
            {
             d.Add("*** Survey");
            }
           if (d.Lines.Any())
            {
             d.Add();
            }
          }

         // Three columns: the customer details on the left, and a label and its value on the
         // right.
         PrintReport.SectionLines s = report.AddSection(new string[] { "L1", "R45", "L47" });
         var custLabel = mobileCache.GetCusLabelName(cusNid);
         var custKeyLine = "Customer # " + mobileCache.GetCusRecKey(cusNid);

         // Newlines are removed so the address and city line each print as one line.
         string shipAddress = mobileCache.GetCusShipAdr2(cusNid).Replace("\n", "").Trim();
         string cityStateZip = (mobileCache.GetCusShipCity(cusNid) + ", " + mobileCache.GetCusShipState(cusNid) + "  " + (mobileCache.GetCusShipZip(cusNid))).Replace("\n", "").Trim();

         var bus = mobileCache.GetCusBusinessHours(cusNid);
         var hours = "";
         // A missing hours value, or one reading "Hours not on file", prints as "Not on file".
         if (string.IsNullOrEmpty(bus) || bus.Trim() == "" || bus == "Hours not on file")
          {
           hours = "Not on file";
          }
         else
          {
           hours = bus;
          }

         string cust_name1 = "Not on file";
         string cust_phone1 = "";
         string cust_phone2 = "";

         // Only the first updatable contact is used; with none, the name stays "Not on file" and
         // both phone numbers stay blank.
         if (mobileCache.GetUpdatableContactRecords(cusNid).Length > 0)
          {
           var contact1 = mobileCache.GetUpdatableContactRecords(cusNid)[0];

           if (!string.IsNullOrEmpty(contact1.ContactName) && contact1.ContactName.Trim() != "")
            {
             cust_name1 = contact1.ContactName;
            }
           if (!string.IsNullOrEmpty(contact1.PhoneNumber) && contact1.PhoneNumber.Trim() != "")
            {
             cust_phone1 = contact1.PhoneNumber;
            }
           if (!string.IsNullOrEmpty(contact1.PhoneNumber2) && contact1.PhoneNumber2.Trim() != "")
            {
             cust_phone2 = contact1.PhoneNumber2;
            }
          }

         s.Add();
         s.Add(custLabel, "Hours: " , hours);
         s.Add(custKeyLine, "Contact: " , cust_name1);
         s.Add(shipAddress, string.Empty, cust_phone1);
         s.Add(cityStateZip, string.Empty, cust_phone2);

         var deliveryInstruction = mobileCache.MobileDownload.Customer(cusNid).CusDeliveryInstruction;
         // The delivery instruction prints in its own section after a blank line, wrapped with
         // width 60.
         if (!string.IsNullOrEmpty(deliveryInstruction.Trim()))
          {
           PrintReport.SectionLines cusHeaderWithNote = report.AddSection(new string[] { "L5" });
           if (!string.IsNullOrEmpty(deliveryInstruction) && deliveryInstruction.Trim() != "")
            {
             cusHeaderWithNote.Add();
             var splitComment = GetSplitLines(60, deliveryInstruction.Trim());
             foreach (var line in splitComment)
              {
               cusHeaderWithNote.Add(line);
              }
            }
          }

        }

       PrintReport.SectionLines shutdown = report.AddSection(new string[] { "L1" });
       shutdown.Add(EightyProportionalUnders);
       shutdown.Add();
       // Totals cover only deliveries that were neither voided nor pushed off.
       string summaryLine = "TO DELIVER: " + totalToDeliver + "     TOTAL AMOUNT: " + totalAmount.ToString("C") + "     TOTAL QTY: " + totalQty;
       shutdown.Add(summaryLine);
       // The caveat appears only after a non-vending void or push-off, the only cases that set
       // anyPushOffs.
       if (anyPushOffs)
        {
         shutdown.Add();
         shutdown.Add("*** Summary does not include voids or push-offs ***");
        }
       shutdown.Add(EightyProportionalUnders);
       // The report name becomes the name of the print request.
       return new PrintRequest(pi, report, ReportName);
      }
    }
  }
}
