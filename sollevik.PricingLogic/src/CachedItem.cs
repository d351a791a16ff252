/*
 * Declares the read-only view of an item record, which extends IRecNid. It covers names, sale and
 * item-type flags, related brand, package, container, class and tax ids, UPCs, cost and
 * default-price values with effective dates, pack and case measures, and deposits. Two members
 * take the IDatabaseCache as an argument, so their answers come from whichever cache the caller
 * passes. GetCaseQty turns a plain quantity into a CaseQty.
 */
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
	public interface CachedItem : IRecNid
	{
		string RecName { get; }
		string RecKey { get; }
		string PackName { get; }
		bool ActiveFlag { get; }
		bool CanSell { get; }
		bool CanSample { get; }
		bool CanIssue { get; }
		bool IsPart { get; }
		bool IsBillingCode { get; }
		bool IsTapHandle { get; }
		bool IsPOS { get; }
		bool IsRawGoods { get; }
		bool IsEmpty { get; }
		bool IsDunnage { get; }
		bool SellOnlyViaAllocations { get; }
		bool IsAlcohol { get; }
		bool IsGas { get; }
		int BrandNid { get; }
		int PackageNid { get; }
		int ContainerNid { get; }
		NumericStringLong RetailUPC { get; }
		NumericStringLong CaseUPC { get; }
		bool IsCase { get; }
		bool IsKeg { get; }
		bool IsAutoCost { get; }
		decimal AutoCost { get; }
		/// <summary>
		/// The manual-cost effective dates are nullable while the cost amounts are plain decimals,
		/// so an amount is always present even when no date is.
		/// </summary>
		ShortDate? ManualCostEffectiveDate { get; }
		decimal ManualCostPrior { get; }
		ShortDate? ManualCost2EffectiveDate { get; }
		decimal ManualCost2 { get; }
		decimal ManualCost { get; }
		int ItemNid { get; }
		int XTaxClassNid { get; }
		int ProductClassNid { get; }
		int CrvContainerTypeNid { get; }
		int TaxClassNid { get; }
		int PrimarySupNid { get; }
		decimal ItemWeight { get; }
		ShortDate? OutOfStockDate { get; }
		/// <summary>
		/// The default prices are nullable, unlike the manual costs, so an item can have no default
		/// price at all.
		/// </summary>
		decimal? DefaultPricePrior { get; }
		ShortDate? DefaultPriceEffectiveDate { get; }
		decimal? DefaultPrice { get; }
		ShortDate? DefaultPrice2EffectiveDate { get; }
		decimal? DefaultPrice2 { get; }
		int PriceBasisNid { get; }
		decimal WeightOrMeasure { get; }
		bool CanOverrideRecName { get; }
		decimal LoadedCost { get; }
		int AltPackFamilyNid { get; }
		int AltPackCasecount { get; }
		bool AltPackIsFractionOfPrimaryPack { get; }
		decimal NbrPrimaryPacks { get; }
		int PacksPerCase { get; }
		int UnitsPerPack { get; }
		decimal GallonsPerCase { get; }
		decimal LitersPerCase { get; }
		int CasesPerLayer { get; }

		bool DepositIsSupplierOriginated { get; }
		decimal Deposit { get; }
		decimal SupplierDeposit { get; }
		/// <summary>
		/// Both lookups need the cache passed in, so callers must supply one even if they hold no
		/// other database state.
		/// </summary>
		ICollection<string> GetSalablePackNames(IDatabaseCache databaseCache);
		ICollection<int> GetCanSamplePackNids(IDatabaseCache databaseCache);
		bool IsRedBull { get; }
		bool IgnoresBrandFamilyCanBuyRestriction { get; }
		CaseQty GetCaseQty(int Qty);
		int CategoryNid { get; }
	}
}
