/*
 * Keeps payment apply lines keyed by LineItemNid, journaling adds and removals as "@S" lines. The
 * bulk removals walk a copy of the list, because each removal replaces the underlying list, and
 * they skip finalized lines. GetNextUniqueCusPaymentApplyLineItemNid returns one more than the
 * highest number recorded.
 */
using System.Linq;
using System.Collections.Generic;
using sollevik.PricingLogic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private System.Collections.Generic.List<sollevik.PricingLogic.CusPaymentApply> _RecordedCusPaymentApplies = new System.Collections.Generic.List<sollevik.PricingLogic.CusPaymentApply>();
    
    public System.Collections.Generic.IEnumerable<sollevik.PricingLogic.CusPaymentApply> RecordedCusPaymentApplies { get { return _RecordedCusPaymentApplies; } }
    public int NbrCusPaymentApplies { get { return _RecordedCusPaymentApplies.Count; } }
    
    public void AddOrReplaceCusPaymentApply(sollevik.PricingLogic.CusPaymentApply apply)
    {
      AppendAndBackupCusPaymentApply(apply);
      AddOrReplaceCusPaymentApplyCore(apply);
    }
    private void AddOrReplaceCusPaymentApplyCore(sollevik.PricingLogic.CusPaymentApply apply)
    {
      for (int i = 0; i < _RecordedCusPaymentApplies.Count; i++)
      {
        int? ln = _RecordedCusPaymentApplies[i].LineItemNid;
        int? mine = apply.LineItemNid;
        // The comparison is on int?, so two null LineItemNids match each other.
        if (ln == mine)
        {
          _RecordedCusPaymentApplies[i] = apply;
          return;
        }
      }
      _RecordedCusPaymentApplies.Add(apply);
    }
    public void RemoveCusPaymentApply(int LineItemNid)
    {
      AppendAndBackupCusPaymentApplyRemoval(LineItemNid);
      RemoveCusPaymentApplyCore(LineItemNid);
    }
    public void RemoveCusPaymentAppliesForPayment(int paymentNumber)
    {
      // Each unfinalized apply from this payment goes through RemoveCusPaymentApply, so every one
      // is journaled separately.
      foreach (var CusPaymentApply in new List<CusPaymentApply>(RecordedCusPaymentApplies))
      {
        if (!CusPaymentApply.IsFinalized)
        {
          if (CusPaymentApply.FromCusPaymentNid == paymentNumber)
          {
            RemoveCusPaymentApply(CusPaymentApply.LineItemNid.Value);
          }
        }
      }
    }
    public void RemoveCusPaymentAppliesForOrder(int orderNumber)
    {
      foreach (var CusPaymentApply in new List<CusPaymentApply>(RecordedCusPaymentApplies))
      {
        if (!CusPaymentApply.IsFinalized)
        {
          // An apply is removed when the order is either its source or its target.
          if (CusPaymentApply.FromOrderTicketNumber == orderNumber || CusPaymentApply.ToOrderTicketNumber == orderNumber)
          {
            RemoveCusPaymentApply(CusPaymentApply.LineItemNid.Value);
          }
        }
      }
    }
    /// <summary>
    /// Builds a new list without the matching lines rather than removing in place; every line with
    /// that number goes.
    /// </summary>
    private void RemoveCusPaymentApplyCore(int LineItemNid)
    {
      System.Collections.Generic.List<sollevik.PricingLogic.CusPaymentApply> newIncompleteSurveys = new System.Collections.Generic.List<sollevik.PricingLogic.CusPaymentApply>();
      foreach (var MobileCusPaymentApply in _RecordedCusPaymentApplies)
      {
        if (MobileCusPaymentApply.LineItemNid != LineItemNid)
        {
          newIncompleteSurveys.Add(MobileCusPaymentApply);
        }
      }
      _RecordedCusPaymentApplies = newIncompleteSurveys;
    }
    /// <summary>
    /// An empty list gives 1; lines numbered 3 and 8 give 9.
    /// </summary>
    public int GetNextUniqueCusPaymentApplyLineItemNid()
    {
      if (!_RecordedCusPaymentApplies.Any())
        return 1;
      return _RecordedCusPaymentApplies.Max(x => x.LineItemNid.Value) + 1;
    }
  }
}
