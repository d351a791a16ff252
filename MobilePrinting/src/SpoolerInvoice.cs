/*
 * Prints a thermal invoice by spooling the shared invoice header lines into the report first, then
 * this class's header, body and footer sections in that order, with the payment list passed only
 * to the footer.
 */
using System.Collections.Generic;
using sollevik;
using sollevik.PricingLogic;

using MobileDatabase;
using MobileDatabase.Download;

namespace MobilePrinting
{
 public static partial class Spooler
  {
   private partial class ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles
    {
     internal ThermalInvoiceSingleLineNoItemNoUpcNetWithBottles()
      {
      }

     public void Generate(
      PrintReport report, PrintInfo pi, sollevik.PricingLogic.Order o, List<MobileDatabase.MobilePayment> p)
      {
       Spooler.SpoolInvoiceHeaderLines(pi, report, o.CompanyNid, null);
       this.Header(pi, o, report);
       this.Body(pi, o, report);
       this.Footer(pi, o, p, report);
      }
    }
  }	// eof class Spooler
}
