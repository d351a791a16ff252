/*
 * Gives ledger entry sources explicit integer values, loosely banded by hundreds: order entries
 * around 100–140, purchase entries around 200–219, item-transfer entries around 300–313, customer
 * payments, charges, transfers and vending in the 600s, and route reconciliation in the 700s.
 * Because every value is explicit, reordering members is harmless, but changing a number changes
 * what any stored or compared integer maps to. The bands are not strict, so a source's group
 * cannot be reliably derived from its number alone.
 */
namespace sollevik.Ledger
{
	public enum eLedgerSource
	{
		/// <summary>
		/// None is zero, so an unset source reads as None.
		/// </summary>
		None = 0,
		/// <summary>
		/// Order-level and OrderLine values share the same 100-range and interleave. For example,
		/// Order_SalesTax at 104 sits between OrderLine_Cost at 102 and OrderLine_Deposit at 109,
		/// so no number split separates order from line sources.
		/// </summary>
		Order_SalesTax = 104,
		Order_TotalFreight = 105,
		Order_DiscountAmt = 107,
		/// <summary>
		/// The range has gaps such as 103, 106, 108 and 111, and casting such a number yields a
		/// value with no named member.
		/// </summary>
		OrderLine_Price = 100,
		OrderLine_Discount = 101,
		OrderLine_Cost = 102,
		OrderLine_ExciseTax = 112,
		OrderLine_CityExciseTax = 120,
		OrderLine_Deposit = 109,
		OrderLine_RebateAmount = 110,
		OrderLine_CRV = 113,
		OrderLine_SplitCaseCharge = 114,
		OrderLine_DeliveryCharge = 115,
		OrderLine_FreightCharge = 116,
		OrderLine_CarrierDeposit = 117,
		OrderLine_BagCredit = 118,
		OrderLine_StatePickupCredit = 119,
		OrderLine_CMAOnInvoice = 130,
		OrderLine_CMAOffInvoice = 131,
		OrderLine_CTMOnInvoice = 132,
		OrderLine_CTMOffInvoice = 133,
		OrderLine_CCFOnInvoice = 134,
		OrderLine_CCFOffInvoice = 135,
		Order_SalesTaxState = 136,
		Order_SalesTaxCounty = 137,
		Order_SalesTaxCity = 138,
		Order_SalesTaxLocal = 139,
		Order_SalesTaxWholesale = 140,

		Purchase_TotalFreight = 203,
		Purchase_TotalCustomsTax = 204,
		Purchase_TotalCustomsDuty = 205,
		Purchase_TotalCustomsOtherPayments = 206,
		PurchaseLine_PurchasePrice = 201,
		PurchaseLine_Discount = 202,
		PurchaseLine_Deposit = 207,
		PurchaseLine_Freight = 208,
		PurchaseLine_CostComponent1 = 209,
		PurchaseLine_CostComponent2 = 210,
		PurchaseLine_CostComponent3 = 211,
		PurchaseLine_CostComponent4 = 212,
		PurchaseLine_CostComponent5 = 213,
		PurchaseLine_CostComponent6 = 214,
		PurchaseLine_CostComponent7 = 215,
		PurchaseLine_CostComponent8 = 216,
		PurchaseLine_CostComponent9 = 217,
		PurchaseLine_CostComponent10 = 218,
		PurchaseLine_ExciseTax = 219,

		ItemTransferLine_TransferOutCost = 300,
		ItemTransferLine_TransferInCost = 301,
		ItemTransferLine_RepackCost = 302,
		/// <summary>
		/// The write-off cost is 500, outside the 300s used by the other transfer-line members.
		/// </summary>
		ItemTransferLine_WriteoffCost = 500,
		ItemTransferLine_RepackSupplierDeposit = 306,
		ItemTransferLine_TransferOutSupplierDeposit = 303,
		ItemTransferLine_TransferInSupplierDeposit = 304,
		ItemTransferLine_WriteoffSupplierDeposit = 305,
		ItemTransferLine_W2WFreightCost = 307,
		ItemTransferLine_TransferInW2WFreightCost = 308,
		ItemTransferLine_TransferOutW2WFreightCost = 309,
		ItemTransferLine_TransferInW2WExciseTax = 310,
		ItemTransferLine_TransferOutW2WExciseTax = 311,
		ItemTransferLine_TransferInW2WCostDifferential = 312,
		ItemTransferLine_TransferOutW2WCostDifferential = 313,

		/// <summary>
		/// Payment, charge, fund-transfer, credit-transfer, intercompany and vending members all
		/// draw from 600–631 and interleave. For example, CusCharge_BadCheckFee is 601 and
		/// CusPayment_EFTAmount is 603.
		/// </summary>
		CusPayment_CheckAmount = 600,
		CusPayment_CashAmount = 604,
		CusPayment_CreditCardAmount = 605,
		CusPayment_VoucherAmountRedeemed = 606,
		CusPayment_CouponAmountRedeemed = 607,
		CusPayment_EarlyPayDiscountAmount = 611,
		CusPayment_EFTAmount = 603,
		CusPayment_EscrowPayment = 614,
		CusPayment_ARWriteoffs = 613,
		FundsTransferOut = 615,
		FundsTransferIn = 616,
		CreditTransferOut = 617,
		CreditTransferIn = 618,

		/// <summary>
		/// These purchase-line members sit in the 600s, not with the 200-range purchase values.
		/// </summary>
		PurchaseLine_IntercompanyPayablesOut = 628,
		PurchaseLine_IntercompanyPayablesIn = 629,

		CusCharge_BadCheckFee = 601,
		CusCharge_BadCheckAmount = 602,
		CusCharge_MiscChargeAmount = 608,
		CusCharge_RentAmount = 609,
		CusCharge_FinanceChargeFees = 610,
		CusCharge_VoidedPaymentAmount = 612,
		CusCharge_EFTAmount = 627,

		RouteRec_DiscrepancyWriteoff = 701,
		RouteRec_DiscrepancyChargedToDriver = 702,
		RouteRec_FoodExpense = 703,
		RouteRec_FuelExpense = 704,
		RouteRec_TollExpense = 705,
		RouteRec_LodgingExpense = 706,
		RouteRec_OtherExpense = 707,

		Vending_Tax = 619,
		Vending_CashCollections = 620,
		Vending_CardCollections = 621,
		Vending_Refunds = 622,
		Vending_CommissionsPaid = 623,
		Vending_CommissionsAccrued = 624,

		Vending_IntercompanyChecksOut = 630,
		Vending_IntercompanyChecksIn = 631,

		VendingLine_Cost = 625,
		VendingLine_Revenue = 626
	}
}
