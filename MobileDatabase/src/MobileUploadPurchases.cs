/*
 * Keeps purchases keyed by TicketNumber, replacing in place on a repeat. Adds and removals are
 * journaled as "@g" and "@g!!" lines before memory changes.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private System.Collections.Generic.List<sollevik.PricingLogic.Purchase> _Purchases = new System.Collections.Generic.List<sollevik.PricingLogic.Purchase>();

    public IEnumerable<sollevik.PricingLogic.Purchase> Purchases { get { return _Purchases; } }
    public int NbrPurchases { get { return _Purchases.Count; } }

    public void AddOrReplacePurchase(sollevik.PricingLogic.Purchase Purchase)
    {
      AppendAndBackupPurchase(Purchase);
      AddOrReplacePurchaseCore(Purchase);
    }
    private void AddOrReplacePurchaseCore(sollevik.PricingLogic.Purchase Purchase)
    {
      for (int i = 0; i < _Purchases.Count; i++)
      {
        if (_Purchases[i].TicketNumber == Purchase.TicketNumber)
        {
          _Purchases[i] = Purchase;
          return;
        }
      }
      _Purchases.Add(Purchase);
    }
    public void RemovePurchase(int TicketNumber)
    {
      AppendAndBackupPurchaseRemoval(TicketNumber);
      RemovePurchaseCore(TicketNumber);
    }
    private void RemovePurchaseCore(int TicketNumber)
    {
      var newIncompleteVendTickets = new System.Collections.Generic.List<sollevik.PricingLogic.Purchase>(_Purchases.Count - 1);
      foreach (var Purchase in _Purchases)
      {
        if (Purchase.TicketNumber != TicketNumber)
        {
          newIncompleteVendTickets.Add(Purchase);
        }
      }
      _Purchases = newIncompleteVendTickets;
    }
    /// <summary>
    /// Drops every new purchase ticket whose OriginalTicketNumber equals the given number,
    /// journaling a removal for each, and keeps all other purchases. An empty list returns at once.
    /// For example, new tickets 9001 and 9002 both with original 500, given 500, leave only the
    /// other purchases.
    /// </summary>
    public void RemovePartialPurchaseReceipts(int TicketNumber)
    {
      if (_Purchases.Count == 0)
      {
        return;
      }
      var newIncompleteVendTickets = new System.Collections.Generic.List<sollevik.PricingLogic.Purchase>(_Purchases.Count - 1);
      foreach (var Purchase in _Purchases)
      {
        if (Purchase.IsNewTicket && Purchase.OriginalTicketNumber != null)
        {
          if (Purchase.OriginalTicketNumber.Value == TicketNumber)
          {
            AppendAndBackupPurchaseRemoval(Purchase.TicketNumber);
            continue;
          }
        }
        // otherwise add it in. NOTE: Testing Is new and original non null MUST be added
        newIncompleteVendTickets.Add(Purchase);
      }
      _Purchases = newIncompleteVendTickets;
    }
  }
}
