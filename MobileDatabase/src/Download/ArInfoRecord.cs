/*
 * Describes one receivable entry for a customer, with amounts owed, open credit and a due date. It
 * is built either from fully supplied values or from an order in progress, a pricing order or a
 * mobile payment. The derived constructors split one signed amount into TotalOwed, which is never
 * negative, and OpenCredit, which holds the size of a negative amount. TicketNumber is one number
 * whose meaning follows the IsOrder, IsCusPayment and IsCusCharge flags, exposed as nullable
 * views.
 */
using System;
using Decimal2 = sollevik.Decimal2;

namespace MobileDatabase.Download
	{
	public class ArInfoRecord
		{
		/// <summary>
		/// Shared number read through OrderNumber, CusPaymentNid or CusChargeNid depending on which
		/// type flag is set; ToString and RawTicketNumber read it regardless of the flags.
		/// </summary>
		private int TicketNumber;

		#region Properties
		public int				CusNid										{ get; private set; }
		public DateTime			RecvDate									{ get; private set; } 
		public int				BillToNid									{ get; private set; }
		public decimal			OriginalAmount								{ get; private set; }
		public decimal			TotalOwed									{ get; private set; }
		public decimal			PastDueAmount								{ get; private set; }
		public decimal			OpenCredit									{ get; private set; }
		/// <summary>
		/// Both flags are false when TotalOwed and OpenCredit are both zero or both positive, so a
		/// record can be neither a charge nor a credit.
		/// </summary>
		public bool				IsCharge									{ get { return TotalOwed > 0 && OpenCredit == 0; } }
		public bool				IsCredit									{ get { return TotalOwed == 0 && OpenCredit > 0; } }
		public DateTime			DueByDate									{ get; private set; }	
		public string			FullDescription								{ get; private set; }
		public string			ReceivablesNote								{ get; private set; }
		public int				CompanyNid									{ get; private set; }
		#endregion

		#region Computed
		/// <summary>
		/// Counts whole days from RecvDate to today's midnight, truncated by the cast; a RecvDate
		/// of yesterday at 15:00 is only 9 hours back and gives 0.
		/// </summary>
		public int				Age											{ get { return (int)DateTime.Today.Subtract(this.RecvDate).TotalDays; } }
		/// <summary>
		/// Late only when the due date is strictly before today and something is owed; a record due
		/// today is not late.
		/// </summary>
		public bool				Late										{ get { return DateTime.Compare(this.DueByDate, DateTime.Today.Date) < 0 && TotalOwed > 0; } }
		/// <summary>Returns null if IsOrder is false.
		/// If IsOrder is true, the nullable int value is the Order Number.</summary>
		public int?				OrderNumber									{ get { return this.IsOrder ? this.TicketNumber : (int?)null; } }
		public int?				CusPaymentNid								{ get { return this.IsCusPayment ? this.TicketNumber : (int?)null; } }
		public int?				CusChargeNid								{ get { return this.IsCusCharge ? this.TicketNumber : (int?)null; } }
		public int				RawTicketNumber								{ get { return this.TicketNumber; } }
		public bool				IsCusPayment								{ get; private set; }
		public bool				IsCusCharge									{ get; private set; }
		public bool				IsOrder										{ get; private set; }
		/// <summary>
		/// Unlike the other flags, this one is publicly settable and no constructor here sets it,
		/// so it starts false.
		/// </summary>
		public bool				IsManualAddition							{ get; set; }
		public bool				IsEscrow                                    { get; private set; }
		public bool				IsPOA										{ get; private set; }
		public int				PaymentTermsNid								{ get; private set; }
		/// <summary>
		/// Set only by the two order-based constructors; the full-value and payment constructors
		/// leave it null.
		/// </summary>
		public decimal?			EarlyPayDiscountAmtPossible_IfFromAnOrderObject { get; private set; }
		public bool				IsInOpenMobileUpload						{ get; set; }
		public bool				IsInClosedOrFinalizedMobileUpload			{ get; set; }
		#endregion

		#region Methods
		/// <summary>
		/// Positive for money owed and negative for open credit; a payment of 100 gives TotalOwed 0
		/// and OpenCredit 100, so Balance is -100.
		/// </summary>
		public decimal			Balance										{ get { return this.TotalOwed - this.OpenCredit; } }
		#endregion

		/// <summary>
		///  Display summary
		///  </summary>
		public override string ToString()
			{
			// The type stays empty when none of the three flags is set. The amount falls back to
			// OpenCredit whenever nothing is owed, so a record with no flags and no amounts prints
			// a blank type and 0.
			string type = "";
			if (this.IsOrder) type = "Order";
			else if (this.IsCusCharge) type = "Charge";
			else if (this.IsCusPayment) type = "Payment";
			decimal amount = 0M;
			if (this.TotalOwed > 0) amount = this.TotalOwed;
			else amount = this.OpenCredit;
			return type + " " + this.TicketNumber + ": " + amount;
			}
		
		/// <summary>
		/// Takes the owed and credit amounts as given, without splitting a signed amount;
		/// OriginalAmount is stored independently of them.
		/// </summary>
		public ArInfoRecord (
			int cusNid, DateTime recvDate, int billToNid, decimal originalAmount, 
			decimal totalOwed, DateTime dueByDate, decimal pastDueAmount, decimal openCredit, 
			string fullDescription, string receivablesNote, int companyNid, int ticketNumber,
			bool isCusPayment, bool isCusCharge, bool isOrder, int paymentTermsNid,
			bool isEscrow, bool isPOA)
		{
		this.OriginalAmount = originalAmount;
		this.TotalOwed             = totalOwed;
		this.OpenCredit  = openCredit;
		this.PastDueAmount         = pastDueAmount;
		this.CusNid                = cusNid;
		this.RecvDate              = recvDate;
		this.BillToNid             = billToNid;
		this.DueByDate             = dueByDate;
		this.FullDescription       = fullDescription;
		this.ReceivablesNote       = receivablesNote;
		this.CompanyNid            = companyNid;
		this.TicketNumber          = ticketNumber;
		this.IsCusPayment          = isCusPayment;
		this.IsCusCharge           = isCusCharge;
		this.IsOrder               = isOrder;
		this.PaymentTermsNid       = paymentTermsNid;
		this.EarlyPayDiscountAmtPossible_IfFromAnOrderObject = null;
		this.IsEscrow              = isEscrow;
		this.IsPOA				   = isPOA;
		}
		/// <summary>Construct a data item from an in-progress but not yet saved order.</summary>
		public ArInfoRecord(OrderBlob order, sollevik.PricingLogic.IDatabaseCache databaseCache)
			{
			// Adds POAAmount to the order total. A total of -25 gives TotalOwed 0 and OpenCredit
			// 25, while 40 gives TotalOwed 40 and OpenCredit 0. IsEscrow and IsPOA are not set
			// here and stay false.
			var orderAmount = order.TotalChargedOrCredited + order.POAAmount;
			this.OriginalAmount = orderAmount;
			this.TotalOwed = orderAmount < 0 ? 0 : orderAmount;
			this.OpenCredit = orderAmount < 0 ? -orderAmount : 0;
			this.PastDueAmount = 0;

			this.CusNid = order.ToCusNid;
			this.RecvDate = order.SalesHistoryDate;
			this.BillToNid = order.ToCusNid;
			// A delivered order with no DeliveredDate falls back to now, and an undelivered one
			// always counts from now; the payment terms are then applied to that starting date to
			// get the due date.
			var deliveredDate = order.DeliveredDate ?? DateTime.Now;
			var dateForDueDateCalculation = order.IsDelivered ? deliveredDate : DateTime.Now;
			this.DueByDate = (DateTime)databaseCache.GetDueDate(order.PaymentTermsNid, (sollevik.ShortDate)dateForDueDateCalculation);
			this.FullDescription = "Order " + order.OrderNumber;
			this.ReceivablesNote = "";
			this.CompanyNid = order.CompanyNid;
			this.TicketNumber = order.OrderNumber;
			this.IsCusPayment = false;
			this.IsCusCharge = false;
			this.IsOrder = true;
			this.PaymentTermsNid = order.PaymentTermsNid;
			this.EarlyPayDiscountAmtPossible_IfFromAnOrderObject = order.EarlyPayDiscountAmtPossible;
			}
		public ArInfoRecord(sollevik.PricingLogic.Order order)
			{
			var orderAmount = order.TotalChargedOrCredited + order.POAAmount;
			this.OriginalAmount = orderAmount;
			this.TotalOwed = orderAmount < 0 ? 0 : orderAmount;
			this.OpenCredit = orderAmount < 0 ? -orderAmount : 0;
			this.PastDueAmount = 0;
			this.CusNid = order.ToCusNid;
			this.RecvDate = order.SalesHistoryDate;
			this.BillToNid = order.ToCusNid;
			var dateForDueDateCalculation = order.IsDelivered ? order.DeliveredDate : DateTime.Now;
			this.DueByDate = (DateTime)order.DatabaseCache.GetDueDate(order.PaymentTermsNid, (sollevik.ShortDate)dateForDueDateCalculation);
			this.FullDescription = "Order " + order.OrderNumber;
			this.ReceivablesNote = "";
			this.CompanyNid = order.CompanyNid;
			this.TicketNumber = order.OrderNumber;
			this.IsCusPayment = false;
			this.IsCusCharge = false;
			this.IsOrder = true;
			this.PaymentTermsNid = order.PaymentTermsNid;
			this.EarlyPayDiscountAmtPossible_IfFromAnOrderObject = order.EarlyPayDiscountAmtPossible;
			}
		public ArInfoRecord(MobilePayment payment)
			{
			// The payment amount is negated so an ordinary payment lands in OpenCredit; a payment
			// of -30 would instead become TotalOwed 30.
			decimal amount = -payment.PaymentAmount;
			this.OriginalAmount = amount;
			this.TotalOwed = amount < 0 ? 0 : amount;
			this.OpenCredit = amount < 0 ? -amount : 0;
			this.PastDueAmount = 0;
			this.CusNid = payment.CusNid;
			this.RecvDate = payment.EntryTime;
			this.BillToNid = payment.CusNid;
			// The due date is the entry time and the terms are 0, so for a positive payment Late
			// stays false because nothing is owed.
			this.DueByDate = payment.EntryTime;
			this.FullDescription = payment.GetDescription();
			this.ReceivablesNote = "";
			this.CompanyNid = payment.CompanyNid;
			this.TicketNumber = payment.PaymentNumber;
			this.IsCusPayment = true;
			this.IsCusCharge = false;
			this.IsOrder = false;
			this.PaymentTermsNid = 0;
			this.EarlyPayDiscountAmtPossible_IfFromAnOrderObject = null;
			}
		}
	}
