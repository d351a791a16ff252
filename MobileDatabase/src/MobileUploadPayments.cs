/*
 * Keeps mobile payments keyed by PaymentNumber, replacing in place on a repeated number. Adds are
 * journaled as "@e" blobs and removals as "@e!!" plus the number, before memory changes. The
 * per-customer queries scan the whole list.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<MobilePayment> _RecordedPayments = new List<MobilePayment>();

    public IEnumerable<MobilePayment> RecordedPayments { get { return _RecordedPayments; } }
    public int NbrRecordedPayments { get { return _RecordedPayments.Count; } }

    public void AddOrReplaceMobilePayment(MobilePayment MobilePayment)
    {
      AppendAndBackupPayment(MobilePayment);
      AddOrReplaceMobilePaymentCore(MobilePayment);
    }
    private void AddOrReplaceMobilePaymentCore(MobilePayment MobilePayment)
    {
      for (var i = 0; i < _RecordedPayments.Count; i++)
      {
        if (_RecordedPayments[i].PaymentNumber == MobilePayment.PaymentNumber)
        {
          _RecordedPayments[i] = MobilePayment;
          return;
        }
      }
      _RecordedPayments.Add(MobilePayment);
    }
    public int GetNumberOfPaymentsForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var p in _RecordedPayments)
      {
        if (p.CusNid == cusNid)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }
    public IEnumerable<MobilePayment> GetPaymentsForCustomer(int cusNid)
    {
      foreach (var p in _RecordedPayments)
      {
        if (p.CusNid == cusNid)
        {
          yield return p;
        }
      }
    }
    public bool PaymentNumberOnFileForCustomer(int cusNid, int paymentNumber)
    {
      foreach (var p in _RecordedPayments)
      {
        if (p.CusNid == cusNid && p.PaymentNumber == paymentNumber)
        {
          return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Here an off-invoice payment is one whose PaymentOrderNumber is 0.
    /// </summary>
    public bool AnOffInvoicePaymentOnFileForCustomer(int cusNid)
    {
      foreach (var p in _RecordedPayments)
      {
        if (p.CusNid == cusNid && p.PaymentOrderNumber == 0)
        {
          return true;
        }
      }
      return false;
    }
    public void RemovePayment(int PaymentNumber)
    {
      AppendAndBackupPaymentRemoval(PaymentNumber);
      RemovePaymentCore(PaymentNumber);
    }
    /// <summary>
    /// Rebuilds the list without any payment of that number.
    /// </summary>
    private void RemovePaymentCore(int PaymentNumber)
    {
      var newIncompleteSurveys = new System.Collections.Generic.List<MobilePayment>();
      foreach (var MobilePayment in _RecordedPayments)
      {
        if (MobilePayment.PaymentNumber != PaymentNumber)
        {
          newIncompleteSurveys.Add(MobilePayment);
        }
      }
      _RecordedPayments = newIncompleteSurveys;
    }
  }
}
