using System.Collections.Generic;
using System.Linq;
using sollevik.PricingLogic;
using MobileDatabase;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        /// <summary>
        /// One stand-in payment for each apply made from one of these payments: a copy of the payment holding the
        /// amount applied and the payment's number negated. It shows on an invoice the credit a payment gives the
        /// order and is never a real payment. Applies from anything but these payments give nothing.
        /// </summary>
        internal static IEnumerable<MobilePayment> GetFakePaymentsForOrder(IEnumerable<MobilePayment> payments, IEnumerable<CusPaymentApply> applies)
        {
            foreach (CusPaymentApply apply in applies)
            {
                MobilePayment payment = payments.FirstOrDefault(x => apply.FromCusPaymentNid == x.PaymentNumber);
                if (payment == null)
                    continue;

                yield return new MobilePayment
                {
                    PaymentNumber = -payment.PaymentNumber,
                    PaymentOrderNumber = apply.ToOrderTicketNumber ?? 0,
                    PaymentAmount = apply.Amount,
                    PaymentType = payment.PaymentType,
                    CusNid = payment.CusNid,
                    CompanyNid = payment.CompanyNid,
                    SlsEmpNid = payment.SlsEmpNid,
                    EmpNid = payment.EmpNid,
                    EntryTime = payment.EntryTime,
                    CheckNumber = payment.CheckNumber,
                    VoucherNumber = payment.VoucherNumber,
                    ReceiptNumber = payment.ReceiptNumber,
                    CouponNumber = payment.CouponNumber,
                    PaymentNote = payment.PaymentNote,
                    IsEarlyPay = payment.IsEarlyPay
                };
            }
        }
    }
}
