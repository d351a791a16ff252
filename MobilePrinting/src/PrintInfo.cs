using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase;
using Zebra;
using MobileDatabase.Download;


namespace MobilePrinting {
	/// <summary>
	/// Base for handheld invoice and report printing. Settings and most lookups are abstract for
	/// the host to supply, while item, customer and truck lookups go straight to the database
	/// cache.
	/// </summary>
	public abstract class PrintInfo {

		readonly IDatabaseCache databaseCache;

		public readonly Config Config;
		public readonly PlatformData PlatformData;

		public int CompanyNid { get; set; }
		public OrderLinePrintInfo[] OrderLinePrintSequence { get; set; }

		//Review and Print dialogs now use the same PrintInfo object, but have to know if this is a review invoice.
		public bool IsReviewInvoice { get; set; }
		public bool IsPreDelivery { get; set; }
		// Set by the host: print a discount line under each discounted item (not on review invoices).
		public bool ItemizeDiscountsFlag { get; set; }
		// Set by the host: the print definition file (without ".prn") of the vend service ticket logo.
		public string VendServiceTransactionLogoDef { get; set; }

		public TruckMaterials TruckMaterials {
			get {
				return new TruckMaterials(this);
			}
		}

		public abstract string GetEquipmentPlacement(int equipNid);

		public abstract bool EnablePOA { get; }
		public abstract bool HHPicklistsGroupByPackage { get; }
		public abstract bool HasItemDeliverySequences { get; }
		public abstract bool PrintTaxBreakdownOnHandheldInvoices { get; }
		public abstract bool PrintARBalanceOnHandheldInvoices { get; }
		public abstract bool PrintDeliveryDiscrepanciesOnHandheldInvoices { get; }
		public abstract bool PrintMergeAutoLinesOnHandheldInvoices { get; }
		public abstract bool HandheldShowDollarsForInvoiceReview { get; }
		public abstract bool IsAllied { get; }
		public abstract bool IsNewJerseyTaxPluginInstalled { get; }
		public abstract bool IsUserPeerlessPluginInstalled { get; } //name can't be IsPeerlessTaxPluginInstalled, as there is a current employee attribute by the same name.
		public abstract bool IsOhioTaxPluginInstalled { get; }
		public abstract bool IsIllinoisTaxPluginInstalled { get; }
		public abstract bool IsCaliforniaTaxPluginInstalled { get; }
		public abstract bool IsUserGarlaBexPluginInstalled { get; } //name can't be IsGarlaBexTaxPluginInstalled, as there is a current employee attribute by the same name.
		public abstract bool IsSyrupTaxPluginInstalled { get; }
		public abstract Nullable<int> InMarketOrderTypeNid { get; }

		public string CurrentEmployeeRecName { get; protected set; }

		public ePrinterType PrinterType { get; protected set; }
		public string PrinterCommPort { get; protected set; }
		public int CommPortSpeed { get; protected set; }
		public int PrinterLeftOffsetPixels { get; protected set; }
		public bool PrinterIsZebraPrinter { get; protected set; }
		public bool PrinterIsAlvezoPrinter { get; protected set; }

		public DateTime TimeOfLastFullSync { get; protected set; }

		public Action RefreshMainFormCurrentView { get; set; }
		public Action HidePrintingOverlay { get; set; }
		
		/// <summary>
		/// Function is called to return the most appropriate retailPrice for the given item and customer.
		/// Functions arguments are cusNid and itemNid.
		/// Function may return null if the AllowRetailPriceOverrides flag is disabled
		/// </summary>
		public Func<int, int, Money2?> GetProperRetailPrice { get; set; }

		public abstract string GetBarcode(int ItemNid, string StringIfMissing);

		protected abstract int GetItemCatNid(int itemNid);
		protected abstract int GetEdiPartnerNid(int cusNid);
		protected abstract Dictionary<int, string> GetEdiTradingPartnerCategoryVendorIDs(int PartnerNid);
		protected PrintInfo(IDatabaseCache databaseCache, Config config, PlatformData platformData) {
			this.databaseCache = databaseCache;
			this.Config = config;
			this.PlatformData = platformData;
			// These default to no-ops so callers can invoke them without null checks before the
			// host assigns real handlers.
			this.RefreshMainFormCurrentView = () => { };
			this.HidePrintingOverlay = () => { };
			// The default yields no retail price, the same result as when retail price overrides
			// are disabled.
			this.GetProperRetailPrice = (cusNid, itemNid) => { return null; };
		}

		public abstract bool CuyahogaSpecialHandling { get; }

		public abstract bool MustPrintPalletInfoOnInvoice(int CusNid);

		public ICusPermit[] GetCusPermits(int cusNid) {
			return this.databaseCache.GetCusPermits(cusNid);
		}
		/// <summary>
		/// Returns the sellingprice of the item from the Order
		/// </summary>
		/// <param name="o">Order</param>
		/// <param name="itemNid"></param>
		/// <param name="qty"></param>
		/// <returns></returns>
		internal static decimal GetSellingPrice(Order o, int itemNid, int qty) {
			// Pricing runs on a throwaway one-line order built from the caller's cache, customer
			// and shipped date, so the caller's order is never modified.
			Order order = new Order(o.OrderCalculatorCache, 0, true);
			order.ToCusNid = o.ToCusNid;
			order.ShippedDate = o.ShippedDate;
			// The same quantity is passed twice so that the ordered and delivered amounts agree.
			order.AddOrderLine(itemNid, qty, qty);
			order.EndConstructor(true);
			// The scratch order holds exactly one line, so index 0 is the line just added.
			return order.OrderLines[0].UnitPriceLessDisc;
		}
		
		public string GetCusRecName(int CusNid) {
			return this.databaseCache.GetCusRecName(CusNid);
		}

		public string GetCusRecKey(int CusNid) {
			return this.databaseCache.GetCusRecKey(CusNid);
		}

		public string GetCusShipCity(int CusNid) {
			return this.databaseCache.GetCusShipCity(CusNid);
		}

		public string GetCusShipAdr2(int CusNid) {
			return this.databaseCache.GetCusShipAdr2(CusNid);
		}

		public string GetCusShipState(int CusNid) {
			return this.databaseCache.GetCusShipState(CusNid);
		}

		public string GetCusShipZip(int CusNid) {
			return this.databaseCache.GetCusShipZip(CusNid);
		}

		public abstract void AddSessionLogEntry(string Description);

		public string MiretoDatabaseNumber {
			get {
				return this.databaseCache.RutherfordDatabaseNumber;
			}
		}

		public abstract bool MustUseItemDeliverySequence(int cusNid);

		public abstract bool MustGroupScansheetsByPackage(int companyNid);

		public bool IsMultiCompanyPluginInstalled {
			get {
				return this.databaseCache.IsMultiCompanyPluginInstalled;
			}
		}

		public bool IsCokePluginInstalled {
			get {
				return this.databaseCache.IsCokePluginInstalled;
			}
		}

		public int NumberOfDecimalsInLineItemPrices {
			get {
				return this.databaseCache.NumberOfDecimalsInLineItemPrices;
			}
		}

		public bool PrintBTLColumnOnInvoice {
			get {
				return MiretoDatabaseNumber.StartsWith("MT-1720");
			}
		}

		public bool ItemIsCase(int itemNid) {
			return this.databaseCache.GetItemInfo(itemNid).IsCase;
		}

		public bool ItemIsKeg(int itemNid) {
			CachedItem item = this.databaseCache.GetItemInfo(itemNid);
			return item.IsKeg;
		}

		public string GetTruckRecKey(int TrkNid) {
			return this.databaseCache.GetTruckRecKey(TrkNid);
		}

		public string GetTruckRecName(int TrkNid) {
			return this.databaseCache.GetTruckRecName(TrkNid);
		}

		public string GetEquipmentRecKey(int equipNid) {
			return this.databaseCache.GetEquipRecKey(equipNid);
		}

		public string GetEquipmentRecName(int equipNid) {
			return this.databaseCache.GetEquipRecName(equipNid);
		}

		public abstract int GetCustomerSlsEmpNid(int cusNid);

		public string GetEmpRecName(int EmpNid) {
			return this.databaseCache.GetEmpRecName(EmpNid);
		}

		public decimal GetGallonsPerCase(int itemNid) {
			CachedItem thisItem = this.databaseCache.GetItemInfo(itemNid);
			// An item that is its own alt-pack family is the primary pack, so its own volume is
			// used.
			if (thisItem.AltPackFamilyNid == itemNid)
				return thisItem.GallonsPerCase;
			CachedItem child = this.databaseCache.GetItemInfo(thisItem.AltPackFamilyNid);
			// For a fractional alt pack the family's volume is divided by the case count,
			// otherwise it is multiplied. With a family of 2 gallons and a case count of 4, that
			// gives 0.5 or 8. A case count of zero on a fractional pack makes the decimal division
			// throw.
			if (thisItem.AltPackIsFractionOfPrimaryPack)
				return child.GallonsPerCase / thisItem.AltPackCasecount;
			return child.GallonsPerCase * thisItem.AltPackCasecount;
		}
		public decimal GetLitersPerCase(int itemNid) {
			CachedItem thisItem = this.databaseCache.GetItemInfo(itemNid);
			if (thisItem.AltPackFamilyNid == itemNid)
				return thisItem.LitersPerCase;
			CachedItem child = this.databaseCache.GetItemInfo(thisItem.AltPackFamilyNid);
			// The rule matches GetGallonsPerCase: divide for fractional alt packs, multiply
			// otherwise.
			if (thisItem.AltPackIsFractionOfPrimaryPack)
				return child.LitersPerCase / thisItem.AltPackCasecount;
			return child.LitersPerCase * thisItem.AltPackCasecount;
		}

		public string GetItemRecName(int ItemNid) {
			return this.databaseCache.GetItemRecName(ItemNid);
		}

		public string GetItemRecKey(int ItemNid) {
			return this.databaseCache.GetItemRecKey(ItemNid);
		}

		public string GetItemPackName(int ItemNid) {
			return this.databaseCache.GetItemPackName(ItemNid);
		}

		public int GetItemPacksPerCase(int ItemNid) {
			return this.databaseCache.GetItemInfo(ItemNid).PacksPerCase;
		}

		public int GetAltPackCaseCount(int ItemNid) {
			return this.databaseCache.GetItemInfo(ItemNid).AltPackCasecount;
		}
		public bool GetAltPackIsFractionOfPrimaryPack(int ItemNid) {
			return this.databaseCache.GetItemInfo(ItemNid).AltPackIsFractionOfPrimaryPack;
		}
		public int GetProductClassNid(int ItemNid) {
			return this.databaseCache.GetItemInfo(ItemNid).ProductClassNid;
		}

		public string GetItemWriteoffRecName(int itemWriteoffNid) {
			return this.databaseCache.GetItemWriteoffRecName(itemWriteoffNid);
		}

		public int GetItemUnitsPerCase(int itemNid) {
			CachedItem item = this.databaseCache.GetItemInfo(itemNid);
			// Units per case come from units per pack times packs per case, so 6 units per pack
			// and 4 packs per case give 24.
			return item.UnitsPerPack * item.PacksPerCase;
		}

		public string GetCusPermitDescription(ICusPermit permit) {

			string permitName = this.GetCusPermitRecName(permit.PermitNid);
			string permitNumber = permit.LicenseNumber;
			DateTime thruDate = (DateTime)permit.ThruDate;

			// Only the date parts are compared, so a permit whose thru date is today still prints
			// "Expires on" rather than "*EXPIRED*".
			string expString = thruDate.Date < DateTime.Today ? "*EXPIRED*" : "Expires on";
			// Suspended takes precedence over delinquent, and a permit that is neither adds an
			// empty field.
			string suspendString = permit.IsSuspended ? "(SUSPENDED)" : permit.IsDelinquent ? "(DELINQUENT)" : string.Empty;

			// This produces text such as "Name #123 (SUSPENDED) Expires on 05/31/25", where the
			// status field may be empty.
			var ret = string.Format(
				"{0} #{1} {2} {3} {4:MM/dd/yy}",
				permitName, permitNumber, suspendString, expString, thruDate
			);

			return ret;
		}

		public bool IsWineOrLiquor(int itemNid) {

			int brandNid = this.databaseCache.GetItemInfo(itemNid).BrandNid;

			// A brand nid of 0 means the item has no brand, so the brand lookup is skipped and the
			// item counts as neither wine nor liquor.
			if (brandNid == 0)
				return false;

			CachedBrand brand = this.databaseCache.GetBrandInfo(brandNid);

			return brand.IsWine || brand.BrandBeverageType == eBrandBeverageType.Liquor;
		}

		public bool IsWine(int itemNid) {

			int brandNid = this.databaseCache.GetItemInfo(itemNid).BrandNid;

			if (brandNid == 0) {
				return false;
			}

			CachedBrand brand = this.databaseCache.GetBrandInfo(brandNid);

			return brand.IsWine;
		}

		public bool IsWineOrLiquorBottle(int itemNid) {

			if (!IsWineOrLiquor(itemNid))
				return false;

			// When there is no sellable fractional alt pack, the comparison is against null and is
			// therefore false.
			return itemNid == this.GetSmallestFractionalSellableAltPackNid(itemNid);
		}

		// Returns nid of item representing single bottle if itemNid (of completeCase) has an alt-pack that is a fraction of itemNid
		// (e.g. itemNid is 12-pack of bottles, looks for 12 bottle item), or 'null' if no matching alt-pack, or if no fractional alt-pack is 'CanSell'.
		public Nullable<int> GetSmallestFractionalSellableAltPackNid(int itemNid) {

			// An altNid of 0 is the "none found" marker and is turned into null on return.
			int altNid = 0;
			CachedItem retItem;
			int casecount = 1; //Don't ever want a casecount of one returned, so just initialize casecount to something bigger than 1

			foreach (int altItemNid in this.databaseCache.GetAltPackNids(itemNid)) {
				retItem = this.databaseCache.GetItemInfo(altItemNid);

				if (retItem.CanSell == true && retItem.AltPackIsFractionOfPrimaryPack == true) { //looking for "InMarket" == true on front-end -okay to use CanSell -nw
					// A larger case count on a fractional alt pack means a smaller unit, so
					// keeping the largest count finds the smallest sellable pack.
					if (retItem.AltPackCasecount > casecount) { //Bigger alt pack than we already had
						altNid = altItemNid;
						casecount = retItem.AltPackCasecount;
					}
				}
			}

			//some bizzare bug caused this instruction to return 0 when the smallest altpack was selected (when a user built a hard pricing table rule against a beer troop with just one item),
			//therefore, 'altNid' is cast with Nullable
			if (altNid != 0) return new Nullable<int>(altNid);
			else return null;
		}

		public WineItemPrices GetWineItemPricesForBTLColumn(Order order) {

			WineItemPrices ret = new WineItemPrices();

			// When the BTL column is not printed, an empty set of prices is returned and no
			// pricing runs.
			if (this.PrintBTLColumnOnInvoice == false)
				return ret;

			foreach (OrderLine ol in order.OrderLines) {

				// Lines with ItemNid 0 carry no item and are skipped.
				if (ol.ItemNid == 0)
					continue;

				// Only primary-pack lines are used, so each wine family is priced from its
				// full-case line and not from its alt-pack lines.
				if (ol.ItemNid != ol.AltPackFamilyNid)
					continue;

				if (this.IsWine(ol.AltPackFamilyNid)) {

					Nullable<int> fractionalAltPackItemNid = this.GetSmallestFractionalSellableAltPackNid(ol.AltPackFamilyNid);

					if (fractionalAltPackItemNid == null)
						continue;

					// This is the price of one unit of the fractional pack, computed for this
					// order's customer and shipped date.
					decimal sellingPrice = GetSellingPrice(order, fractionalAltPackItemNid.Value, 1);

					ret.Add(ol.AltPackFamilyNid, sellingPrice);
				}


			}

			return ret;
		}

		public CaseQty GetCaseQty(int ItemNid, int Qty) {
			return this.databaseCache.GetItemInfo(ItemNid).GetCaseQty(Qty);
		}

		public bool GetIsLMT(Nullable<int> cusNid, int companyNid) {
			// A sales report has no customer, so it is never treated as the LastManTropical
			// format.
			return
				cusNid == null // A sales report doesn't have a customer
				? false
				: this.GetHandheldInvoiceFormat(
					cusNid.Value,
					companyNid
				) == eHandheldInvoiceFormat.LMT
			;
		}

		public bool GetIsELVIFEN(Nullable<int> cusNid, int companyNid) {
			// The customers printed in one of the Evvofen invoice formats; as in GetIsLMT, a report
			// with no customer is not one of them.
			if (cusNid == null)
				return false;
			eHandheldInvoiceFormat format = this.GetHandheldInvoiceFormat(cusNid.Value, companyNid);
			return format == eHandheldInvoiceFormat.Evvofen || format == eHandheldInvoiceFormat.EvvofenFormatNoBottle || format == eHandheldInvoiceFormat.EvvofenFormatUsat;
		}

		public IEnumerable<TradingPartnerCategoryInfo> GetTradingPartnerVendorCategoryInfos(Order o) {

			int ediPartnerNid = this.GetEdiPartnerNid(o.ToCusNid);

			// This is an iterator, so none of these lookups run until the caller enumerates the
			// result.
			if (ediPartnerNid == 0) yield break;

			var Category2CategoryVendorID = this.GetEdiTradingPartnerCategoryVendorIDs(ediPartnerNid);

			// A partner with no category vendor IDs yields nothing and the order lines are never
			// walked.
			if (!Category2CategoryVendorID.Any()) yield break;

			var seenCategory = new List<int>();

			foreach (OrderLine orderLine in o.OrderLines) {

				int catNid = this.GetItemCatNid(orderLine.ItemNid);

				// Each category is reported at most once, in the order it first appears among the
				// lines. Category 0 means the item has none.
				if (catNid == 0 || seenCategory.Contains(catNid)) continue;

				seenCategory.Add(catNid);

				string categoryVendorID;
				// Categories that the partner has no vendor ID for are skipped but remain marked
				// as seen.
				if (!Category2CategoryVendorID.TryGetValue(catNid, out categoryVendorID)) continue;

				yield return new TradingPartnerCategoryInfo(databaseCache.GetCategoryRecName(catNid), categoryVendorID);
			}
		}

		/// <summary>
		/// This is set in between reports if the user chooses the option to enter an amount after seeing the alert on the invoice screen.
		/// </summary>
		public Nullable<decimal> NeededPaymentAmount { get; set; } 

		public abstract IEnumerable<CusPaymentApply> GetPaymentApplies(IEnumerable<int> toOrderNumbers);

		public abstract IEnumerable<CusPaymentApply> GetPaymentApplies(int cusPaymentNid);

		/// <summary>
		/// These are the AArInfo records that get sent over with a customer (and updated/modified on the handheld)
		/// </summary>
		public abstract IEnumerable<ArInfoRecord> GetCustomerArInfoRecords(int cusNid);

		public string GetReturnReasonName(int ReturnReasonNid) {
			// A reason nid of 0 means the return goes back to stock rather than being written off.
			if (ReturnReasonNid != 0)
				return this.databaseCache.GetItemWriteoffRecName(ReturnReasonNid);
			else return "Return for restock";
		}

		public abstract ItemPrintInfo GetItemPrintInfo(int itemNid);

		public abstract int GetItemDeliverySequence(int itemNid);

		public abstract eHandheldInvoiceFormat GetHandheldInvoiceFormat(int CusNid, int CompanyNid);

		public abstract string GetCusPermitRecName(int permitNid);
		public abstract string GetCusPhoneNumber(int CusNid);
		public abstract string GetCusLiquorLicenseNumber(int CusNid);
		public abstract bool GetCusBuysAlcohol(int CusNid);
		public abstract string GetCusSyrupTaxID(int CusNid);
		public abstract DateTime GetCusLiquorLicenseExpirationDate(int CusNid);
		public abstract string GetCusLiquorLicenseTo(int CusNid);
		public abstract string GetCusStoreNum(int CusNid);
		public abstract bool PrintUpcInsteadOfRecKeyOnHHFlag(int CusNid);
		public abstract bool GetCusIDORFlag(int CusNid);
		public abstract decimal GetARBalance(int CusNid);
		public abstract decimal GetPastDueAmount(int CusNid);
		public abstract Order GetOrder(int orderNumber);
		public abstract bool PrintBarcodesOnHHInvoicesFlag(int CusNid);

		protected string GetCokePackageName(string cokeSalesUnit, string cokePackSize) {
			// Placeholders are used so the printed package label never has an empty part. For
			// example, null and "12OZ" give "NO SALES UNIT [12OZ]".
			if (string.IsNullOrEmpty(cokeSalesUnit))
				cokeSalesUnit = "NO SALES UNIT";

			if (string.IsNullOrEmpty(cokePackSize))
				cokePackSize = "NO PACK";
			return cokeSalesUnit + " [" + cokePackSize + "]";
		}

		public bool HasAdvertisements() {

			// Advertisement lines are numbered 1 through 10, and any one that is non-empty counts.
			for (int i = 1 ; i <= 10 ; i++)
				if (!string.IsNullOrEmpty(this.GetAdvertisementLine(i))) return true;

			return false;
		}

		public abstract string GetCusVendorID(int CusNid); //used by QBTSCI CusVendorID attribute.
		public abstract bool RollAdditionalFeesIntoPrice(int CusNid);
		public abstract eSinTaxSpecialHandling GetSinTaxSpecialHandheld(int cusNid);
		public abstract IDORTaxableSales GetIDORTaxableSales(Order order);
		public abstract string GetItemRetailUpc(int ItemNid);
		public abstract string GetProductClassRecName(int ProductClassNid);
		public abstract string GetEmpWorkPhoneNumber(int EmpNid);
		public abstract eBrandBeverageType GetItemBrandBeverageType(int itemNid);
		public abstract string GetItemBrandName(int itemNid);
		public abstract string GetItemPackageName(int itemNid);
		public abstract PaymentTerms GetPaymentTermsRecord(int paymentTermNid);
		public abstract CrvContainerInfo GetCrvContainerTypeRecord(int crvTypeNid);
		public abstract IEnumerable<PalletLineInfo> GetPalletLineInfos(int orderNumber);
		public abstract string GetPromoCodeNameFromPromoSectionNid(int promoSectionNid);
		public abstract string GetAdvertisementLine(int i);
		public abstract string GetHandheldInvoiceHeaderLine(int i);
		public abstract InvoiceLogo GetInvoiceLogo(int? companyNid);
		public abstract string GetVAInvoiceInfo(int orderNumber, int cusNid);

	}

}
