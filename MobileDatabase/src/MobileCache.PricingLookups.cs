/*
 * Answers pricing, tax, promotion, item-authorization and sell-permission questions for
 * MobileCache by reading records from the downloaded data (MobileDownload / mobileDownload), and
 * for qualified promos also from the device's own uploads. Most methods look up a downloaded
 * record by nid and either return it or copy its fields into a pricing-layer type such as
 * CachedCustomer, CachedBrand, PromoSection, PriceSheetHeader or PriceSheetLink. A nid of 0
 * commonly means "none" and short-circuits to false, an empty result or an undefined object
 * without touching the download. Price sheet links come from two places: price rules tied to a
 * customer's price book, and a digit-and-letter blob stored on each price sheet that lists
 * warehouse or customer nids with price levels. Sell permissions combine a presell product set
 * filter with per-customer product class bits, and a null "no opinion" result falls back to
 * allowing the sale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Download;




    namespace MobileDatabase
    {
             public partial class MobileCache : IDatabaseCache
        {
            

			/// <summary>
			/// Estimates the number of individual prices held on the device. Each price sheet adds
			/// items × columns × customers (5 items, 2 columns, 3 customers adds 30). Then one
			/// point is added per item record, and each customer adds its special-price count,
			/// looked up from ShortDate.MinValue. The result walks every sheet, item and customer,
			/// so its cost grows with the whole download.
			/// </summary>
			public int GetNumberOfPricingPoints ()
			{
				int number = 0;

				foreach (PriceSheetRecord priceSheetRecord in MobileDownload.AllPriceSheetRecords) {
					number += priceSheetRecord.NItemsInThisPriceSheet * priceSheetRecord.NColumns * priceSheetRecord.NCustomers;
				}

				number += MobileDownload.AllItemRecords.Count ();

				foreach (Customer customer in MobileDownload.AllCustomers) {
					number += GetSpecialPrices (customer.RecNid, ShortDate.MinValue).Count;
				}

				return number;
			}

			public static int GetNumberOfSpecialDocuments (MobileFolders mobileFolders)
			{
				// Directory.GetFiles with no search option counts only files directly in
				// DocsFolder, not files in subfolders.
				return System.IO.Directory.GetFiles (mobileFolders.DocsFolder).Length;
			}

            /// <summary>
            /// Sums the scheduled events of every downloaded customer, asking each customer for its
            /// events through this cache's download.
            /// </summary>
            public int GetNumberOfScheduledEvents()
            {
                var numScheduledEvents = 0;
                foreach (var customer in MobileDownload.AllCustomers)
                {
                    numScheduledEvents += customer.GetEvents(this.MobileDownload).CustomerEvents.Count;
                }
                return numScheduledEvents;
            }

            /// <summary>
            /// Keeps only events whose Task is one of the given tasks, in the next-schedule order
            /// of the overload below. If no tasks are passed, the array is empty and nothing is
            /// returned.
            /// </summary>
            public static IEnumerable<CusEvent> GetCustomerScheduledEvents(MobileCache mobileCache, int cusNid, params eTask[] tasks)
            {
                return GetCustomerScheduledEvents(mobileCache, cusNid).Where(x => tasks.Contains(x.Task));
            }

            public static IEnumerable<CusEvent> GetCustomerScheduledEvents(MobileCache mobileCache, int cusNid)
            {
                // Sorts the customer's events by their next scheduled date after today, so the
                // soonest upcoming event comes first.
                return mobileCache.MobileDownload.Customer(cusNid).GetEvents(mobileCache.MobileDownload).CustomerEvents.OrderBy(x => x.GetNextScheduleDateAfter(DateTime.Today));
            }

            /// <summary>
            /// Counts every customer's history entries across all items. The 0 argument is passed
            /// to GetCustomerItemHistoryForAllItems unchanged.
            /// </summary>
            public int GetNumberOfSalesHistoryPoints()
            {
                var numHistoryPoints = 0;
                foreach (var customer in MobileDownload.AllCustomers)
                {
                    numHistoryPoints += GetCustomerItemHistoryForAllItems(customer.RecNid, 0).Length;
                }
                return numHistoryPoints;
            }

			/// <summary>
			/// Mirrors the handheld record's beverage tax plugin flag, so excise tax is taken from
			/// beverage tax only on devices that have that plugin.
			/// </summary>
			public bool GetExciseTaxFromBeverageTax {
				get { return mobileDownload.HandheldRecord.IsBeverageTaxPluginInstalled; }
			}

			public BeverageTaxRate GetBeverageTax (int CusNid, int ItemNid, ShortDate Date)
			{
				return BeverageTaxRate.Zero; // we don't currently have a beverage tax table in the cache
			}
			
			/// <summary>
			/// True only when the reason is flagged as a delivery adjustment and also says prices
			/// and promos follow the quantity ordered; either flag alone gives false.
			/// </summary>
			public bool AdjustmentReasonBasesPricesAndPromosOnQtyOrdered (int itemWriteoffNid)
			{
				var itemWriteoffReason = mobileDownload.ItemWriteoffReason (itemWriteoffNid);
				return itemWriteoffReason.IsDeliveryAdjustmentReasonFlag && itemWriteoffReason.BasePricesAndPromosOnQtyOrdered;
			}
			
			public bool ItemWriteoffNidIsDeliveryAdjustmentReason (int itemWriteoffNid)
			{
				// Nid 0 means no writeoff reason was chosen, so the method answers false without a
				// lookup. The two methods below use the same guard.
				if (itemWriteoffNid == 0)
					return false;
				
				return mobileDownload.ItemWriteoffReason (itemWriteoffNid).IsDeliveryAdjustmentReasonFlag;
			}
			
			public bool ItemWriteoffNidUsesDeliveryDayPriceForReturns (int itemWriteoffNid)
			{
				if (itemWriteoffNid == 0)
					return false;

				var itemWriteoffReason = mobileDownload.ItemWriteoffReason (itemWriteoffNid); 
				return itemWriteoffReason.UseDeliveryDayPriceForReturns;
			}
			
			public bool IsNonSellableReturnReason (int itemWriteoffNid)
			{
				if (itemWriteoffNid == 0)
					return false;

				var itemWriteoffReason = mobileDownload.ItemWriteoffReason (itemWriteoffNid); 
				return itemWriteoffReason.ReturnedProductIsNonSellable;
			}
			
			/// <summary>
			/// Converts each downloaded delivery charge into a pricing rule and returns a new list
			/// on every call.
			/// </summary>
			public List<DeliveryChargeRule> GetAllActiveDeliveryChargeRules ()
			{
				return mobileDownload.AllDeliveryCharges
									.Select(deliveryCharge => deliveryCharge.ToDeliveryChargeRule())
									.ToList();
			}
			
			public IEnumerable<int> GetAuthorizedItemNids (int AuthorizedItemListNid)
			{
				return mobileDownload.AuthorizedItemList (AuthorizedItemListNid).GetItemNids ();
			}
			
			/// <summary>
			/// Builds a lookup from list nid to its item nids for many lists at once. A list with
			/// no items never becomes a key, but the lookup returns an empty sequence for it
			/// anyway. A list nid passed twice makes its items appear twice under that key.
			/// </summary>
			public ILookup<int, int> GetAuthorizedItemNids (IEnumerable<int> AuthorizedItemListNids)
			{
				return AuthorizedItemListNids
					.SelectMany (ListNid => GetAuthorizedItemNids (ListNid)
						.Select (ItemNid => new { ListNid, ItemNid }))
					.ToLookup (x => x.ListNid, x => x.ItemNid);
			}
			
			public RecNidSet GetProductSetAltPackFamilyNidSet (int ProductSetNid, bool ignoreContextCompany)
			{
				// Product set nid 0 means no product set, so an empty set is returned instead of
				// looking one up.
				if (ProductSetNid == 0)
					return new RecNidSet();

				return mobileDownload.ProductSet (ProductSetNid).AltPackFamilyNidSet;
			}

			public List<AutoBumpRule> GetAutoBumpRules (int cusNid)
			{
				return mobileDownload.GetAutoBumpRules (cusNid);
			}

			public CachedBrand GetBrandInfo (int brandNid)
			{
				// Copies the brand's family, private-label family, beverage-type and flag fields
				// into a CachedBrand keyed by the requested nid.
				var brand = mobileDownload.Brand (brandNid);
				
				CachedBrand CachedBrand = new CachedBrand (brandNid, 
				   brand.BrandFamilyNid,
				   brand.PrivateLabelFamNid,
				   brand.IsStrongBeer,
				   brand.IsCompetitor,
				   brand.IsWine,
				   brand.BrandBeverageType);
				
				return CachedBrand; 
			}
			
			public IEnumerable<int> GetCustomerAuthorizedItemListNids (int CusNid)
			{
				return mobileDownload.Customer (CusNid).AuthorizedItemListNids;
			}
			
			/// <summary>
			/// Same pairing as GetAuthorizedItemNids above, but keyed by customer nid with
			/// authorized item list nids as values.
			/// </summary>
			public ILookup<int, int> GetCustomerAuthorizedItemListNids (IEnumerable<int> CusNids)
			{
				return CusNids
					.SelectMany (CusNid => GetCustomerAuthorizedItemListNids (CusNid)
						.Select (ListNid => new { CusNid, ListNid }))
					.ToLookup (x => x.CusNid, x => x.ListNid);
			}
			
			public bool CustomerIsInCustomerSet (int cusNid, int customerSetNid)
			{
				// Set nid 0, or a set missing from the download, means the customer belongs to no
				// set, so the answer is false.
				if (customerSetNid == 0)
					return false;
				
				var customerSet = this.MobileDownload.CustomerSet (customerSetNid);
				if (customerSet == null)
					return false;
				
				return customerSet.CustomerNidSet.Contains (cusNid);
			}
			
			public IEnumerable<int> GetCustomerBrandFamilyNids (int cusNid)
			{
				return mobileDownload.Customer (cusNid).GetCustomerBrandFamilyNids();
			}

			public IEnumerable<int> GetTerritoryBrandFamilyNids (int terrNid)
			{
				return mobileDownload.Territory (terrNid).GetTerritoryBrandFamilyNids ();

			}

			/// <summary>
			/// Merges qualified promos keyed by PromoCodeNid. Downloaded entries go in first, then
			/// each upload's entries for this customer overwrite them, so the last upload in
			/// AllMobileUploads wins for a promo code. Only entries still flagged IsQualified are
			/// returned, so an upload that marks a promo unqualified hides the downloaded qualified
			/// entry.
			/// </summary>
			public ICollection<QualifiedPromo> GetQualifiedPromos (int CusNid)
			{
				var allQualifiedPromos = new Dictionary<int, QualifiedPromo> ();

				var customerInfo = mobileDownload.Customer (CusNid);
				if (customerInfo.QualifiedPromos != null) {
                    foreach (QualifiedPromo x in customerInfo.QualifiedPromos)
                        allQualifiedPromos [x.PromoCodeNid] = x;
				}

				foreach (MobileUpload mobileUpload in this.AllMobileUploads)
					foreach (QualifiedPromo x in mobileUpload.QualifiedPromos.Where (y => y.CusNid == CusNid))
						allQualifiedPromos [x.PromoCodeNid] = x;

				return allQualifiedPromos.Values.Where (x => x.IsQualified).ToArray ();
			}

			public QualifiedPromo GetQualifiedPromo (int CusNid, int PromoCodeNid)
			{
				// At most one entry per promo code can survive the merge above, so SingleOrDefault
				// yields that entry or null.
				return GetQualifiedPromos (CusNid).Where (x => x.PromoCodeNid == PromoCodeNid).SingleOrDefault ();
			}

			public CachedCustomer GetCustomerInfo (int cusNid)
			{
				// Customer nid 0 gives an undefined CachedCustomer built from the cache alone,
				// with no download lookup.
				if (cusNid == 0)
					return new CachedCustomer (this);
				
				
				var customer = mobileDownload.Customer (cusNid);

			    // Passed as false to CachedCustomer; no customer field is read for it here.
			    bool hasByPsBillingSchedule = false;
				CachedCustomer CachedCustomer = new CachedCustomer (this, 
				    true, // IsDefined
				    cusNid,
				    customer.FamilyMajorAccountNid,
				    customer.WhseNid,
				    customer.PricingParentNid,
				    customer.TaxAreaNid,
				    customer.DoNotChargeDeposits,
                    customer.DoNotChargeDunnageDeposits,
                    customer.DoNotChargeCarrierDeposits,
                    customer.ChargeOnlySupplierDeposits,
				    customer.IsWholesaler,
				    customer.OffInvoiceDiscPct,
				    hasByPsBillingSchedule,
				    customer.MayBuyStrongBeer,
				    customer.MayBuyWine,
                    customer.HasLiquorLicense,
				    customer.IsPartitionedOnPaymentTerms,
				    customer.ReturnsOnSeparateInvoice,
				    customer.ReturnsPartitionerIgnoresBillingCodes,
				    customer.DeliveryChargeNid,
				    customer.PaymentTermsNid,
				    customer.SpecialPaymentTerms,
				    customer.IsOffPremise,
				    customer.UseSecondaryContainerDeposits,
				    customer.EligibleForAutoCOD,
				    (ShortDate)customer.LiquorLicenseExpirationDate,
				    customer.HasExpirationGracePeriod,
				    customer.CountyNid,
				    customer.HoldCodeNid,
				    customer.HoldCodeNid2,
				    customer.IsNonRetail,
				    customer.ExemptFromCRVCharges);
				
				return CachedCustomer;
			}

            /// <summary>
            /// A null answer from the product class filter, meaning no class rule applies, is
            /// treated as allowed.
            /// </summary>
            public bool EmployeeShouldSell(Customer currentCustomer, ItemRecord item)
            {
                // NOTE: We decided after long debates that strict product class enforcement should be based on the pack family which
                // the item belongs to - not on the individual item.

                // If it doesn't matter one way or the other, return null.
                bool? presellOkay = IsOkayBasedOnProductClassFilter(currentCustomer, item);
                return presellOkay.HasValue ? presellOkay.Value : true;
            }

            /// <summary>
            /// Returns null when product classes don't constrain this sale, true when the
            /// customer's bit for the item's class is set, and false otherwise. The class is read
            /// from the item's alternate pack family item, not from the item itself.
            /// </summary>
            private bool? IsOkayBasedOnProductClassFilter(Customer currentCustomer, ItemRecord item)
            {
                // No product classes were downloaded, so class filtering is off.
                if (this.MobileDownload.AllProductClasss.Length == 0)
                {
                    return null;
                }

                // A customer with none of the ten class bits set is not restricted by class.
                if (!currentCustomer.ProductClassBit1 && !currentCustomer.ProductClassBit2 && !currentCustomer.ProductClassBit3 && !currentCustomer.ProductClassBit4 && !currentCustomer.ProductClassBit5 && !currentCustomer.ProductClassBit6 && !currentCustomer.ProductClassBit7 && !currentCustomer.ProductClassBit8 && !currentCustomer.ProductClassBit9 && !currentCustomer.ProductClassBit10)
                {
                    return null;
                }

                var packFamilyItemNid = item.AltPackFamilyNid;
                ItemRecord packFamilyItem = this.MobileDownload.ItemRecord(packFamilyItemNid);
                // A pack family item with class 0 has no class, so no rule applies.
                if (packFamilyItem.ProductClassNid == 0)
                {
                    return null;
                }

                var ProductClassNid = packFamilyItem.ProductClassNid;

                // Class nids 1 to 10 map to the matching customer bit; any other nid leaves sold
                // false and the item is refused. For example, class 3 with ProductClassBit3 unset
                // returns false.
                var sold = false;
                switch (ProductClassNid)
                {
                    case 1:
                        sold = currentCustomer.ProductClassBit1;
                        break;
                    case 2:
						sold = currentCustomer.ProductClassBit2;
                        break;
                    case 3:
						sold = currentCustomer.ProductClassBit3;
                        break;
                    case 4:
						sold = currentCustomer.ProductClassBit4;
                        break;
                    case 5:
						sold = currentCustomer.ProductClassBit5;
                        break;
                    case 6:
						sold = currentCustomer.ProductClassBit6;
                        break;
                    case 7:
						sold = currentCustomer.ProductClassBit7;
                        break;
                    case 8:
						sold = currentCustomer.ProductClassBit8;
                        break;
                    case 9:
						sold = currentCustomer.ProductClassBit9;
                        break;
                    case 10:
						sold = currentCustomer.ProductClassBit10;
                        break;
                }

                if (sold)
                {
                    return true;
                }

                return false;
            }

             /// <summary>
             /// Checks the presell product set first. Only if the item passes (or no set applies)
             /// is the product class of its pack family item looked up. The customer's class bits
             /// are applied only when that class has strict sales enforcement, and a null from that
             /// filter also counts as allowed.
             /// </summary>
             public bool EmployeeCanSell(Customer currentCustomer, MobileDatabase.Download.ItemRecord item, eOrderTypeOnMobileDevice orderTypeOnMobileDevice)
            {
                // NOTE: We decided after long debates that strict product class enforcement should be based on the pack family which
                // the item belongs to - not on the individual item.

                // If it doesn't matter one way or the other, return null.
                bool? presellOkay = IsOkayBasedOnPresellProductSet(item, orderTypeOnMobileDevice);
                bool okToSell = presellOkay.HasValue ? presellOkay.Value : true;
                if (okToSell)
                {
                    var packFamilyItemNid = item.AltPackFamilyNid;
                    ItemRecord packFamilyItem = this.MobileDownload.ItemRecord(packFamilyItemNid);
                    var pClass = this.MobileDownload.ProductClass(packFamilyItem.ProductClassNid);

                    if (pClass.HasStrictSalesEnforcement)
                    {
                        bool? productClassOkay = IsOkayBasedOnProductClassFilter(currentCustomer, item);
                        okToSell = productClassOkay.HasValue ? productClassOkay.Value : true;
                    }
                }

                return okToSell;
            }

            /// <summary>
            /// Returns null when the handheld has no presell product set (nid 0) or no filter is
            /// produced for this order type. Otherwise it returns the filter's verdict for the
            /// item.
            /// </summary>
            private bool? IsOkayBasedOnPresellProductSet(ItemRecord item, eOrderTypeOnMobileDevice orderTypeOnMobileDevice)
            {
                var presellProductSetNid = this.MobileDownload.HandheldRecord.PresellProductSetNid;
                if (presellProductSetNid == 0)
                {
                    return null;
                }

                // use a function so we only get the product set and do the filter stuff once
                Func<ItemRecord, bool> filer = ProductSet.GetFilterForItemRecords(this, orderTypeOnMobileDevice);
                if (filer == null)
                {
                    return null;
                }

                var sold = filer(item);

                if (sold)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Turns each of the pricing parent's price rules into links to every price sheet in
            /// that rule's price book. Each link carries the rule's ship-from warehouse, price
            /// level and automatic-column flag. A null or empty rule list gives an empty list, and
            /// two rules sharing a price book give duplicate links for its sheets.
            /// </summary>
            public List<PriceSheetLink> GetPriceRulePriceSheetLinks (int pricingParentNid, ShortDate earliestShipDate)
            {
				var priceRuleNids = mobileDownload.Customer(pricingParentNid).PriceRuleNids;
                if (priceRuleNids == null || priceRuleNids.Length == 0)
                    return new List<PriceSheetLink> ();

				var array = new List<PriceSheetLink> ();
                foreach (var priceRuleNid in priceRuleNids)
                {
					var priceRule = this.mobileDownload.PriceRule (priceRuleNid);

					foreach (PriceSheetRecord priceSheetRecord in mobileDownload.AllPriceSheetRecords) {
						if (priceSheetRecord.PriceBookNid == priceRule.PriceBookNid) {
							var firstDay = priceSheetRecord.StartDate;
							// When the end date is a superseded date it is excluded, so the last
							// valid day is one day earlier; an EndDate of the 10th gives a lastDay
							// of the 9th.
							var lastDay = priceSheetRecord.EndDateIsSupercededDate ? priceSheetRecord.EndDate.AddDays (-1) : priceSheetRecord.EndDate;
					
							array.Add (new PriceSheetLink (priceRule.ShipFromWhseNid, priceSheetRecord.RecNid, priceRule.PriceLevel, priceRule.CanUseAutomaticColumns, firstDay, lastDay, priceSheetRecord.IsDepositSchedule));
						}
					}
                }
				
				return array;
			}

			/// <summary>
			/// Passing warehouse 0 selects the customer blob and matches entries against the
			/// pricing parent nid.
			/// </summary>
			public List<PriceSheetLink> GetCustomerPriceSheetLinks (int pricingParentNid, ShortDate earliestShipDate) {
				return GetPriceSheetLinks (0, pricingParentNid, earliestShipDate);
			}

			/// <summary>
			/// Passing pricing parent 0 with a positive warehouse nid selects the warehouse blob
			/// and matches entries against the warehouse nid.
			/// </summary>
			public List<PriceSheetLink> GetWarehousePriceSheetLinks (int whseNid, ShortDate earliestShipDate) {
				return GetPriceSheetLinks (whseNid, 0, earliestShipDate);
			}

			/// <summary>
			/// Scans every price sheet's blob of ASCII characters and emits a link for each entry
			/// whose nid matches the requested warehouse or pricing parent.
			/// </summary>
			private List<PriceSheetLink> GetPriceSheetLinks (int whseNid, int pricingParentNid, ShortDate earliestShipDate)
			{
				var array = new List<PriceSheetLink> ();

				foreach (PriceSheetRecord priceSheetRecord in mobileDownload.AllPriceSheetRecords) {
					var firstDay = priceSheetRecord.StartDate;
					var lastDay = priceSheetRecord.EndDateIsSupercededDate ? priceSheetRecord.EndDate.AddDays (-1) : priceSheetRecord.EndDate;

					// A positive warehouse nid chooses the warehouse blob; anything else chooses
					// the customer blob. A null blob is read as empty, so that sheet adds nothing.
					IEnumerable<byte> blob = whseNid > 0 ? priceSheetRecord.WarehouseNidBlob : priceSheetRecord.CustomerNidBlob;
					if (blob == null)
						blob = new byte[0];

					int index = 0, w = 0;
					bool ascending = false;
					int currentValue = 0;

					// Digits build currentValue. 'A' or 'L' ends a nid, stores it in w and sets
					// the ascending flag, and ',' ends a price level. Any non-digit resets
					// currentValue. Traced on "12A3,7L1," with warehouse 12: w=12 ascending, level
					// 3 adds a link; then w=7 with level 1 adds none. w keeps its value after ','
					// until the next 'A' or 'L'.
					foreach (byte b in blob) {
						char c = (char)b;

						if (char.IsDigit (c)) {
							// Char arithmetic turns the digit character into its numeric value
							// before it is added.
							currentValue = currentValue * 10 + c - '0';
							continue;
						} else if (c == 'A') {
							w = currentValue;
							ascending = true;
						} else if (c == 'L') {
							w = currentValue;
							ascending = false;
						} else if (c == ',') {
							int priceLevel = currentValue;
							// Entries with w of 0 are skipped, so the 0 passed for the unused side
							// of the comparison can never match.
							if (w != 0) {
								if (w == whseNid || w == pricingParentNid) {
									array.Add (new PriceSheetLink (index, priceSheetRecord.RecNid, priceLevel, ascending, firstDay, lastDay, priceSheetRecord.IsDepositSchedule));
								}
							}
						}

						currentValue = 0;
					}
				}

				return array;
			}
        
            public List<ExciseTaxRate> GetExciseTaxRates ()
            {
                return new List<ExciseTaxRate>();    // we don't currently have an excise tax table in the cache
            }
            
            public ItemAllocation[] GetItemAllocationsForCustomer (int CusNid, int OrderNumberToIgnore)
            {
                // Returns the customer's downloaded allocation records; the order number argument
                // plays no part in the result.
                return mobileDownload.GetCusAllocationRecords (CusNid);
            }

            /// <summary>
            /// Returns zero at the first rule that excludes CRV: wholesaler, no California tax
            /// plugin, exempt customer, item without a CRV container type, an order type that
            /// charges no CRV, or a ship state other than CA (compared in upper case). Otherwise it
            /// scales the container rate to the sold pack and rounds to two decimals.
            /// </summary>
            public decimal GetItemCRV (CachedCustomer Customer, CachedItem Item, int? OrderTypeNid)
            {
                if (Customer.IsWholesaler) {
                    return 0;
                }
                
                if (!IsCaliforniaTaxPluginInstalled) {
                    return 0;
                }
                
                if (Customer.ExemptFromCRVCharges) {
                    return 0;
                }
                
                if (Item.CrvContainerTypeNid == 0) {
                    return 0;
                }
                
                if (OrderTypeNid.HasValue && OrderTypeDoesNotChargeCrv (OrderTypeNid.Value)) {
                    return 0;
                }

                if (GetCusShipState(Customer.CusNid).ToUpper() != "CA")
                {
                    return 0;
                }
                 
                decimal crv = this.mobileDownload.CrvContainerType (Item.CrvContainerTypeNid).TaxRate;
                // Rate 0.05 with 12 units per pack and 2 packs per case gives 1.20 per case; an
                // alternate pack count of 4 gives 0.30 when the pack is a fraction of the primary
                // pack and 4.80 when it is not.
                decimal crvPerTaxUnit = crv * Item.UnitsPerPack * Item.PacksPerCase;
                if (Item.AltPackCasecount == 1) {
                    return Numbers.Round2(crvPerTaxUnit);
                }
                
                if (Item.AltPackIsFractionOfPrimaryPack) {
                    return Numbers.Round2(crvPerTaxUnit / Item.AltPackCasecount);
                }
                
                return Numbers.Round2(crvPerTaxUnit * Item.AltPackCasecount);
            }

            /// <summary>
            /// Null means the warehouse has no keg deposit, which callers can tell apart from a
            /// deposit of zero.
            /// </summary>
            public decimal? GetWarehouseKegDeposit (int WhseNid)
            {
                var warehouse = mobileDownload.Warehouse (WhseNid);
                if (warehouse.HasKegDeposit) {
                    return warehouse.KegDeposit;
                }
				return null;
            }
            
            /// <summary>
            /// Billing codes and tap handles never move stock, and POS items move it only when
            /// InventoryPOS is set; nid 0 also means no impact.
            /// </summary>
            public bool HasInventoryImpact (int ItemNid)
            {
                if (ItemNid == 0){
                    return false;
                }
                
                var item = mobileDownload.ItemRecord (ItemNid);
                if (item.PrimaryPack.IsBillingCode || item.PrimaryPack.IsTapHandle)
                {
                    return false;
                }
                
                if (item.PrimaryPack.IsPOS && !item.InventoryPOS)
                {
                    return false;
                }
                
                return true;
            }
            
            /// <summary>
            /// Billing codes, dunnage, gas and empties are not held to company rules, and nid 0 is
            /// treated the same way.
            /// </summary>
            public bool ItemNidMustObeyCompanyRules (int ItemNid)
            {
                if (ItemNid == 0){
                    return false;
                }
                
                var item = mobileDownload.ItemRecord (ItemNid);
                
                if (item.PrimaryPack.IsBillingCode || item.PrimaryPack.IsDunnage || item.PrimaryPack.IsGas || item.PrimaryPack.IsEmpty)
                {
                    return false;
                }
                
                return true;
            }
            
			public CachedItem GetItemInfo(int itemNid)
			{
				return mobileDownload.ItemRecord(itemNid);
			}

            public int GetAltPackFamilyNid (int ItemNid)
            {
                return mobileDownload.ItemRecord (ItemNid).AltPackFamilyNid;
            }
            
			public CachedPackage GetPackageInfo(int PackageNid)
			{
				return mobileDownload.Package(PackageNid);
            }

			public CachedPaymentTerm GetPaymentTermsInfo(int PaymentTermNid)
			{
				return mobileDownload.PaymentTerms(PaymentTermNid);
			}

            /// <summary>
            /// Reads every price line of the sheet; the flags argument is not consulted.
            /// </summary>
            public IEnumerable<PriceSheetItem> GetPriceLines (int priceSheetNid, bool[] flags)
            {
				return mobileDownload.PriceSheetRecord(priceSheetNid).GetPriceLines();
            }

            public List<PriceSheetHeader> GetPriceSheetHeaders (List<int> priceSheetNids)
            {
                var priceSheetHeaders = new List<PriceSheetHeader>();
                foreach (var priceSheetNid in priceSheetNids)
                {
                    var priceSheet = mobileDownload.PriceSheetRecord(priceSheetNid);
                    
                    var priceSheetHeader = new PriceSheetHeader();
                    priceSheetHeader.PriceSheetNid = priceSheet.RecNid;
                    // One column is the base column, so the remaining NColumns - 1 are stored as
                    // additional columns.
                    priceSheetHeader.NumberOfAdditionalColumns = priceSheet.NColumns - 1;
                    // The mix-and-match and weight-minimum flags are the negations of the sheet's
                    // per-item-minimum and case-minimum flags.
                    priceSheetHeader.IsMixAndMatch = !priceSheet.PerItemMinimums;
                    // Fills each header column's auto flag, minimum type and minimum from the
                    // sheet's arrays at the same column index.
                    for (int i = 0; i < priceSheetHeader.NumberOfColumns; i++)
                    {
                        priceSheetHeader.Column[i].IsAutoColumn = priceSheet.IsAutoColumn [i];
                        priceSheetHeader.Column[i].IsMinimumBasedOnWeight = !priceSheet.IsCaseMinimum[i];
                        priceSheetHeader.Column[i].Minimum = priceSheet.ColumnMinimum[i];
                    }
                    
                    priceSheetHeaders.Add(priceSheetHeader);
                }
                
                return priceSheetHeaders;
            }

			public IEnumerable<PromoItem> GetPromoItems (int PromoSectionNid)
			{
				// Wraps the single nid in a list so the list overload does the work.
				var list = new List<int> ();
				list.Add (PromoSectionNid);
				return GetPromoItems (list);
			}

			public List<int> GetPromoSectionNids (int pricingParentNid, ShortDate earliestShipDate)
			{
				return GetPromoSectionRecordsForCustomer (pricingParentNid).Select (x => x.RecNid).ToList ();
			}

			/// <summary>
			/// Collects the promo codes selected for this pricing parent into a set, then keeps the
			/// promo sections that belong to those codes. The section query is deferred, so each
			/// enumeration rescans AllPromoSectionRecords.
			/// </summary>
			private IEnumerable<PromoSectionRecord> GetPromoSectionRecordsForCustomer (int pricingParentNid)
			{
				var promoCodeNids = new RecNidSet (mobileDownload.AllPromoCodes.Where (x => x.IsCusSelected (pricingParentNid)).Select (x => x.RecNid));                                                                
				return mobileDownload.AllPromoSectionRecords.Where (x => promoCodeNids.Contains (x.PromoCodeNid));
			}
			
			public IEnumerable<PromoSectionRecord> GetPromoSectionRecordsForCustomer(Customer Customer)
			{
				return GetPromoSectionRecordsForCustomer(Customer.PricingParentNid);
			}

			/// <summary>
			/// Copies the downloaded section fields in constructor order, taking only the trigger
			/// basis from the promo code.
			/// </summary>
			private static PromoSection GetPromoSectionFromDownloadedPromoSectionRecord(PromoSectionRecord mobileRecord, PromoCode promoCode)
			{
				var promoSection = new PromoSection (
					mobileRecord.PromoCodeNid,
					mobileRecord.RecNid,
					mobileRecord.RecName,
					mobileRecord.IsMixAndMatch,
					mobileRecord.IsBuyXGetY,
					mobileRecord.IsPercentOff,
					mobileRecord.IsActualPrice,
					mobileRecord.IsProratedAmount,
					mobileRecord.QtyX,
					mobileRecord.QtyY,
					mobileRecord.CaseMinimum,
					mobileRecord.StartDate,
					mobileRecord.EndDate,
					mobileRecord.IsQualifiedPromo,
					mobileRecord.IsContractPromo,
					mobileRecord.TriggerGroup1Minimum,
					mobileRecord.TriggerGroup2Minimum,
					mobileRecord.TriggerGroup3Minimum,
					mobileRecord.TriggerGroup4Minimum,
					mobileRecord.TriggerGroup5Minimum,
					mobileRecord.PromoPlan,
					mobileRecord.IsCaseRollupPromo,
					mobileRecord.IsFullPriceTriggers,
					mobileRecord.IsDayOfWeekPromo,
					mobileRecord.SundayPromo,
					mobileRecord.MondayPromo,
					mobileRecord.TuesdayPromo,
					mobileRecord.WednesdayPromo,
					mobileRecord.ThursdayPromo,
					mobileRecord.FridayPromo,
					mobileRecord.SaturdayPromo,
					mobileRecord.AdditionalFeePromo_IsTax,
					(eTriggerBasis)(int)promoCode.TriggerBasis);
				
				return promoSection;
			}
			
			public PromoSection GetPromoSection (int PromoSectionNid)
			{
				var list = new List<int> ();
				list.Add (PromoSectionNid);
				// GetPromoSections yields one section per requested nid, so Single on a one-item
				// list returns that section.
				return GetPromoSections (list).Single ();
			}

			public List<PromoSection> GetPromoSections (List<int> promoSectionNids)
			{
				// Builds one section per nid, in input order, pairing each section record with the
				// promo code named by its PromoCodeNid; the record is looked up twice for each
				// nid.
				return promoSectionNids.Select (x => GetPromoSectionFromDownloadedPromoSectionRecord (mobileDownload.PromoSectionRecord (x), mobileDownload.PromoCode (mobileDownload.PromoSectionRecord (x).PromoCodeNid))).ToList ();
			}
        }
    }
