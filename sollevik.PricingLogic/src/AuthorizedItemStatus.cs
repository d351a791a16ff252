/*
 * Lists the outcomes of checking whether an item may be sold. OK is zero, and each other member
 * names a separate reason against the sale.
 */
namespace sollevik.PricingLogic
{
	public enum AuthorizedItemStatus
	{
		/// <summary>
		/// OK stays zero, so a default-initialized status reads as OK. Later members take
		/// consecutive values in declaration order, so inserting one mid-list renumbers every
		/// member after it.
		/// </summary>
		OK = 0,
		ErasedItem,
		NoCanSell,
		PrivateLabelRestriction,
		MissingLiquorLicense,
		ExpiredLiquorLicense,
		CannotBuyStrongBeer,
		CannotBuyWine,
		UnauthorizedItem,
		UnauthorizedItemNotInCustomersBrandFamilies,
		UnauthorizedItemNotInTerritorysBrandFamilies,
		AllocationRestriction,
		ErasedCustomer,
		NoPermit,
		SuspendedPermit,
		DelinquentPermit,
		ExpiredPermit,
		Blacklisted,
		NoRedBullSalesToOffPremiseAccounts,
		CountyBlacklisted,
		NoSellHoldCode,
		NotScheduledPreseller,
		NoCanIssue,
		NotInWarehouseSellableProductSet,
		DisallowedProductClass,
		ProductIsInNonReturnProductSet,
		NoSellAlcoholStateNonCompliance,
		/// <summary>
		/// A billing code whose activity is not allowed on this order type.
		/// </summary>
		InelligibleBillingCodeActivityForOrderType,
	}
}
