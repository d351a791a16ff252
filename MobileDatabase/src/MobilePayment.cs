/*
 * Describes one customer payment taken on the handheld: who entered it, for which customer and
 * orders, its type and amount, and a reference number. The payment type chooses which of the
 * receipt, check, coupon, voucher or note fields serves as that single reference.
 * GetNoteOrReferenceNumber, SetNoteOrReferenceNumber and GetDescription all go through this same
 * mapping. A private helper builds an early-pay discount payment from an order.
 */
using System.Collections.Generic;
using System;
using sollevik;
using sollevik.PricingLogic;
using sollevik.VendLib;

namespace MobileDatabase
{
	public class MobilePayment
	{
		public MobilePayment()
		{ }

		/// <summary>
		/// Fills only the identity and timing fields; type, amount and references are set
		/// afterwards through the properties.
		/// </summary>
		public MobilePayment(int cusNid, int companyNid, int empNid, int slsEmpNid, DateTime entryTime)
		{
			CusNid = cusNid;
			CompanyNid = companyNid;
			EmpNid = empNid;
			SlsEmpNid = slsEmpNid;
			EntryTime = entryTime;
		}

		public int PaymentNumber { get; set; }

		public int PaymentOrderNumber { get; set; }

		public List<int> PaymentOrderNumbers { get; set; }

		public int CusNid { get; set; }

		public int SlsEmpNid { get; set; }

		public ePaymentType PaymentType { get; set; }

		public decimal PaymentAmount { get; set; }

		public DateTime EntryTime { get; set; }

		public string CheckNumber { get; set; }

		public string PaymentNote { get; set; }

		public bool IsEarlyPay { get; set; }

		public string VoucherNumber { get; set; }

		public string ReceiptNumber { get; set; }

		public string CouponNumber { get; set; }

		public bool DRSReview { get; set; }

		public int CompanyNid { get; set; }

		public int EmpNid { get; set; }

		public bool IsFinalized { get; set; }

		public int? PostedCusPaymentNid { get; set; }

		/// <summary>
		/// Returns null unless the order is marked early pay and is not voided. Otherwise the
		/// payment carries the order's discount amount, customer, salesperson, company and entry
		/// time, and is typed as an early-pay discount.
		/// </summary>
		private MobilePayment GetEarlyPayDiscountPayment(Order order)
		{
			if (!order.IsEarlyPay)
			{
				return null;
			}

			if (order.IsVoided)
			{
				return null;
			}

			MobilePayment earlyPayPayment = new MobilePayment
															{
																CusNid = order.ToCusNid,
																PaymentOrderNumber = order.OrderNumber,
																IsEarlyPay = true,
																PaymentType = ePaymentType.EarlyPayDiscount,
																SlsEmpNid = order.SlsEmpNid,
																EntryTime = order.EntryTime,
																PaymentNote = "Early pay discount",
																PaymentAmount = order.EarlyPayDiscountAmt,
																CompanyNid = order.CompanyNid
															};

			return earlyPayPayment;
		}

		/// <summary>
		/// Picks the wording from the type and from whether the mapped reference is empty. For
		/// example, a check with CheckNumber "1042" gives "check #1042", a check with none gives
		/// "check (no number)", and any other type shows PaymentNote as "payment '...'".
		/// </summary>
		public string GetDescription()
		{
			string referenceNumber = GetNoteOrReferenceNumber();

			if (string.IsNullOrEmpty(referenceNumber))
			{
				switch (PaymentType)
				{
					case ePaymentType.Cash:
						return "cash";
					case ePaymentType.Check:
						return "check (no number)";
					case ePaymentType.Coupon:
						return "coupon";
					case ePaymentType.Voucher:
						return "voucher";
					default:
						return "payment";
				}
			}

			switch (PaymentType)
			{
				case ePaymentType.Cash:
					return String.Format("cash '{0}'", referenceNumber);
				case ePaymentType.Check:
					return String.Format("check #{0}", referenceNumber);
				case ePaymentType.Coupon:
					return String.Format("coupon {0}", referenceNumber);
				case ePaymentType.Voucher:
					return String.Format("voucher {0}", referenceNumber);
				default:
					return String.Format("payment '{0}'", referenceNumber);
			}
		}

		/// <summary>
		/// Any type other than cash, check, coupon or voucher, including early-pay discount, falls
		/// back to PaymentNote.
		/// </summary>
		public string GetNoteOrReferenceNumber()
		{
			switch (PaymentType)
			{
				case ePaymentType.Cash:
					return ReceiptNumber;
				case ePaymentType.Check:
					return CheckNumber;
				case ePaymentType.Coupon:
					return CouponNumber;
				case ePaymentType.Voucher:
					return VoucherNumber;
				default:
					return PaymentNote;
			}
		}

		/// <summary>
		/// Writes to the same field that GetNoteOrReferenceNumber reads, so PaymentType must be set
		/// first. Changing the type afterwards makes the getter read a different field.
		/// </summary>
		public void SetNoteOrReferenceNumber(string noteOrReferenceNumber)
		{
			switch (PaymentType)
			{
				case ePaymentType.Cash:
					ReceiptNumber = noteOrReferenceNumber;
					break;
				case ePaymentType.Check:
					CheckNumber = noteOrReferenceNumber;
					break;
				case ePaymentType.Coupon:
					CouponNumber = noteOrReferenceNumber;
					break;
				case ePaymentType.Voucher:
					VoucherNumber = noteOrReferenceNumber;
					break;
				default:
					PaymentNote = noteOrReferenceNumber;
					break;
			}
		}
	}
}
