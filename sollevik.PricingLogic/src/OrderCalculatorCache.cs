/*
 * Holds per-customer, per-date pricing state for an order and sends pricing, discount,
 * authorization, allocation, deposit, tax and wholesaler queries to the calculator objects it
 * owns. The constructor stores the database cache and calls Reset, which builds a fresh
 * CustomerPrices and then new frontline, discount, authorized-items and allocations calculators on
 * top of it, so they all read the same customer data. Setters such as CusNid, ShipDate, PromoDate,
 * KegConversions and TriggerQtys push their values into those calculators and skip the write when
 * nothing changed. The internal Compute methods fill prices, discounts and deposits into order
 * lines, and sales tax is gathered between SalesTaxBegin and SalesTaxEnd.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// State lives in two tiers. CustomerPrices and the four calculators are rebuilt together by
    /// Reset. ProductSetCache is created once in the constructor and survives every Reset, and
    /// SplitCaseChargeCalculator is rebuilt around that same ProductSetCache.
    /// </summary>
    public class OrderCalculatorCache
    {
        #region Elements used for calculations, which can vary by any variable that can affect the result

        /// <summary>
        /// The four calculators are recreated by each Reset and all built from the CustomerPrices
        /// created in that Reset, so a new customer context never sees a previous calculator.
        /// </summary>
        FrontlinePriceCalculator frontlinePriceCalculator;
        AuthorizedItemsCalculator authorizedItemsCalculator;
        AllocationsCalculator allocationsCalculator;
        DiscountCalculator discountCalculator;

        #endregion

        #region variables that cause OrderCalculator to be reset

        /// <summary>
        /// Backing value for CheckLiquorLicenseAndPermitRestrictions. It is kept outside the
        /// calculator so that Reset can copy it into the newly created AuthorizedItemsCalculator
        /// and the setting survives a Reset.
        /// </summary>
        private bool _CheckLiquorLicenseAndPermitRestrictions;

        #endregion

        #region variables that do not cause OrderCalculator to be reset

        //these vary often or are large and not stored in the database so they don't take lots of time to save
        private TriggerQtys _tempTriggerQtys;
        /// <summary>
        /// The trigger quantities last passed to the TriggerQtys setter. GetQtyForAutoBumpRule and
        /// GetFrontlinePriceDetail read this list.
        /// </summary>
        private TriggerQtys _triggerQtys;
        /// <summary>
        /// Totals derived from _triggerQtys by OneStopTriggers for the current allocations order
        /// number. ApplyTotalTriggerQtysForPricingAndDiscounting uses these whenever no temporary
        /// quantities are set.
        /// </summary>
        private TriggerQtys _totalTriggerQtys;
        /// <summary>
        /// Mirrored into the discount calculator by the KegConversions setter. Reset sets it to
        /// null before building the new DiscountCalculator, so each Reset starts without
        /// conversions.
        /// </summary>
        private KegConversions _KegConversions;
        /// <summary>
        /// Mirrored into the discount calculator by the KegSizesByItemNid setter whenever one
        /// exists.
        /// </summary>
        private Dictionary<int, eKegSize> _KegSizesByItemNid;
        /// <summary>
        /// Exists only between SalesTaxBegin and SalesTaxEnd. Outside that window it is null, so
        /// SalesTaxAddLine and SalesTaxAddUnits need SalesTaxBegin to be called first.
        /// </summary>
        SalesTaxCalculator salesTaxCalculator;
        /// <summary>
        /// Result of the most recent SalesTaxEnd. It keeps that value until the next SalesTaxEnd
        /// replaces it.
        /// </summary>
        private TaxDue salesTaxDue;

        #endregion

        #region variables that are not needed by everyone, so are set only when needed for memory concerns

        /// <summary>
        /// Replaced with an empty dictionary whenever CusNid changes to a different customer, so
        /// return-price data from one customer is never reused for another.
        /// </summary>
        public Dictionary<int, ReturnPriceCalculator.LastSellIns> LastSellInsByItem = new Dictionary<int, ReturnPriceCalculator.LastSellIns>();

        #endregion

        #region variables cannot be changed by the business layer so are not exposed publicly

        /// <summary>
        /// Read by the tax, allocation, promo section and sellability lookups. It is set only
        /// through the ShipDate property, which also keeps CustomerPrices.EarliestShipOrPromoDate
        /// current.
        /// </summary>
        ShortDate shipDate;
        /// <summary>
        /// ShortDate.MinValue means no promo date was set. The PromoDate getter then falls back to
        /// ShipDate.
        /// </summary>
        ShortDate promoDate;

        #endregion

        /// <summary>
        /// Assigns a static member, so the logger applies to every DiscountCalculator in the
        /// process, not only to the one owned by a particular cache. The callback receives an int
        /// and a message string.
        /// </summary>
        public static void SetDiscountCalculatorLogging(Action<int, string> log)
        {
            DiscountCalculator.LogDiscountLoss = log;
        }

        /// <summary>
        /// Set only in the constructor. It is the source of item, company, container, tax and
        /// wholesaler settings for every lookup below.
        /// </summary>
        private IDatabaseCache _databaseCache { get; set; }

        public IDatabaseCache DatabaseCache { get { return _databaseCache; } }

        /// <summary>
        /// Replaced by every Reset. Callers should read it again after a Reset rather than keep an
        /// older reference.
        /// </summary>
        internal CustomerPrices CustomerPrices { get; private set; }

        /// <summary>
        /// Created once and never replaced, so product set lookups cached in it survive Reset.
        /// </summary>
        public ProductSetCache ProductSetCache { get; private set; }

        /// <summary>
        /// Built in the constructor and again in Reset, each time around the same ProductSetCache.
        /// </summary>
        internal SplitCaseChargeCalculator SplitCaseChargeCalculator { get; private set; }

        public bool CheckLiquorLicenseAndPermitRestrictions
        {
            get { return _CheckLiquorLicenseAndPermitRestrictions; }
            // Writes the new value both to the backing field and to the current
            // AuthorizedItemsCalculator, so the calculator applies it at once and Reset can copy
            // it into the next calculator.
            set { _CheckLiquorLicenseAndPermitRestrictions = authorizedItemsCalculator.CheckLiquorLicenseAndPermitRestrictions = value; }
        }

        /// <summary>
        /// Throws when databaseCache is null. Otherwise it creates the long-lived ProductSetCache
        /// and then runs Reset to build the per-customer objects, which the property setters below
        /// rely on.
        /// </summary>
        public OrderCalculatorCache(IDatabaseCache databaseCache)
        {
            if (databaseCache == null)
            {
                // The exception carries no parameter name.
                throw new ArgumentNullException();
            }

            // The field has to be assigned before Reset runs, because Reset reads liquor license
            // settings from it and passes it to CustomerPrices and AllocationsCalculator.
            _databaseCache = databaseCache;

            ProductSetCache = new ProductSetCache();

            SplitCaseChargeCalculator = new SplitCaseChargeCalculator(ProductSetCache);

            // The discount calculator is still null here, so the KegConversions assignment inside
            // Reset skips its null-guarded forward, and the calculators are then built fresh.
            Reset();
        }

        /// <summary>
        /// Adds the customers to the current CustomerPrices only. Customers added before a Reset
        /// stay with the replaced instance.
        /// </summary>
        public void AddCachedCustomers(IEnumerable<CachedCustomer> CachedCustomers)
        {
            CustomerPrices.AddCachedCustomers(CachedCustomers);
        }

        /// <summary>
        /// Rebuilds the per-customer objects in a required order. CustomerPrices comes first
        /// because the ShipDate setter reads its EarliestShipOrPromoDate and every calculator is
        /// built from it. Calling Reset sets the ship date back to today but does not change
        /// promoDate, _tempTriggerQtys, KegSizesByItemNid or LastSellInsByItem.
        /// </summary>
        public void Reset()
        {
            //the TriggerQtys, and totals, are only for a single price calculation
            // so they are not restored when OrderCalculator is reset
            _triggerQtys = null;
            _totalTriggerQtys = null;
            // Going through the property also forwards null to the old discount calculator if
            // there is one. The new DiscountCalculator below is then built with this null value.
            KegConversions = null;

            CustomerPrices = new CustomerPrices(_databaseCache);

            // Assigned through the property, which lowers CustomerPrices.EarliestShipOrPromoDate
            // to today if it is later.
            ShipDate = (ShortDate)DateTime.Today;

            frontlinePriceCalculator = new FrontlinePriceCalculator(CustomerPrices);
            discountCalculator = new DiscountCalculator(CustomerPrices, KegConversions);
            authorizedItemsCalculator = new AuthorizedItemsCalculator(CustomerPrices);
            // Reads the cached flag, so the previous setting carries into the new calculator.
            authorizedItemsCalculator.CheckLiquorLicenseAndPermitRestrictions = CheckLiquorLicenseAndPermitRestrictions;
            authorizedItemsCalculator.LiquorLicenseExpirationGracePeriod = _databaseCache.LiquorLicenseExpirationGracePeriod;
            authorizedItemsCalculator.StrictLiquorLicenseEnforcement = _databaseCache.StrictLiquorLicenseEnforcement;
            allocationsCalculator = new AllocationsCalculator(_databaseCache);

            SplitCaseChargeCalculator = new SplitCaseChargeCalculator(ProductSetCache);
        }

        /// <summary>
        /// Chooses one company for a set of items in three ranked steps. If any item must obey
        /// company rules, only those items count, and the method returns their company only when
        /// they all map to the same one. Otherwise the company of the first dunnage item is used,
        /// and otherwise the company of the first distinct item. Example: items 5 and 7 obey rules
        /// and map to companies 2 and 3, so the result is null. If only item 5 obeyed rules, its
        /// company 2 would be returned.
        /// </summary>
        public int? GetCompanyNidFromItemNids(int HostWhseNid, IEnumerable<int> itemNids)
        {
            // remove dups
            if (!itemNids.Any())
            {
                // An empty sequence returns 1 without any database lookup.
                return 1; // this actually returns nothing in mssql, so this behavior was created in the C# code with no regard to the original sql code
            }
            // Duplicates are removed here, after the empty check, so First() below returns the
            // first distinct item in input order.
            int[] distinctItemNids = itemNids.Distinct().ToArray();

            // if any of the items obey company rules, then those take precedence
            IEnumerable<int> obeysCompanyRules = distinctItemNids.Where(i => _databaseCache.ItemNidMustObeyCompanyRules(i));
            if (obeysCompanyRules.Any())
            {
                int[] distinctCompanyNids = obeysCompanyRules.Select(i => _databaseCache.GetItemCompanyNid(HostWhseNid, i)).Distinct().ToArray();
                // Null signals that the rule-bound items disagree on company.
                return distinctCompanyNids.Length == 1 ? distinctCompanyNids[0] : (int?)null;
            }

            // if any of the items is dunnage, use the company of one of them
            CachedItem[] cachedItems = 
                distinctItemNids.Select(x => _databaseCache.GetItemInfo(x)).ToArray();
            // Dunnage items only matter when no item obeys company rules.
            if (cachedItems.Where(x => x.IsDunnage).Any())
            {
                return _databaseCache.GetItemCompanyNid(HostWhseNid, cachedItems.Where(x => x.IsDunnage).Select(y => y.ItemNid).First());
            }

            // Fallback when neither rule applies. It depends on the order in which the caller
            // listed the items.
            return _databaseCache.GetItemCompanyNid(HostWhseNid, distinctItemNids.First());
        }

        public int GetItemCompanyNid(int HostWhseNid, int ItemNid)
        {
            return _databaseCache.GetItemCompanyNid(HostWhseNid, ItemNid);
        }

        public int GetWarehouseCompanyNid(int HostWhseNid)
        {
            return _databaseCache.GetWarehouseCompanyNid(HostWhseNid);
        }

        public object GetPromoSectionsObject()
        {
            return CustomerPrices.GetPromoSectionsObject();
        }

        public void SetPromoSectionsObject(object PromoSections)
        {
            CustomerPrices.SetPromoSectionsObject(PromoSections);
        }

        /// <summary>
        /// Makes the authorized-items calculator recompute its sellable item set on the next
        /// request, for example after the data it depends on has changed.
        /// </summary>
        public void ForceResetOfAuthorizedItemsCalculatorSellableItemNids()
        {
            authorizedItemsCalculator.ForceResetOfSellableItemNids();
        }

        /// <summary>
        /// Replaces only the discount calculator, using the current CustomerPrices and
        /// KegConversions. The new instance does not receive the CusNid, PromoDate,
        /// KegSizesByItemNid or trigger quantities that were set on the old one.
        /// </summary>
        public void ResetDiscountCalculatorForTelsell()
        {
            discountCalculator = new DiscountCalculator(this.CustomerPrices, KegConversions);
        }

        public RecNidSet SellableItemNids
        {
            // Depends on CachedCustomer, so CusNid must already point at a customer. The set is
            // evaluated for the current ShipDate.
            get { return authorizedItemsCalculator.GetSellableItemNids(_databaseCache, CachedCustomer.WhseNid, ShipDate); }
        }

        public RecNidSet SellableAndReturnableItemNids
        {
            get { return authorizedItemsCalculator.GetSellableAndReturnableItemNids(_databaseCache, CachedCustomer.WhseNid, ShipDate); }
        }

        #region Trigger Qty Code

        //to allow price preview
        public void SetTempTriggerQtys(TriggerQtys tempTriggerQtys)
        {
            // Temporary quantities cannot be nested. A second set without a ClearTempTriggerQtys
            // in between throws.
            if (_tempTriggerQtys != null)
            {
                throw new Exception("Logic error");
            }

            _tempTriggerQtys = tempTriggerQtys;
            // Pushes the temporary quantities into both calculators at once, so preview prices
            // reflect them.
            ApplyTotalTriggerQtysForPricingAndDiscounting();
        }

        public void ClearTempTriggerQtys()
        {
            // Clearing without an earlier set throws, so set and clear must always come in pairs.
            if (_tempTriggerQtys == null)
            {
                throw new Exception("Logic error");
            }

            _tempTriggerQtys = null;
            // After clearing, the calculators go back to the real order totals.
            ApplyTotalTriggerQtysForPricingAndDiscounting();
        }

        /// <summary>
        /// Chooses one trigger list and gives it to the frontline and discount calculators
        /// together, so both always price from the same quantities. Temporary preview quantities
        /// win over the order totals, and when neither exists an empty TriggerQtys built from the
        /// database cache is used.
        /// </summary>
        void ApplyTotalTriggerQtysForPricingAndDiscounting()
        {
            TriggerQtys triggerQtys = _tempTriggerQtys ?? _totalTriggerQtys ?? new TriggerQtys(DatabaseCache);
            frontlinePriceCalculator.SetTriggerQtys(triggerQtys);
            discountCalculator.SetTriggerQtys(triggerQtys);
        }

        #endregion

        internal TriggerQtys TriggerQtys
        {
            get { return _triggerQtys; }
            set
            {
                TriggerQtys newList = value;
                // Totals are derived for the order currently set in
                // OrderNumberForAllocationsCalculator, so that number should be set before the
                // quantities are assigned.
                TriggerQtys newTotalList = sollevik.PricingLogic.TriggerQtys.OneStopTriggers.GetTotalTriggerQtys(this.OrderNumberForAllocationsCalculator, newList);
                // When the derived totals match the stored ones, the method returns early. The
                // incoming list is not stored in that case, so the getter keeps returning the
                // earlier list.
                if (TriggerQtys.HasSameItemsAndQuantities(_totalTriggerQtys, newTotalList))
                {
                    //optimization: don't need to check more
                    return;
                }

                _triggerQtys = newList;
                _totalTriggerQtys = newTotalList;
                // Only a real change in the totals reaches the calculators. While temporary
                // quantities are set, they still take precedence over the new totals.
                ApplyTotalTriggerQtysForPricingAndDiscounting();
            }
        }

        public KegConversions KegConversions
        {
            get { return _KegConversions; }
            set
            {
                _KegConversions = value;
                // The discount calculator is null only during the first Reset called from the
                // constructor.
                if (discountCalculator != null)
                {
                    discountCalculator.KegConversions = value;
                }
            }
        }

        public Dictionary<int, eKegSize> KegSizesByItemNid
        {
            get { return _KegSizesByItemNid; }
            set
            {
                _KegSizesByItemNid = value;
                if (discountCalculator != null)
                {
                    discountCalculator.KegSizesByItemNid = value;
                }
            }
        }

        /// <summary>
        /// Returns 0 when no trigger quantities have been set yet. Otherwise the lookup uses the
        /// stored per-order list, not the totals or any temporary preview quantities.
        /// </summary>
        internal int GetQtyForAutoBumpRule(PromoSection promoSection, int itemNid)
        {
            return TriggerQtys != null ? TriggerQtys.GetQtyForAutoBumpRule(promoSection, itemNid) : 0;
        }

        #region sales tax

        public void SalesTaxBegin()
        {
            // Starts a new accumulation and discards any lines added since the previous Begin.
            salesTaxCalculator = new SalesTaxCalculator(CustomerPrices);
        }

        public void SalesTaxAddLine(OrderLine orderLine)
        {
            salesTaxCalculator.AddLine(orderLine);
        }

        public void SalesTaxAddUnits(int itemNid, int qtyShipped, bool isSample, decimal unitPrice, decimal unitDisc, int? promoNid, bool isAdditionalFee, bool isDiscountOnly)
        {
            salesTaxCalculator.AddUnits(itemNid, qtyShipped, isSample, unitPrice, unitDisc, 
                promoNid, isAdditionalFee, isDiscountOnly);
        }

        public void SalesTaxEnd()
        {
            // Computes the tax for the current shipDate and then drops the calculator. Further
            // lines need a new SalesTaxBegin.
            salesTaxDue = salesTaxCalculator.GetTaxDue(shipDate);
            salesTaxCalculator = null;
        }

        public TaxDue SalesTaxDue { get { return salesTaxDue; } }

        /// <summary>
        /// Uses a separate throwaway calculator, so it can be called during a Begin/End sequence
        /// without disturbing the lines already added.
        /// </summary>
        public UnitSalesTaxes GetUnitSalesTaxes(OrderLine OrderLine)
        {
            return new SalesTaxCalculator(CustomerPrices).GetUnitSalesTaxes(shipDate, OrderLine);
        }

        public UnitSalesTaxes GetUnitSalesTaxes(int itemNid, int altPackFamilyNid, decimal unitPriceLessDisc, bool isSample,
            int? promoSectionNid, bool isAdditionalFee, bool isDicountOnly)
        {
            return new SalesTaxCalculator(CustomerPrices).GetUnitSalesTaxes(shipDate, itemNid, altPackFamilyNid,
                unitPriceLessDisc, isSample, promoSectionNid, isAdditionalFee, isDicountOnly);
        }
        
        /// <summary>
        /// Works out the net per-unit price before asking for taxes. Per-unit discount, additional
        /// fees and the CMA, CTM and CCF amounts (null counts as 0) are multiplied by quantity and
        /// subtracted from the line total, then divided back by quantity. Example: qty 10,
        /// UnitPrice 12.00, UnitDisc 1.00, fees 0.50, CMA 0.10, CCF 0.20 gives 10 + 5 + 3 = 18 to
        /// subtract from 120, so the unit price is 10.20.
        /// </summary>
        public DetailedUnitSalesTaxes GetDetailedUnitSalesTaxes(OrderLine orderLine, decimal additionalFees)
        {


            decimal lineDifference = orderLine.QtyShipped * orderLine.UnitDisc;
                decimal additionalFeeDifference = orderLine.QtyShipped * additionalFees;
            decimal depositDifference = ((orderLine.CMAOnAmt ?? 0m) +
                                                            (orderLine.CTMOnAmt ?? 0m) +
                                                            (orderLine.CCFOnAmt ?? 0m))
                                                           * orderLine.QtyShipped;

               decimal combinedDifference = lineDifference + additionalFeeDifference + depositDifference;

                decimal UnitCost = orderLine.UnitPrice * orderLine.QtyShipped;

                // A zero quantity gives a price of 0 instead of a division by zero.
                decimal unitPrice = orderLine.QtyShipped == 0 ? 0m : (UnitCost - combinedDifference) / orderLine.QtyShipped;

            DetailedUnitSalesTaxes taxes = GetDetailedUnitSalesTaxes(orderLine.ItemNid, orderLine.AltPackFamilyNid, unitPrice);

                return taxes;
        } 

        private DetailedUnitSalesTaxes GetDetailedUnitSalesTaxes(int itemNid, int altPackFamilyNid, decimal unitPriceLessDisc)
        {
            // Detailed taxes always treat the line as a normal sold item: not a sample, no promo
            // section, not an additional fee and not discount-only.
            return new SalesTaxCalculator(CustomerPrices).GetDetailedUnitSalesTaxes(shipDate, itemNid, altPackFamilyNid, unitPriceLessDisc, false, null, false, false);
        }

        #endregion

        public int SlsEmpNid
        {
            get { return CustomerPrices.SlsEmpNid; }
            set
            {
                // Writes to CustomerPrices only when the value actually changes.
                if (value == CustomerPrices.SlsEmpNid)
                {
                    return;
                }

                CustomerPrices.SlsEmpNid = value;
            }
        }

        public int ShipFromWhseNid
        {
            // The shipping warehouse lives in the frontline price calculator, so Reset's new
            // calculator starts without the value set on the previous one.
            get { return frontlinePriceCalculator.ShipFromWhseNid; }
            set
            {
                if (value == frontlinePriceCalculator.ShipFromWhseNid)
                {
                    return;
                }
                frontlinePriceCalculator.ShipFromWhseNid = value;
            }
        }

        /// <summary>
        /// Spreads the customer to CustomerPrices and to all four calculators. Each target is
        /// compared separately, so a calculator that is out of step is still updated even when
        /// CustomerPrices already holds the value.
        /// </summary>
        public int CusNid
        {
            get { return CustomerPrices.CusNid; }
            set
            {
                if (value != CustomerPrices.CusNid)
                {
                    CustomerPrices.CusNid = value;
                    // Cached last-sell-in data belongs to the previous customer, so it is cleared
                    // only when the customer actually changes.
                    LastSellInsByItem = new Dictionary<int, ReturnPriceCalculator.LastSellIns>();
                }

                if (value != authorizedItemsCalculator.CusNid)
                {
                    authorizedItemsCalculator.CusNid = value;
                }

                if (value != frontlinePriceCalculator.CusNid)
                {
                    frontlinePriceCalculator.CusNid = value;
                }

                if (value != discountCalculator.CusNid)
                {
                    discountCalculator.CusNid = value;
                }

                if (value != allocationsCalculator.CusNid)
                {
                    allocationsCalculator.CusNid = value;
                }
            }
        }

        public ShortDate ShipDate
        {
            get { return shipDate; }
            set
            {
                // The earliest date is lowered before the equality check, so it is tracked even
                // when the ship date itself does not change. Example: earliest is the 10th and the
                // date set is the 8th, so earliest becomes the 8th.
                if (value < CustomerPrices.EarliestShipOrPromoDate)
                {
                    CustomerPrices.EarliestShipOrPromoDate = value;
                }

                if (value == shipDate)
                {
                    return;
                }

                shipDate = value;
            }
        }

        public ShortDate PromoDate
        {
            // Until a promo date is set, promotions are evaluated on the ship date.
            get { return promoDate == ShortDate.MinValue ? ShipDate : promoDate; }
            set
            {
                // The discount calculator is updated before the local field. This also happens
                // when the value equals the local field, so a discount calculator replaced by
                // ResetDiscountCalculatorForTelsell can be brought back in step.
                if (value != discountCalculator.PromoDate)
                {
                    discountCalculator.PromoDate = value;
                }

                // Same earliest-date tracking as ShipDate, so CustomerPrices covers both the promo
                // and the ship date range.
                if (value < CustomerPrices.EarliestShipOrPromoDate)
                {
                    CustomerPrices.EarliestShipOrPromoDate = value;
                }

                if (value == promoDate)
                {
                    return;
                }

                promoDate = value;
            }
        }

        /// <summary>
        /// The percentage is divided by 100m so the arithmetic stays in decimal; integer division
        /// would turn 3/100 into 0. Example: 250.00 at 3 percent gives 7.50, and the result is
        /// rounded to two places by Round2.
        /// </summary>
        public decimal GetOffInvoiceDiscountAmount(decimal totalNetPlusDeposit, int offInvoiceDiscountPct)
		{
            return Numbers.Round2(totalNetPlusDeposit * (offInvoiceDiscountPct / 100m) );
		}

        public int NumberOfDecimalsInLineItemPrices { get { return CustomerPrices.NumberOfDecimalsInLineItemPrices; } }

        public bool UseQtyOrderedForPricingAndPromos { get { return CustomerPrices.UseQtyOrderedForPricingAndPromos; } }

        public bool IsBeerWinePluginInstalled { get { return CustomerPrices.IsBeerWinePluginInstalled; } }

        public bool IsAllocationPluginInstalled { get { return CustomerPrices.IsAllocationPluginInstalled; } }

        #region ExposeCustomerPrices

        public List<PromoSection> GetPromoSections()
        {
            return CustomerPrices.GetPromoSections(shipDate);
        }

        public CaseQty GetCaseQty(int itemNid, int qty)
        {
            return CustomerPrices.GetCaseQty(itemNid, qty);
        }

        public decimal RoundLineItemPrice(decimal amount)
        {
            return CustomerPrices.RoundLineItemPrice(amount);
        }

        public AltPackConversion GetAltPackConversion(int itemNid)
        {
            return CustomerPrices.GetAltPackConversion(itemNid);
        }

        public bool GetTaxRateIsRatePerGallon(int itemNid)
        {
            return CustomerPrices.GetTaxRateIsRatePerGallon(itemNid);
        }

        public bool GetTaxRateIsRatePerLiter(int itemNid)
        {
            return CustomerPrices.GetTaxRateIsRatePerLiter(itemNid);
        }

        public bool GetTaxRateIsPct(int itemNid)
        {
            return CustomerPrices.GetTaxRateIsPct(itemNid);
        }

        public TaxRate GetTaxRates(int itemNid)
        {
            return CustomerPrices.GetTaxRates(itemNid);
        }

        public decimal GetTaxRate(int itemNid)
        {
            return CustomerPrices.GetTaxRate(itemNid, shipDate);
        }

        public decimal? GetSpecialPrice(int itemNid)
        {
            return CustomerPrices.GetSpecialPrice(itemNid, shipDate);
        }

        public BeverageTaxRate GetExciseTaxRate(int itemNid)
        {
            return CustomerPrices.GetExciseTaxRate(itemNid, shipDate);
        }

        public CachedCustomer CachedCustomer { get { return CustomerPrices.CachedCustomer; } }

        #endregion

        #region AutohorizedItemsCalculator

        public static string GetSellStatusMessage(AuthorizedItemStatus sellStatus)
        {
            return AuthorizedItemsCalculator.GetSellStatusMessage(sellStatus);
        }

        public AuthorizedItemStatus GetSellStatus(int itemNid)
        {
            // Uses the cached customer's warehouse and the current shipDate. The liquor license
            // check follows the instance setting held by the calculator.
            return authorizedItemsCalculator.GetSellStatus(_databaseCache, CustomerPrices.CachedCustomer.WhseNid, itemNid, shipDate);
        }

        /// <summary>
        /// The parameter hides the property of the same name, so this call applies the caller's
        /// flag instead of the instance setting and goes to the core check with the item's cached
        /// info.
        /// </summary>
        public AuthorizedItemStatus GetSellStatus(int itemNid, bool CheckLiquorLicenseAndPermitRestrictions)
        {
            return authorizedItemsCalculator.GetSellStatusCore(_databaseCache, CustomerPrices.CachedCustomer.WhseNid, _databaseCache.GetItemInfo(itemNid), shipDate, CheckLiquorLicenseAndPermitRestrictions);
        }

        #endregion

        #region Allocations Calculator

        /// <summary>
        /// Also chooses which order OneStopTriggers totals are derived for in the TriggerQtys
        /// setter and in GetFrontlinePriceDetail.
        /// </summary>
        public int OrderNumberForAllocationsCalculator
        {
            get { return allocationsCalculator.CurrentOrderNumber; }
            set { allocationsCalculator.CurrentOrderNumber = value; }
        }

        public ItemAllocation GetCustomerItemAllocation(int itemNid)
        {
            // This overload checks allocation against the current shipDate. The next overload lets
            // the caller pass another expected date.
            return allocationsCalculator.GetCustomerItemAllocation(itemNid, shipDate);
        }

        public ItemAllocation GetCustomerItemAllocation(int itemNid, ShortDate expectedShipDate)
        {
            return allocationsCalculator.GetCustomerItemAllocation(itemNid, expectedShipDate);
        }

        public IEnumerable<ItemAllocation> GetCustomerAltPackFamilyAllocation(int altPackFamilyNid)
        {
            return allocationsCalculator.GetCustomerAltPackFamilyAllocation(altPackFamilyNid, shipDate);
        }

        public IEnumerable<ItemAllocation> GetCustomerAltPackFamilyAllocation(int altPackFamilyNid, ShortDate expectedShipDate)
        {
            return allocationsCalculator.GetCustomerAltPackFamilyAllocation(altPackFamilyNid, expectedShipDate);
        }

        public ItemAllocation GetUnsafeCustomerItemAllocation(int itemNid)
        {
            return allocationsCalculator.GetUnsafeCustomerItemAllocation(itemNid);
        }

        #endregion

        #region Product Sets

        public bool ProductSetContainsAltPackFamilyNid(int ProductSetNid, int AltPackFamilyNid)
        {
            return ProductSetCache.ProductSetContainsAltPackFamilyNid(_databaseCache, ProductSetNid, AltPackFamilyNid);
        }

        #endregion

        #region FrontlinePriceCalculator

        public decimal? GetUnitPrice(int itemNid)
        {
            // Frontline prices are looked up on PromoDate, which falls back to ShipDate, not
            // directly on the ship date.
            return frontlinePriceCalculator.GetPrice(itemNid, PromoDate);
        }

        public decimal? GetCustomerSpecificUnitPrice(int itemNid, bool includeSpecialPricing)
        {
            // The third argument is always true here. Only the special-pricing flag is left to the
            // caller.
            return frontlinePriceCalculator.GetCustomerSpecificUnitPrice(itemNid, PromoDate, true, includeSpecialPricing);
        }

        public decimal GetUnitCost(int whseNid, int itemNid)
        {
            // Cost of goods is taken for the given warehouse on the current shipDate, not on
            // PromoDate.
            return _databaseCache.GetItemCogs(whseNid, itemNid, shipDate);
        }

        public BeverageTaxRate GetUnitExciseTax(int itemNid)
        {
            // An excise rate is returned only when the database takes excise from the beverage tax
            // or the customer raises unit cost by excise tax. Otherwise BeverageTaxRate.Zero is
            // returned.
            if (_databaseCache.GetExciseTaxFromBeverageTax || CustomerPrices.CachedCustomer.IncreaseOrderUnitCostByExciseTax)
            {
                return CustomerPrices.GetExciseTaxRate(itemNid, shipDate);
            }

            return BeverageTaxRate.Zero;
        }

        public FrontlinePriceDetail GetFrontlinePriceDetail(int itemNid)
        {
            // Totals are derived again from the stored per-order list instead of using
            // _totalTriggerQtys or temporary preview quantities, and the detail is built for
            // shipDate.
            TriggerQtys triggerQtys = sollevik.PricingLogic.TriggerQtys.OneStopTriggers.GetTotalTriggerQtys(this.OrderNumberForAllocationsCalculator, _triggerQtys);
            return FrontlinePriceDetail.GetFrontlinePriceDetail(this.CustomerPrices, triggerQtys,  this.ShipFromWhseNid,  itemNid, shipDate);
        }

        #endregion

        #region SplitCaseCharge

        public decimal? GetUnitSplitCaseCharge(int itemNid, decimal unitPrice, DateTime SalesHistoryDate)
        {
            // Returns null when no split case charge applies. Callers treat null as 0.
            return SplitCaseChargeCalculator.GetApplicableSplitCaseCharge(_databaseCache, itemNid, unitPrice, SalesHistoryDate);
        }

        #endregion

        #region DiscountCalculator

        internal bool FindPromoInfoForProductReturn(ePromoPlan promoPlan, int itemNid, decimal unitPrice, decimal unitDisc, int nbrPriceDecimals, out int promoNid,
            out decimal rebateAmount)
        {
            return discountCalculator.FindPromoInfoForProductReturn(promoPlan, itemNid, unitPrice, unitDisc, nbrPriceDecimals, out promoNid, out rebateAmount);
        }

        #endregion

        #region Wholesaler code

        /// <summary>
        /// Builds a wholesaler price in steps: cost, then excise if enabled for in-state or
        /// out-of-state sales, then per-case markup times the item's alt-pack conversion, then
        /// percentage markup on the running total, then rounding. Example: cost 20.00, state plus
        /// city excise 1.50, per-case markup 2.00 with a conversion of 1, and 10 percent markup
        /// gives 23.50 × 1.10 = 25.85.
        /// </summary>
        public decimal GetWholesalerPrice(int HostWhseNid, DateTime ShipDate, int ItemNid, bool IsInState)
        {
            // Cost uses the cached shipDate, while the ShipDate parameter is used only for the
            // excise lookup below.
            decimal price = _databaseCache.GetCostForWholesalerPrice(HostWhseNid, ItemNid, this.shipDate);
            if ((IsInState && _databaseCache.ApplyWholesalerInStateExciseTax) ||
                (!IsInState && _databaseCache.ApplyWholesalerOutOfStateExciseTax))
            {
                var item = CustomerPrices.GetExciseTaxRate(ItemNid, (ShortDate)ShipDate);
                price += item.StateTaxRate + item.CityTaxRate;
            }
            price += _databaseCache.PerCaseWholesalerMarkup* (decimal)GetAltPackConversion(ItemNid);
            // The percentage applies after the excise and per-case markup have been added, so it
            // also marks those up.
            price += price*(_databaseCache.PercentageWholesalerMarkup/100m);

            return CustomerPrices.RoundLineItemPrice(price);
        }

        #endregion

        #region code called from OrderCalculator

        // ComputeDiscounts requires unit price and total amount, so should be called after ComputeFrontlinePrices

        internal void ComputeDiscounts(OrderLine[] linesToDiscount, List<FreebieNeedingNewOrderLine> freebiesNeedingNewOrderLines)
        {
            // Wholesaler customers skip all discounting when supplier cost is the wholesaler
            // price. Lines with a manual discount keep their discount data in that case.
            bool shouldWholesalerPriceBeSimplifed = _databaseCache.SupplierCostIsWholesalerPrice && CachedCustomer.IsWholesaler;
            if (shouldWholesalerPriceBeSimplifed)
            {
                // if SupplierCost is wholesaler price, and the customer is a wholesaler, there are no discounts
                foreach (var orderLine in linesToDiscount.Where(x => !x.IsManualDiscount))
                {
                    orderLine.ClearPromoData();
                }

                return;
            }

            discountCalculator.ComputeDiscounts(linesToDiscount, _databaseCache.NumberOfDecimalsInLineItemPrices, freebiesNeedingNewOrderLines);
        }

        /// <summary>
        /// Sets each line's unit price to the frontline or wholesaler price plus any split case
        /// charge, which is also passed on as its own amount. Lines with no item, a manual price,
        /// or an empty or dunnage item are left untouched in both paths.
        /// </summary>
        internal void ComputeFrontlinePrices(int HostWhseNid, ShortDate SalesHistoryDate, ICollection<OrderLine> linesToPrice)
        {
            var shouldWholesalerPriceBeSimplifed = CachedCustomer.IsWholesaler && _databaseCache.SupplierCostIsWholesalerPrice;
            if (shouldWholesalerPriceBeSimplifed)
            {
                // In-state status depends only on the warehouse and the customer, so it is looked
                // up once for all lines.
                bool IsInState = _databaseCache.IsInStateSale(HostWhseNid, CusNid);

                foreach (var orderLine in linesToPrice)
                {
                    if (orderLine.ItemNid == 0 || orderLine.IsManualPrice)
                    {
                        continue;
                    }

                    CachedItem itemInfo = _databaseCache.GetItemInfo(orderLine.ItemNid);
                    if (itemInfo.IsEmpty || itemInfo.IsDunnage)
                    {
                        continue;
                    }

                    decimal unitPrice = GetWholesalerPrice(HostWhseNid, ShipDate, orderLine.ItemNid, IsInState);
                    // In the wholesaler path the split case charge is checked for every item. The
                    // standard path below checks it only for alt packs that are a fraction of the
                    // primary pack.
                    decimal? unitSplitCaseCharge = GetUnitSplitCaseCharge(orderLine.ItemNid, unitPrice, SalesHistoryDate);
                    decimal unitSplitCaseChargeZer0 = unitSplitCaseCharge.HasValue ? unitSplitCaseCharge.Value : 0m;
                    orderLine.SetUnitPrice(unitPrice + unitSplitCaseChargeZer0, unitSplitCaseChargeZer0, false, false);
                }

                return;
            }

            foreach (var orderLine in linesToPrice)
            {
                if (orderLine.ItemNid == 0 || orderLine.IsManualPrice)
                {
                    continue;
                }

                var itemInfo = _databaseCache.GetItemInfo(orderLine.ItemNid);
                if (itemInfo.IsEmpty || itemInfo.IsDunnage)
                {
                    continue;
                }

                decimal? finalPrice = GetUnitPrice(orderLine.ItemNid);
                if (finalPrice == null)
                {
                    // don't want to stop other lines from being priced or lose the line item when pricing,
                    // (since it still needs to be shown so that the proper action can be taken)
                    // so clear the price here. During validation the item will be flagged.
                    orderLine.SetUnitPrice(0, 0, true, false);
                    continue;
                }

                decimal unitSplitCaseCharge = 0;
                // Only fractional alt packs can carry a split case charge here. Example: a price
                // of 10.00 and a charge of 0.50 store 10.50 as the unit price and 0.50 as the
                // charge.
                if (itemInfo.AltPackIsFractionOfPrimaryPack)
                {
                    var x = GetUnitSplitCaseCharge(orderLine.ItemNid, finalPrice.Value, SalesHistoryDate);
                    unitSplitCaseCharge =  x.HasValue ? x.GetValueOrDefault() : 0m;
                }

                orderLine.SetUnitPrice(finalPrice.Value + unitSplitCaseCharge, unitSplitCaseCharge, false, false);
            }
        }

        /// <summary>
        /// Returns the container lines an order needs. Eligible lines are grouped by their item's
        /// container, and shipped and returned quantities are summed separately, so one container
        /// can yield one positive and one negative line. Example: lines of 5, 3 and -2 for one
        /// container yield 8 and -2. The method runs lazily, only when the result is enumerated.
        /// </summary>
        internal IEnumerable<DunnageKegOrEmptyNeedingNewOrderLine> GetAutoEmptiesAndDunnage(IEnumerable<OrderLine> linesToCollectFrom)
        {
            // key is container nid, not dunnage nid
            var groupedByContainerNid = linesToCollectFrom.Where(x => !x.IsDunnage && !x.IsEmpty &&
                !x.IsDiscountOnlyLine && !x.AutoFreeGoodsLine).GroupBy(x => _databaseCache.GetItemInfo(x.ItemNid).ContainerNid);
            // Containers are keyed by RecNid. A non-zero container nid that is missing from this
            // dictionary makes the indexer below throw.
            var itemContainers = _databaseCache.GetContainers().ToDictionary(x => x.RecNid);
            foreach (var groupedForAContainer in groupedByContainerNid)
            {
                // A key of 0 means the item has no container.
                if (groupedForAContainer.Key == 0)
                {
                    continue;
                }

                var container = itemContainers[groupedForAContainer.Key];

                // A container without an associated item has nothing to add as a line.
                if (container.ContainerItemNid == 0)
                {
                    continue;
                }

                // Every case needs a new tray, so the quantity is not rounded down.
                int totalOrderdIncludingCases = groupedForAContainer.Where(x => x.QtyShipped > 0).Sum(x => x.QtyShipped);
                // A zero total, for example when every line has quantity 0, produces no line.
                if (totalOrderdIncludingCases != 0)
                {
                    yield return new DunnageKegOrEmptyNeedingNewOrderLine() { ItemNid = container.ContainerItemNid, QtyNeeded = totalOrderdIncludingCases };
                }

                // item returns give back their containers
                int totalReturnsIncludingCases = groupedForAContainer.Where(x => x.QtyShipped < 0).Sum(x => x.QtyShipped);
                if (totalReturnsIncludingCases != 0)
                {
                    yield return new DunnageKegOrEmptyNeedingNewOrderLine() { ItemNid = container.ContainerItemNid, QtyNeeded = totalReturnsIncludingCases };
                }
            }
        }

        internal void ComputeDepositsAndCRV(IEnumerable<OrderLine> lines)
        {
            foreach (var ln in lines)
            {
                ComputeDepositsAndCRV(ln);
            }
        }

        /// <summary>
        /// Copies the computed deposits, credits and CRV onto the line. Lines with no item, a
        /// manual deposit, or only a discount are left unchanged. The order type comes from the
        /// line's parent order.
        /// </summary>
        internal void ComputeDepositsAndCRV(OrderLine ln)
        {
            if (ln.ItemNid == 0 || ln.IsManualDeposit || ln.IsDiscountOnlyLine)
            {
                return;
            }

            var deposits = GetItemDepositsAndCRV(ln.ItemNid, ln.Parent.OrderTypeNid);
            ln.BagCredit = deposits.BagCredit;
            ln.StatePickupCredit = deposits.StatePickupCredit;
            ln.CarrierDeposit = deposits.CarrierDeposit;
            ln.UnitDeposit = deposits.UnitDeposit;
            ln.CrvContainerTypeNid = deposits.CrvContainerTypeNid;
            ln.UnitCRV = deposits.UnitCRV;
        }

        /// <summary>
        /// Works out per-unit deposits, credits and CRV for one item. Non-keg empties and dunnage
        /// take their deposit from a customer price, a supplier deposit, the container, or the
        /// item, tried in that order. Other items and kegs take container credits, a customer price
        /// or the computed bottle/can deposit, CRV and any warehouse keg deposit. Customer options
        /// then clear values at the end.
        /// </summary>
        public ItemDeposits GetItemDepositsAndCRV(int ItemNid, int OrderTypeNid)
        {
            CachedItem cachedItem = _databaseCache.GetItemInfo(ItemNid);

            if (CachedCustomer.DoNotChargeDunnageDeposits && cachedItem.IsDunnage)
            {
                // A default ItemDeposits is returned, whose ItemNid is not set.
                return new ItemDeposits();
            }

            decimal BottleOrCanDeposit = 0m, CarrierDeposit = 0m, BagCredit = 0m, StatePickupCredit = 0m, UnitCRV = 0m;
            int CrvContainerTypeNid = 0;

            // empty or dunnage kegs are handled like regular items
            if ((cachedItem.IsEmpty || cachedItem.IsDunnage) && !cachedItem.IsKeg)
            {
                // This lookup includes special pricing. The branch for regular items below
                // excludes it.
                decimal? unitPrice = GetCustomerSpecificUnitPrice(ItemNid, true);
                if (unitPrice.HasValue)
                {
                    BottleOrCanDeposit = unitPrice.Value;
                    if (cachedItem.ContainerNid != 0)
                    {
                        CachedContainer container = CustomerPrices.CachedContainers[cachedItem.ContainerNid];
                        BagCredit = CachedCustomer.UseSecondaryContainerDeposits ? container.BagCredit2 : container.BagCredit;
                        StatePickupCredit = CachedCustomer.UseSecondaryContainerDeposits ? container.StatePickupCredit2 : container.StatePickupCredit;
                        // CarrierDeposit is not charged here
                    }
                }
                else if (CachedCustomer.ChargeOnlySupplierDeposits)
                {
                    BottleOrCanDeposit = cachedItem.SupplierDeposit;
                }
                else if (cachedItem.ContainerNid != 0)
                {
                    CachedContainer container = CustomerPrices.CachedContainers[cachedItem.ContainerNid];
                    if (!CachedCustomer.DoNotChargeCarrierDeposits)
                    {
                        CarrierDeposit = CachedCustomer.UseSecondaryContainerDeposits ? container.CarrierDeposit2 : container.CarrierDeposit;
                    }
                    BagCredit = CachedCustomer.UseSecondaryContainerDeposits ? container.BagCredit2 : container.BagCredit;
                    StatePickupCredit = CachedCustomer.UseSecondaryContainerDeposits ? container.StatePickupCredit2 : container.StatePickupCredit;

                    BottleOrCanDeposit = GetBottleOrCanDeposit(cachedItem);
                }
                else
                {
                    BottleOrCanDeposit = cachedItem.Deposit;
                }
            }
            else
            {
                if (cachedItem.ContainerNid != 0)
                {
                    CachedContainer container = CustomerPrices.CachedContainers[cachedItem.ContainerNid];
                    BagCredit = CachedCustomer.UseSecondaryContainerDeposits ? container.BagCredit2 : container.BagCredit;
                    StatePickupCredit = CachedCustomer.UseSecondaryContainerDeposits ? container.StatePickupCredit2 : container.StatePickupCredit;
                    // A container that has its own container item gets no carrier deposit, because
                    // that item is added as a separate line by GetAutoEmptiesAndDunnage.
                    if (container.ContainerItemNid == 0 && !CachedCustomer.DoNotChargeCarrierDeposits)
                    {
                        CarrierDeposit = CachedCustomer.UseSecondaryContainerDeposits ? container.CarrierDeposit2 : container.CarrierDeposit;
                    }
                    else
                    {
                        CarrierDeposit = 0m;
                    }
                } 
                else
                {
                    BagCredit = 0m;
                    StatePickupCredit = 0m;
                    CarrierDeposit = 0m;
                }

                decimal? unitPrice = GetCustomerSpecificUnitPrice(ItemNid, false);
                if (unitPrice.HasValue) 
                {
                    BottleOrCanDeposit = unitPrice.Value;
                } 
                else 
                {
                    BottleOrCanDeposit = GetBottleOrCanDeposit(cachedItem);
                }

                // CRV is charged only with the California tax plugin and a CRV container type, and
                // it is rounded to two places.
                if (this._databaseCache.IsCaliforniaTaxPluginInstalled  && cachedItem.CrvContainerTypeNid != 0) 
                {
                    UnitCRV = Numbers.Round2(_databaseCache.GetItemCRV(CachedCustomer, cachedItem, OrderTypeNid));
                    CrvContainerTypeNid = cachedItem.CrvContainerTypeNid;
                } 
                else 
                {
                    UnitCRV = 0;
                    CrvContainerTypeNid = 0;
                }

                if (cachedItem.IsKeg)
                {
                    // a warehouse keg deposit, where set, overrides the regular keg deposit logic
                    decimal? whseKegDeposit = _databaseCache.GetWarehouseKegDeposit(CachedCustomer.WhseNid);
                    // When set, the warehouse keg deposit replaces whatever deposit was found
                    // above.
                    if (whseKegDeposit.HasValue)
                    {
                        BottleOrCanDeposit = whseKegDeposit.Value;
                    }
                }
            }

            if (CachedCustomer.DoNotChargeDeposits)
            {
                // Deposits and credits are cleared, but UnitCRV and CrvContainerTypeNid are kept.
                CarrierDeposit = 0m;
                BottleOrCanDeposit = 0m;
                BagCredit = 0m;
                StatePickupCredit = 0m;
            }
            // there are certain Supplier Cost is Wholesaler Price rules.
            else if (CachedCustomer.IsWholesaler)
            {
                bool shouldWholesalerPriceBeSimplifed = _databaseCache.SupplierCostIsWholesalerPrice;
                if (shouldWholesalerPriceBeSimplifed)
                {
                    // For wholesalers under this rule, credits and CRV are cleared while
                    // bottle/can and carrier deposits are kept.
                    BagCredit = 0;
                    StatePickupCredit = 0;
                    UnitCRV = 0;
                    CrvContainerTypeNid = 0;
                }
            }

            return new ItemDeposits() { ItemNid = ItemNid, BottleOrCanDeposit = BottleOrCanDeposit, CarrierDeposit = CarrierDeposit,
            BagCredit = BagCredit, StatePickupCredit = StatePickupCredit, UnitCRV = UnitCRV, CrvContainerTypeNid = CrvContainerTypeNid };
        }

        /// <summary>
        /// Customers limited to supplier deposits get 0 unless the item's deposit comes from the
        /// supplier. When the item has no deposit and its case count is not 1, the alt-pack
        /// family's deposit is scaled. Example: a count of 4 with a family deposit of 2.40 gives
        /// 0.60 for a fraction of the pack. A count of 2 with 1.20 gives 2.40 for a multiple.
        /// </summary>
        private decimal GetBottleOrCanDeposit(CachedItem ItemInfo)
        {
            if (CachedCustomer.ChargeOnlySupplierDeposits && !ItemInfo.DepositIsSupplierOriginated)
            {
                return 0m;
            }

            decimal BottleOrCanDeposit = CachedCustomer.ChargeOnlySupplierDeposits ? ItemInfo.SupplierDeposit : ItemInfo.Deposit ;
            if (BottleOrCanDeposit == 0 && ItemInfo.AltPackCasecount != 1)
            {
                CachedItem info = _databaseCache.GetItemInfo(ItemInfo.AltPackFamilyNid);
                BottleOrCanDeposit = CachedCustomer.ChargeOnlySupplierDeposits ? info.SupplierDeposit : info.Deposit;
                if (ItemInfo.AltPackIsFractionOfPrimaryPack)
                {
                    // The division goes through MoneyX before it is converted back to decimal.
                    BottleOrCanDeposit = (decimal)new MoneyX(BottleOrCanDeposit / ItemInfo.AltPackCasecount);
                }
                else
                {
                    BottleOrCanDeposit *= ItemInfo.AltPackCasecount;
                }
            }
            return BottleOrCanDeposit;
        }

        #endregion

        /// <summary>
        /// Comes from the current discount calculator, so its contents reflect the last
        /// ComputeDiscounts run on it.
        /// </summary>
        internal ICollection<UnusedFreebie> UnusedFreebies { get { return discountCalculator.UnusedFreebies; } }

        #region code extracted from DiscountCalculator #1

        internal decimal GetUnitRebate(int itemNid, int promoSectionNid)
        {
            return discountCalculator.GetUnitRebate(itemNid, promoSectionNid);
        }

        #endregion

        #region ProductSelectionForm

        internal DiscountPromoSection[] GetItemPromoSections(int itemNid)
        {
            // Sections are found using both PromoDate and shipDate, and the result is copied into
            // an array.
            return discountCalculator.GetItemPromoSections(itemNid, PromoDate, shipDate).ToArray();
        }

        #endregion

        #region PromoForm

        internal PromoInfo[] GetPromoInfo(int itemNid, int protectedPromoSectionNid)
        {
            // The protected section nid is passed through unchanged, and the lookup uses the same
            // two dates as the other discount queries.
            return discountCalculator.GetPromoInfo(itemNid, protectedPromoSectionNid, PromoDate, shipDate);
        }

        internal bool HasPossibleDiscountOrIsTriggerItem(int itemNid)
        {
            return discountCalculator.HasPossibleDiscountOrIsTriggerItem(itemNid, PromoDate, shipDate);
        }

        #endregion

        public bool HasPossibleDiscount(int itemNid)
        {
            return discountCalculator.HasPossibleDiscount(itemNid, PromoDate, shipDate);
        }

        internal bool IsTriggerItem(int itemNid)
        {
            return discountCalculator.IsTriggerItem(itemNid, PromoDate, shipDate);
        }

        /// <summary>
        /// Lists items that have a discount for the current PromoDate and shipDate.
        /// </summary>
        internal IEnumerable<int> GetItemNidsWithDiscounts()
        {
            return discountCalculator.GetItemNidsWithDiscounts(PromoDate, shipDate);
        }

        public DeliveryChargeRule GetDeliveryChargeRule(int deliveryChargeNid)
        {
            return CustomerPrices.GetDeliveryChargeRule(deliveryChargeNid);
        }

        public IEnumerable<DiscountPromoSection> GetAllActiveDiscountPromoSections()
        {
            return discountCalculator.GetAllActiveDiscountPromoSections();
        }

        /// <summary>
        /// Static, so it needs no cache instance. The section nids are copied into a list before
        /// the lookup.
        /// </summary>
        public static IEnumerable<PromoSection> GetPromoSections(IDatabaseCache databaseCache, IEnumerable<int> promoSectionNids, RecNidSet itemNidSet)
        {
            return PromoSections.GetPromoSections(databaseCache, promoSectionNids.ToList(), itemNidSet);
        }
    }
}
