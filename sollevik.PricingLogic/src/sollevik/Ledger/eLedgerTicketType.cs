namespace sollevik.Ledger
{
	/// <summary>
	/// Ledger ticket kinds with explicit consecutive values from 0 to 12; Order is zero and
	/// therefore the default.
	/// </summary>
	public enum eLedgerTicketType
	{
		Order = 0,
		Purchase = 1,
		ItemTransfer = 2,
		CusPayment = 3,
		CusCharge = 4,
		RouteRec = 5,
		BillAndHold_HoldTrans = 6,
		BillAndHold_UnholdTrans = 7,
		FundsXfer = 8,
		CreditXfer = 9,

		VendTax = 10,
		VendTicket = 11,

		BankDepositAdjustment = 12
	}


}
