/*
 * Turns one order's payment-application records into printable payment rows, produced lazily as
 * the caller enumerates. Applications drawn from a one-stop payment are grouped by payment number,
 * and each group becomes one row with its summed amount and the matching payment's type and
 * reference fields. Applications drawn from an earlier order ticket are grouped by ticket and
 * become credit-invoice rows.
 */
namespace MobilePrinting
{
	using System.Collections.Generic;
	using System.Linq;

	using sollevik.PricingLogic;

	/// <summary>
	/// The printing Spooler.
	/// </summary>
	public static partial class Spooler
	{
		#region Applied Payments

		/// <summary>
		/// Builds one payment per one-stop payment applied to the order,
		/// then one credit invoice payment per ticket applied to the order.
		/// </summary>
		private static IEnumerable<MobileDatabase.MobilePayment> GetAppliedPayments(ICollection<MobileDatabase.MobilePayment> oneStopPayments, ICollection<CusPaymentApply> appliesForOrder)
		{
			// Grouping merges several partial applications of one payment into a single row, so
			// applies of 30 and 20 from payment 7 yield one row of 50.
			var byPayment = appliesForOrder.Where(x => x.FromCusPaymentNid.HasValue).GroupBy(x => x.FromCusPaymentNid.Value);
			foreach (var applyByPayment in byPayment)
			{
				// SingleOrDefault throws if two one-stop payments share this number; a group with
				// no matching payment is skipped, so its amount prints nowhere.
				var payment = oneStopPayments.SingleOrDefault(x => x.PaymentNumber == applyByPayment.Key);
				if (payment == null)
				{
					continue;
				}

				var amount = applyByPayment.Sum(x => x.Amount);
				var applied = new MobileDatabase.MobilePayment
				{
					PaymentAmount = amount,
					PaymentType = payment.PaymentType,
					CheckNumber = payment.CheckNumber,
					CouponNumber = payment.CouponNumber,
					ReceiptNumber = payment.ReceiptNumber,
					PaymentNote = payment.PaymentNote
				};
				yield return applied;
			}

			// This filter is independent of the first pass, so an application carrying both a
			// payment number and a ticket number yields rows in both passes.
			var byTicket = appliesForOrder.Where(x => x.FromOrderTicketNumber.HasValue).GroupBy(x => x.FromOrderTicketNumber.Value);
			foreach (var applyByTicket in byTicket)
			{
				var amount = applyByTicket.Sum(x => x.Amount);
				// The ticket number goes into CheckNumber because the footer prints CreditInvoice
				// rows as "Credit invoice #" followed by CheckNumber.
				var credit = new MobileDatabase.MobilePayment
				{
					PaymentAmount = amount,
					CheckNumber = applyByTicket.Key.ToString(),
					PaymentType = MobileDatabase.ePaymentType.CreditInvoice
				};
				yield return credit;
			}
		}

		#endregion
    }
}
