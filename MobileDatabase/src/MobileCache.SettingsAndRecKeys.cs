/*
 * Answers IDatabaseCache queries from the downloaded handheld data reached through MobileDownload
 * and mobileDownload. Special prices for a pricing parent are parsed from a compact character
 * blob. Container, split-case-charge and tax-rate records are copied into the cache's own types.
 * Most settings read live from the handheld record on every call, while a few are fixed constants.
 * The remaining methods turn record nids into keys and names and keys back into nids. Transfer
 * types, write-off reasons and batches have no downloaded records, so their keys and names are
 * built as "#nid#" strings.
 */
namespace MobileDatabase {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	
	using sollevik;
	using sollevik.PricingLogic;
	
	/// <summary>
	/// MobileCache implements IDatabaseCache.
	/// This allows MobileCache (which queries data downloaded from a server) to be used 
	/// by C#.NET in lieu of ItemCacheWrapper/CustomerCacheWrapper/etc. (which query C++ globals).
	/// </summary>
	public partial class MobileCache : IDatabaseCache {
		/// <summary>
		/// Walks the customer's SpecialPricesBlob one character at a time. Digits build up a
		/// number, and each letter then uses that number and clears it. The price and dates stay in
		/// force across entries, so one p/s/t group can apply to several 'i' items that follow it.
		/// For example, "250p0s0t17i18i" yields items 17 and 18, each with scaled price 250 and
		/// dates from MinValue to MaxValue. Entries come back in blob order.
		/// </summary>
		public List<SpecialPrice> GetSpecialPrices(int pricingParentNid, ShortDate earliestShipDate) {
			List<SpecialPrice> specialPrices = new List<SpecialPrice>();
			// These four values carry over from one blob entry to the next, so an 'i' with no
			// earlier 'p', 's' or 't' gets price 0 and an open date range.
			ShortDate startDate = ShortDate.MinValue;
			ShortDate endDate = ShortDate.MaxValue;
			int specPriceScaledPrice = 0;
			int ref_id = 0;
			// first parse the special prices
						
			foreach (char c in MobileDownload.Customer(pricingParentNid).SpecialPricesBlob) {
				if (Char.IsDigit(c)) {
					// Builds a decimal number from the digits: reading "4" then "2" gives
					// 0*10+4=4, then 4*10+2=42.
					ref_id = ref_id * 10 + (c - '0');
				}
				else {
					switch (c) {
						case 'p':
							// The number before 'p' is the price as a scaled integer and is stored
							// unchanged in ScaledIntPrice.
							specPriceScaledPrice = ref_id;
							break;
						case 's':
							// A zero start date means no lower bound, so MinValue is used instead
							// of building a ShortDate from 0.
							if (ref_id == 0) {
								startDate = ShortDate.MinValue;
							}
							else {
								startDate = new ShortDate(ref_id);
							}

							break;
						case 't':
							// A zero end date means no upper bound, so MaxValue is used instead.
							if (ref_id == 0) {
								endDate = ShortDate.MaxValue;
							}
							else {
								endDate = new ShortDate(ref_id);
							}
							
							break;
						case 'i':
							// The number before 'i' is the item nid. An item whose end date falls
							// before earliestShipDate is skipped, but the current price and dates
							// are kept for the items after it.
							if (endDate >= earliestShipDate) {
								SpecialPrice specialPrice = new SpecialPrice();
								specialPrice.ItemNid = ref_id;
								specialPrice.StartDate = startDate;
								specialPrice.EndDate = endDate;
								specialPrice.ScaledIntPrice = specPriceScaledPrice;

								specialPrices.Add(specialPrice);
							}
							break;
						// 'q' and 'r' consume their number and change nothing, the same as any
						// other letter not listed here.
						case 'q':
							break;
						case 'r':
							break;	
					}
					
					// Every non-digit clears the number, including letters the switch ignores, so
					// digits never carry across a separator into the next entry.
					ref_id = 0;
				}
			}
			return specialPrices;
		}

		/// <summary>
		/// Returns an empty array when no containers were downloaded, so callers can enumerate the
		/// result without a null check.
		/// </summary>
		public ICollection<CachedContainer> GetContainers() {
			if (this.MobileDownload.AllContainers == null) {
				return new CachedContainer[] { };
			}

			return this.MobileDownload.AllContainers
				.Select(r => new CachedContainer(r.RecNid, r.CarrierDeposit, r.BagCredit, r.StatePickupCredit, r.CarrierDeposit2, r.BagCredit2, r.StatePickupCredit2, r.ContainerItemNid))
				.ToArray();
		}

		public ICollection<CachedSplitCaseCharge> GetSplitCaseCharges() {
			var download = this.MobileDownload;
			// Only charges tied to a product set are kept. If the list is null or every record
			// lacks ProductSetNid, an empty array comes back instead.
			if (download.AllSplitCaseCharges == null || !(from r in download.AllSplitCaseCharges where r.ProductSetNid != null select r).Any()) {
				return new CachedSplitCaseCharge[] { };
			}
			return (from r in download.AllSplitCaseCharges 
					where r.ProductSetNid != null 
					select new CachedSplitCaseCharge(r.RecNid, r.ProductSetNid.Value, r.Amount, r.IsPerAltPackCharge, r.CutoffPrice, r.EffectiveDate)
				).ToArray();
		}

		/// <summary>
		/// Copies each downloaded tax record for the area field by field into a new TaxRate keyed
		/// by its tax class, keeping the source order. A field added to the record is not carried
		/// over unless it is also assigned here.
		/// </summary>
		public List<TaxRate> GetTaxRates(int taxAreaNid) {
			var data = new List<TaxRate>();
			foreach (var rec in this.mobileDownload.GetTaxRates(taxAreaNid))
			{
				TaxRate newUpdate = new TaxRate(rec.TaxClassNid);
				newUpdate.IsPct = rec.IsPct;
				newUpdate.IsRatePerGallon = rec.IsRatePerGallon;
				newUpdate.IsRatePerLiter = rec.IsRatePerLiter;
				newUpdate.StateEffectiveDate = rec.StateEffectiveDate;
				newUpdate.StateEffectivePct = rec.StateEffectivePct;
				newUpdate.StateSupercededDate = rec.StateSupercededDate;
				newUpdate.StateSupercededPct = rec.StateSupercededPct;
				newUpdate.CountyEffectiveDate = rec.CountyEffectiveDate;
				newUpdate.CountyEffectivePct = rec.CountyEffectivePct;
				newUpdate.CountySupercededDate = rec.CountySupercededDate;
				newUpdate.CountySupercededPct = rec.CountySupercededPct;
				newUpdate.CityEffectiveDate = rec.CityEffectiveDate;
				newUpdate.CityEffectivePct = rec.CityEffectivePct;
				newUpdate.CitySupercededDate = rec.CitySupercededDate;
				newUpdate.CitySupercededPct = rec.CitySupercededPct;
				newUpdate.LocalEffectiveDate = rec.LocalEffectiveDate;
				newUpdate.LocalEffectivePct = rec.LocalEffectivePct;
				newUpdate.LocalSupercededDate = rec.LocalSupercededDate;
				newUpdate.LocalSupercededPct = rec.LocalSupercededPct;
				newUpdate.WholesaleEffectiveDate = rec.WholesaleEffectiveDate;
				newUpdate.WholesaleEffectivePct = rec.WholesaleEffectivePct;
				newUpdate.WholesaleSupercededDate = rec.WholesaleSupercededDate;
				newUpdate.WholesaleSupercededPct = rec.WholesaleSupercededPct;
				newUpdate.StateTaxScheduleNid = rec.StateTaxScheduleNid;
				newUpdate.StateSupercededTaxScheduleNid = rec.StateSupercededTaxScheduleNid;
				newUpdate.CountyTaxScheduleNid = rec.CountyTaxScheduleNid;
				newUpdate.CountySupercededTaxScheduleNid = rec.CountySupercededTaxScheduleNid;
				newUpdate.CityTaxScheduleNid = rec.CityTaxScheduleNid;
				newUpdate.CitySupercededTaxScheduleNid = rec.CitySupercededTaxScheduleNid;
				newUpdate.LocalTaxScheduleNid = rec.LocalTaxScheduleNid;
				newUpdate.LocalSupercededTaxScheduleNid = rec.LocalSupercededTaxScheduleNid;
				newUpdate.WholesaleTaxScheduleNid = rec.WholesaleTaxScheduleNid;
				newUpdate.WholesaleSupercededTaxScheduleNid = rec.WholesaleSupercededTaxScheduleNid;
				data.Add(newUpdate);
			}
			return data;
		}

		/// <summary>
		/// This and the settings below read the handheld record again on every access and keep no
		/// copy. A new download is therefore seen at once.
		/// </summary>
		public bool IsOhioTaxPluginInstalled {
			get { return this.MobileDownload.HandheldRecord.IsOhioTaxPluginInstalled; }
		}

		public bool IsIllinoisTaxPluginInstalled {
			get { return this.MobileDownload.HandheldRecord.IsIllinoisTaxPluginInstalled; }
		}

		public bool IsSyrupTaxPluginInstalled {
			get { return this.MobileDownload.HandheldRecord.IsSyrupTaxPluginInstalled; }
		}

		public bool EnablePOA {
			get { return MobileDownload.HandheldRecord.EnablePOA; }
		}

		public bool HHPicklistsGroupByPackage {
			get {
				return MobileDownload.HandheldRecord.HHPicklistsGroupByPackage;
			}
		}

		public bool HasItemDeliverySequences {
			get {
				return this.MobileDownload.HandheldRecord.UseItemDeliverySequence;
			}
		}

		public bool PrintTaxBreakdownOnHandheldInvoices {
			get {
				return this.MobileDownload.HandheldRecord.PrintTaxBreakdownOnHandheldInvoices;
			}
		}

		public bool PrintARBalanceOnHandheldInvoices {
			get {
				return this.MobileDownload.HandheldRecord.PrintARBalanceOnHandheldInvoices;
			}
		}

		public bool PrintDeliveryDiscrepanciesOnHandheldInvoices {
			get {
				return this.MobileDownload.HandheldRecord.PrintDeliveryDiscrepanciesOnHandheldInvoices;
			}
		}

		public bool PrintMergeAutoLinesOnHandheldInvoices {
			get {
				return this.MobileDownload.HandheldRecord.PrintMergeAutoLinesOnHandheldInvoices;
			}
		}

		public bool HandheldShowDollarsForInvoiceReview {
			get {
				return this.MobileDownload.HandheldRecord.HandheldShowDollarsForInvoiceReview;
			}
		}

		public bool IsAllied {
			get {
				return this.MobileDownload.HandheldRecord.IsAllied;
			}
		}

		public bool IsCaliforniaTaxPluginInstalled {
			get {
				return this.MobileDownload.HandheldRecord.IsCaliforniaTaxPluginInstalled;
			}
		}
		public bool IsNewJerseyTaxPluginInstalled {
			get {
				return this.MobileDownload.HandheldRecord.IsNewJerseyTaxPluginInstalled;
			}
		}
		public bool IsUserGarlaBexPluginInstalled {
			get {
				return this.MobileDownload.HandheldRecord.IsUserGarlaBexPluginInstalled;
			}
		}
		public bool IsAllocationPluginInstalled {
			get {
				// Reads RequiresAllocationSupport, a flag with a different name from this
				// property.
				return this.MobileDownload.HandheldRecord.RequiresAllocationSupport;
			}
		}
		public bool IsBeerWinePluginInstalled {
			get {
				// Reads RequiresBeerWinePluginSupport, a flag with a different name from this
				// property.
				return this.MobileDownload.HandheldRecord.RequiresBeerWinePluginSupport;
			}
		}
		
		public bool IsUserPeerlessPluginInstalled {
			get {
				return this.MobileDownload.HandheldRecord.IsUserPeerlessPluginInstalled;
			}
		}
		
		public bool IsMultiCompanyPluginInstalled {
			get {
				return this.MobileDownload.HandheldRecord.IsMultiCompanyPluginInstalled;
			}
		}

		public bool IsVendingPluginInstalled {
			get {
				return this.MobileDownload.HandheldRecord.IsVendingPluginInstalled;
			}
		}

		public bool IsDeliveryChargePluginInstalled {
			// AFAIK We don't need this for Handheld because we store the charge pre-computed when we send the order to NA
			get { return true; }
		}

		/// <summary>
		/// Always false, whatever the downloaded settings say.
		/// </summary>
		public bool IsCumulativePromotionPluginInstalled {
			get {
				return false;
			}
		}

		public bool IsTruckInspectionPluginInstalled {
			get {
				return this.MobileDownload.HandheldRecord.IsTruckInspectionPluginInstalled;
			}
		}

		public bool IsTaxSchedulePluginInstalled {
			get {
				return this.MobileDownload.HandheldRecord.IsTaxSchedulePluginInstalled;
			}
		}

		public bool PromoRebatesSupercedeSupplierRebates {
			get {
				return this.MobileDownload.HandheldRecord.PromoRebatesSupercedeSupplierRebates;
			}
		}

		public bool IsCokePluginInstalled {
			get {
				return this.MobileDownload.HandheldRecord.IsCokePluginInstalled;
			}
		}

		/// <summary>
		/// Reads the same IsCokePluginInstalled flag as IsCokePluginInstalled, so the two
		/// properties always agree.
		/// </summary>
		public bool IsC2CPluginInstalled {
			get { return this.MobileDownload.HandheldRecord.IsCokePluginInstalled; }
		}

		public bool IsRetailerPluginInstalled {
			get { return this.MobileDownload.HandheldRecord.IsRetailerPluginInstalled; }
		}

		public bool C2CTracksDistributionByDateOnly {
			get { return this.MobileDownload.HandheldRecord.C2CTracksDistributionByDateOnly; }
		}

		/// <summary>
		/// Read from the handheld record's NbrPriceDecimals field.
		/// </summary>
		public int NumberOfDecimalsInLineItemPrices {
			get {
				return this.MobileDownload.HandheldRecord.NbrPriceDecimals;
			}
		}

		public bool UseQtyOrderedForPricingAndPromos {
			get {
				return this.MobileDownload.HandheldRecord.UseQtyOrderedForPricingAndPromos;
			}
		}

		public bool DoNotUseQtyOrderedForBuyXGetY {
			get {
				return this.MobileDownload.HandheldRecord.DoNotUseQtyOrderedForBuyXGetY;
			}
		}

		public bool NeverUseHistoricalPriceForReturns {
			get {
				return this.MobileDownload.HandheldRecord.NeverUseHistoricalPriceForReturns;
			}
		}

		public bool PreserveQuotedDiscountsAfterPartitioning {
			get {
				return this.MobileDownload.HandheldRecord.PreserveQuotedDiscountsAfterPartitioning;
			}
		}

		/// <summary>
		/// This and the three methods below look up the order type by nid and return one of its
		/// flags.
		/// </summary>
		public bool OrderTypeIgnoresReturnPartitioning(int orderTypeNid) {
			return this.MobileDownload.OrderType(orderTypeNid).IgnoreOrderReturnPartitionRules;
		}

		public bool OrderTypeDoesNotChargeCrv(int orderTypeNid) {
			return this.MobileDownload.OrderType(orderTypeNid).DoNotChargeCrv;
		}

		public bool OrderTypeIsExcludedFromOneStopDiscounting(int orderTypeNid) {
			return this.MobileDownload.OrderType(orderTypeNid).ExcludeFromOneStopDiscounting;
		}

		public bool OrderTypeIsForSamples(int orderTypeNid) {
			return this.MobileDownload.OrderType(orderTypeNid).IsForSamples;
		}

		public string GetCleanedUpCokeItemNameForVendingMachine(int itemNid) {
			return GetCleanedUpCokeItemNameForVendingMachine(this.MobileDownload.ItemRecord(itemNid));
		}

		/// <summary>
		/// Drops a leading code word from the item name. All of these must hold: the name has more
		/// than one space-separated word, the first word is at least 10 characters long, it starts
		/// and ends with a digit, and the name contains an uppercase "X" anywhere. For example,
		/// "1234567890 COLA 12X12" becomes "COLA 12X12". Otherwise the name is returned unchanged.
		/// </summary>
		public string GetCleanedUpCokeItemNameForVendingMachine(MobileDatabase.Download.ItemRecord item) {
			string name = item.RecName;
			// The name is split on single spaces, so repeated spaces make empty words. Joining the
			// rest with " " rebuilds the text after the first space exactly as it was.
			string[] words = name.Split(' ');
			if (words.Length <= 1) {
				return name;
			}
			string firstWord = words[0];
			if (firstWord.Length < 10) {
				return name;
			}
			if (Char.IsDigit(firstWord[0]) && Char.IsDigit(firstWord[firstWord.Length - 1]) && name.Contains("X")) {
				return string.Join(" ", words.Skip(1).ToArray());
			}
			return name;
		}

		public bool SupplierCostIsNotWholesalerPrice {
			get {
				return this.MobileDownload.HandheldRecord.SupplierCostIsNotWholesalerPrice;
			}
		}

		/// <summary>
		/// This setting, and the excise and markup values below, are fixed at false or 0 whatever
		/// the download holds.
		/// </summary>
		public bool SupplierCostIsWholesalerPrice {
			get {
				return false;
			}
		}

		public bool ApplyWholesalerInStateExciseTax {
			get {
				return false;
			}
		}

		public bool ApplyWholesalerOutOfStateExciseTax {
			get {
				return false;
			}
		}

		public decimal PerCaseWholesalerMarkup {
			get {
				return 0;
			}
		}

		public decimal PercentageWholesalerMarkup {
			get {
				return 0;
			}
		}

		public bool AutoCODPaymentTermsEnabled {
			get {
				return this.MobileDownload.HandheldRecord.AutoCODPaymentTermsEnabled;
			}
		}

		public int AutoCODPaymentTermsNid {
			get {
				return this.MobileDownload.HandheldRecord.AutoCODPaymentTermsNid;
			}
		}

		public int AutoCODPastDueDays {
			get {
				return this.MobileDownload.HandheldRecord.AutoCODPastDueDays;
			}
		}

		public decimal AutoCODMinPastDue {
			get {
				return this.MobileDownload.HandheldRecord.AutoCODMinPastDue;
			}
		}

		/// <summary>
		/// Adds up PastDueAmount across the customer's AR records that are past due by a positive
		/// amount and due at least AutoCODPastDueDays before today's local date. It then checks
		/// that total against AutoCODMinPastDue. For example, with 30 days and a minimum of 100,
		/// two qualifying records of 40 and 70 give 110, which returns true. With no qualifying
		/// records the sum is 0, so the result is true only when the minimum is 0 or less.
		/// </summary>
		public bool CusNidMeetsAutoCODRequirements(int CusNid) {
			var info = from x in mobileDownload.Customer(CusNid).ArInfoRecords where x.PastDueAmount > 0m && x.DueByDate <= DateTime.Today.AddDays(-AutoCODPastDueDays) select x;
			return info.Sum(x => x.PastDueAmount) >= AutoCODMinPastDue;
		}

		public string GetShipperRecKey(int recNid) {
			return mobileDownload.Shipper(recNid).RecKey;
		}

		public string GetShipperRecName(int recNid) {
			return mobileDownload.Shipper(recNid).RecName;
		}

		/// <summary>
		/// Returns null when no state matches the key. Otherwise a StateRecord is built from the
		/// state's fields and tax blobs.
		/// </summary>
		public StateRecord GetStateRecord(string recKey) {
			var s = mobileDownload.State(recKey);
			if (s == null) { return null; }
			return StateRecord.FromBlobs(s.RecNid, s.RecKey, s.DeliveryChargeAmount, s.StateTaxBDescription, s.SalesTaxStateBBlob, s.StateTaxCDescription, s.SalesTaxStateCBlob, s.AlcoholCompliancePaymentTermsNid, s.AlcoholCompliancePaymentTermsApplyToAlcoholOnly, s.AlcoholComplianceHoldCodeNid, s.AlcoholComplianceCusNids, s.DoesNotCreditBackSplitCaseCharges);
		}

		public string GetSupRecKey(int recNid) {
			return mobileDownload.Supplier(recNid).RecKey;
		}

		public string GetSupRecName(int recNid) {
			return mobileDownload.Supplier(recNid).RecName;
		}

		public string GetPurchaseCategoryRecKey(int recNid) {
			return mobileDownload.PurchaseCategory(recNid).RecKey;
		}

		public string GetPurchaseCategoryRecName(int recNid) {
			return mobileDownload.PurchaseCategory(recNid).RecName;
		}

		/// <summary>
		/// Nid 0, or a download with no plants, gives an empty string before any plant lookup is
		/// made.
		/// </summary>
		public string GetPlantRecKey(int recNid) {
			if (recNid == 0) { return ""; }
			if (mobileDownload.AllPlants == null || mobileDownload.AllPlants.Length == 0) return "";
			return mobileDownload.Plant(recNid).RecKey;
		}

		/// <summary>
		/// Nid 0, or a download with no plants, gives an empty string before any plant lookup is
		/// made.
		/// </summary>
		public string GetPlantRecName(int recNid) {
			if (recNid == 0) { return ""; }
			if (mobileDownload.AllPlants == null || mobileDownload.AllPlants.Length == 0) return "";

			return mobileDownload.Plant(recNid).RecName;
		}

		public string GetCusRecKey(int recNid) {
			return mobileDownload.Customer(recNid).RecKey;
		}

		public string GetCusRecName(int recNid) {
			return mobileDownload.Customer(recNid).RecName;
		}

		public string GetCusLabelName(int recNid) {
			return mobileDownload.Customer(recNid).LabelName;
		}

		public string GetCusBusinessHours(int recNid) {
			return mobileDownload.Customer(recNid).Hours;
		}

		public string GetCusShipAdr1(int recNid) {
			return mobileDownload.Customer(recNid).ShipAdr1;
		}

		public string GetCusShipAdr2(int recNid) {
			return mobileDownload.Customer(recNid).ShipAdr2;
		}

		public string GetCusShipCity(int recNid) {
			return mobileDownload.Customer(recNid).ShipCity;
		}

		public string GetCusShipState(int recNid) {
			return mobileDownload.Customer(recNid).ShipState;
		}

		public string GetCusShipZip(int recNid) {
			return mobileDownload.Customer(recNid).ShipZip;
		}

		public double? GetCusShipLatitude(int recNid) {
			return mobileDownload.Customer(recNid).ShipLatitude;
		}

		public double? GetCusShipLongitude(int recNid) {
			return mobileDownload.Customer(recNid).ShipLongitude;
		}

		public int GetCusOffInvoiceDiscPct(int recNid) {
			return mobileDownload.Customer(recNid).OffInvoiceDiscPct;
		}

		public int GetCusDeliveryChargeNid(int recNid) {
			return mobileDownload.Customer(recNid).DeliveryChargeNid;
		}

		public int GetCusTerritory(int recNid) {
			return mobileDownload.Customer(recNid).TerritoryNid;
		}

		public int GetCusDriverNid(int recNid) {
			return mobileDownload.Customer(recNid).DriverNid;
		}
		
		public string GetCusDUNS(int recNid) {
			return mobileDownload.Customer(recNid).DunsPlusFour;
		}
		public string GetCusLocationNum(int recNid) {
			return mobileDownload.Customer(recNid).LocationNum;
		}

		/// <summary>
		/// Falls back to the primary pack count when the item has no pack name. The "0.##ct" format
		/// keeps at most two decimals and adds "ct", so 24 gives "24ct" and 6.5 gives "6.5ct". The
		/// item is looked up again on each branch.
		/// </summary>
		public string GetItemPackName(int recNid) {
			if (string.IsNullOrEmpty(mobileDownload.ItemRecord(recNid).PackName)) {
				return mobileDownload.ItemRecord(recNid).NbrPrimaryPacks.ToString("0.##ct");
			} else {
				return mobileDownload.ItemRecord(recNid).PackName;
			}
		}

		public NumericStringLong GetItemCaseUPC(int recNid) {
			return mobileDownload.ItemRecord(recNid).PrimaryPack.CaseUPC;
		}

		public string GetItemDEXPackMapping(int recNid) {
			return mobileDownload.ItemRecord(recNid).DEXPackType;
		}

		public string GetItemRecKey(int recNid) {
			return mobileDownload.ItemRecord(recNid).RecKey;
		}

		public string GetItemRecName(int recNid) {
			return mobileDownload.ItemRecord(recNid).RecName;
		}

		public int GetItemRecNid(string recKey) {
			return mobileDownload.ItemRecord(recKey).RecNid;
		}

		/// <summary>
		/// Nid 0 gives an empty string without a package lookup.
		/// </summary>
		public string GetPackageRecName(int recNid) {
			if (recNid == 0) { return ""; }
			return mobileDownload.Package(recNid).RecName;
		}

		/// <summary>
		/// Nid 0 gives an empty string without a brand lookup.
		/// </summary>
		public string GetBrandRecName(int recNid) {
			if (recNid == 0) { return ""; }
			return mobileDownload.Brand(recNid).RecName;
		}

		public ICollection<int> GetAltPackNids(int itemNid) {
			return mobileDownload.GetAltPackNids(itemNid);
		}

		/// <summary>
		/// Cast is lazy, so each record is converted to CachedItem only as the caller enumerates. A
		/// record that is not a CachedItem throws InvalidCastException at that point.
		/// </summary>
		public IEnumerable<CachedItem> AllCachedItems {
			get { return mobileDownload.AllItemRecords.Cast<CachedItem>(); }
		}

		/// <summary>
		/// Lazily cast in the same way as AllCachedItems.
		/// </summary>
		public IEnumerable<CachedPackage> AllCachedPackages {
			get { return mobileDownload.AllPackages.Cast<CachedPackage>(); }
		}

		public int GetShipperRecNid(string recKey) {
			return mobileDownload.Shipper(recKey).RecNid;
		}

		public int GetSupRecNid(string recKey) {
			return mobileDownload.Supplier(recKey).RecNid;
		}

		public int GetPurchaseCategoryRecNid(string recKey) {
			return mobileDownload.PurchaseCategory(recKey).RecNid;
		}

		public int GetPlantRecNid(string recKey) {
			return mobileDownload.Plant(recKey).RecNid;
		}

		public int GetCusRecNid(string recKey) {
			return mobileDownload.Customer(recKey).RecNid;
		}

		public int GetEquipRecNid(string recKey) {
			return mobileDownload.EquipmentRecord(recKey).RecNid;
		}

		public int GetEmpRecNid(string recKey) {
			return mobileDownload.Employee(recKey).RecNid;
		}

		public string GetEmpRecKey(int recNid) {
			return mobileDownload.Employee(recNid).RecKey;
		}

		public string GetEmpRecName(int recNid) {
			return mobileDownload.Employee(recNid).RecName;
		}

		public int GetPromoRecNid(string recKey) {
			return mobileDownload.PromoSectionRecord(recKey).RecNid;
		}

		public string GetPromoRecKey(int recNid) {
			return mobileDownload.PromoSectionRecord(recNid).RecKey;
		}

		public string GetPromoRecName(int recNid) {
			return mobileDownload.PromoSectionRecord(recNid).RecName;
		}

		public int GetTruckWhseNid(int recNid) {
			return mobileDownload.Truck(recNid).WhseNid;
		}

		public int GetDropPointWhseNid(int recNid) {
			return mobileDownload.DropPoint(recNid).WhseNid;
		}

		public int GetTruckRecNid(string recKey) {
			return mobileDownload.Truck(recKey).RecNid;
		}

		public string GetTruckRecKey(int recNid) {
			return mobileDownload.Truck(recNid).RecKey;
		}

		public string GetTruckRecName(int recNid) {
			return mobileDownload.Truck(recNid).RecName;
		}

		public int GetWhseRecNid(string recKey) {
			return mobileDownload.Warehouse(recKey).RecNid;
		}

		public string GetWhseRecKey(int recNid) {
			return mobileDownload.Warehouse(recNid).RecKey;
		}

		public string GetWhseRecName(int recNid) {
			return mobileDownload.Warehouse(recNid).RecName;
		}

		public int GetDropPointRecNid(string recKey) {
			return mobileDownload.DropPoint(recKey).RecNid;
		}

		public string GetDropPointRecKey(int recNid) {
			return mobileDownload.DropPoint(recNid).RecKey;
		}

		public string GetDropPointRecName(int recNid) {
			return mobileDownload.DropPoint(recNid).RecName;
		}

		public int GetPaymentTermsRecNid(string recKey) {
			return mobileDownload.PaymentTerms(recKey).RecNid;
		}

		public string GetPaymentTermsRecKey(int recNid) {
			return mobileDownload.PaymentTerms(recNid).RecKey;
		}

		public string GetPaymentTermsRecName(int recNid) {
			return mobileDownload.PaymentTerms(recNid).RecName;
		}

		public int GetOrderTypeRecNid(string recKey) {
			return mobileDownload.OrderType(recKey).RecNid;
		}

		public string GetOrderTypeRecKey(int recNid) {
			return mobileDownload.OrderType(recNid).RecKey;
		}

		public string GetOrderTypeRecName(int recNid) {
			return mobileDownload.OrderType(recNid).RecName;
		}

		public bool GetOrderTypeIsBillAndHoldFlag(int recNid) {
			return mobileDownload.OrderType(recNid).IsBillAndHold;
		}

		public bool GetOrderTypeIsBillAndHoldDeliverFlag(int recNid) {
			return mobileDownload.OrderType(recNid).IsBillAndHoldDeliver;
		}

		/// <summary>
		/// A null or empty key maps to nid 0, matching the empty key that the RecKey method gives
		/// for nid 0.
		/// </summary>
		public int GetTransferTypeRecNid(string recKey) {
			if (string.IsNullOrEmpty(recKey)) { return 0; }
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Nid 0 gives an empty string. Any other nid becomes a "#nid#" key, so 57 gives "#57#".
		/// The name method below returns the same text.
		/// </summary>
		public string GetTransferTypeRecKey(int recNid) {
			if (recNid == 0) { return ""; }
			return GetRecNidAsRecKey(recNid);
		}

		public string GetTransferTypeRecName(int recNid) {
			if (recNid == 0) { return ""; }
			return GetRecNidAsRecKey(recNid);
		}

		/// <summary>
		/// A null or empty key gives nid 0, and nid 0 gives an empty key or name in the two methods
		/// below. These checks come before any delivery charge lookup is made.
		/// </summary>
		public int GetDeliveryChargeRecNid(string recKey) {
			if (String.IsNullOrEmpty(recKey)) { return 0; }
			return mobileDownload.DeliveryCharge(recKey).RecNid;
		}

		public string GetDeliveryChargeRecKey(int recNid) {
			if (recNid == 0) { return ""; }
			return mobileDownload.DeliveryCharge(recNid).RecKey;
		}

		public string GetDeliveryChargeRecName(int recNid) {
			if (recNid == 0) { return ""; }
			return mobileDownload.DeliveryCharge(recNid).RecName;
		}

		public int GetItemWriteoffRecNid(string recKey) {
			return mobileDownload.ItemWriteoffReason(recKey).RecNid;
		}

		public string GetItemWriteoffRecKey(int recNid) {
			return mobileDownload.ItemWriteoffReason(recNid).RecKey;
		}

		public string GetItemWriteoffRecName(int recNid) {
			return mobileDownload.ItemWriteoffReason(recNid).RecName;
		}

		public int GetARWriteoffRecNid(string recKey) {
			if (String.IsNullOrEmpty(recKey)) { return 0; }
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Same convention as the transfer type methods: nid 0 gives an empty string, and any other
		/// nid gives "#nid#" for both the key and the name.
		/// </summary>
		public string GetARWriteoffRecKey(int recNid) {
			if (recNid == 0) { return ""; }
			return GetRecNidAsRecKey(recNid);
		}

		public string GetARWriteoffRecName(int recNid) {
			if (recNid == 0) { return ""; }
			return GetRecNidAsRecKey(recNid);
		}

		public int GetPriceBasisRecNid(string recKey) {
			return mobileDownload.PriceBasisRecord(recKey).RecNid;
		}

		public string GetPriceBasisRecKey(int recNid) {
			return mobileDownload.PriceBasisRecord(recNid).RecKey;
		}

		public string GetPriceBasisRecName(int recNid) {
			return mobileDownload.PriceBasisRecord(recNid).RecName;
		}

		public int GetLedgerBatchRecNid(string recKey) {
			if (String.IsNullOrEmpty(recKey)) { return 0; }
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// For example, nid 12 gives "#12#". Key and name callers share this one format, so both
		/// return the same text for a nid.
		/// </summary>
		private string GetRecNidAsRecKey(int recNid) {
			// the purpose of this function is:
			// transfer types/write-off reasons/batches don't actually exist in <rdt file>.  
			// The Order.TransferTypeNid just refers to the TransferTypeRecNid.  There is no matching
			// data in the mobile database.
			// so I chose to create a convention that as a stopgap you can use the RecKey #<nid>#
			return "#" + recNid.ToString() + "#";
		}

		/// <summary>
		/// Nid 0 gives an empty string, and any other nid gives the "#nid#" text for both the key
		/// and the name.
		/// </summary>
		public string GetLedgerBatchRecKey(int recNid) {
			if (recNid == 0) { return ""; }
			return GetRecNidAsRecKey(recNid);
		}

		public string GetLedgerBatchRecName(int recNid) {
			if (recNid == 0) { return ""; }
			return GetRecNidAsRecKey(recNid);
		}

		public int GetInventoryBatchRecNid(string recKey) {
			if (String.IsNullOrEmpty(recKey)) { return 0; }
			throw new Exception("The method or operation is not implemented.");
		}

		/// <summary>
		/// Nid 0 gives an empty string, and any other nid gives the "#nid#" text for both the key
		/// and the name.
		/// </summary>
		public string GetInventoryBatchRecKey(int recNid) {
			if (recNid == 0) { return ""; }
			return GetRecNidAsRecKey(recNid);
		}

		public string GetInventoryBatchRecName(int recNid) {
			if (recNid == 0) { return ""; }
			return GetRecNidAsRecKey(recNid);
		}

		public int GetNonServiceReasonRecNid(string recKey) {
			return mobileDownload.NonServiceReason(recKey).RecNid;
		}

		public string GetNonServiceReasonRecKey(int recNid) {
			return mobileDownload.NonServiceReason(recNid).RecKey;
		}

		public string GetNonServiceReasonRecName(int recNid) {
			return mobileDownload.NonServiceReason(recNid).RecName;
		}

		public string GetComplaintCodeRecKey(int recNid) {
			return mobileDownload.ComplaintCode(recNid).RecKey;
		}

		public string GetComplaintCodeRecName(int recNid) {
			return mobileDownload.ComplaintCode(recNid).RecName;
		}

		public int GetVoidReasonRecNid(string recKey) {
			return mobileDownload.VoidReason(recKey).RecNid;
		}

		public string GetVoidReasonRecKey(int recNid) {
			return mobileDownload.VoidReason(recNid).RecKey;
		}

		public string GetVoidReasonRecName(int recNid) {
			return mobileDownload.VoidReason(recNid).RecName;
		}

		/// <summary>
		/// Looks up the equipment record by nid, the reverse of GetEquipRecNid, which looks it up
		/// by key.
		/// </summary>
		public string GetEquipRecKey(int recNid) {
			return mobileDownload.EquipmentRecord(recNid).RecKey;
		}
	}
}
