/*
 * Holds per-customer caches of pricing, tax, permit, price sheet and promotion data loaded from an
 * IDatabaseCache, for whichever customer CusNid currently names. Most caches are built lazily on
 * first access. They are rebuilt when the customer's pricing parent, warehouse or tax area no
 * longer matches, or when EarliestShipOrPromoDate moves earlier than the date a cache was built
 * for; a later date reuses the cache. Setting CusNid clears only the customer permits, and the
 * other caches compare their keys through CachedCustomer each time they are read.
 * AllPriceSheetHeaders depends on the three price sheet link caches being refreshed first, and
 * GetPromoSections combines three separately cached inputs into a list cached per ship date.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace sollevik.PricingLogic
{
    class CustomerPrices
    {
        IDatabaseCache _databaseCache;
        public IDatabaseCache DatabaseCache { get { return _databaseCache; } }
        
        public int NumberOfDecimalsInLineItemPrices { get { return _databaseCache.NumberOfDecimalsInLineItemPrices; } }
        public bool UseQtyOrderedForPricingAndPromos { get { return _databaseCache.UseQtyOrderedForPricingAndPromos; } }
        public bool DoNotUseQtyOrderedForBuyXGetY { get { return _databaseCache.DoNotUseQtyOrderedForBuyXGetY; } }
        public bool IsBeerWinePluginInstalled { get { return _databaseCache.IsBeerWinePluginInstalled; } }
        public bool IsAllocationPluginInstalled { get { return _databaseCache.IsAllocationPluginInstalled; } }
        public bool IsCokePluginInstalled { get { return _databaseCache.IsCokePluginInstalled; } }

        public int SlsEmpNid { get; set; }

        /// <summary>
        /// Lower bound for the date-ranged caches: special prices and the three price sheet link
        /// sets are rebuilt when this is earlier than their stored EarliestShipDate. E.g. a cache
        /// built for day D is reused when this is D+2 but rebuilt when it is D-2. The constructor
        /// starts it at today.
        /// </summary>
        internal ShortDate EarliestShipOrPromoDate { get; set; }

        int cusNid;

        /// <summary>
        /// Customer records keyed by CusNid. Entries stay for the life of the instance and are
        /// filled by CachedCustomer on demand or in bulk by AddCachedCustomers.
        /// </summary>
        readonly IDictionary<int, CachedCustomer> _CachedCustomers = new Dictionary<int, CachedCustomer>();
        public int CusNid
        {
            get { return this.cusNid; }
            set
            {
                // Only a real change clears the customer permits, so assigning the same number
                // again keeps them. Other customer-dependent caches are not cleared here; they
                // compare keys through CachedCustomer when next read.
                if (this.cusNid != value)
                {
                    this.cusNid = value;
                    _CusPermits = null;
                }
            }
        }

        public int TerrNid
        {
            get
            {
                // Read from the database cache on every access rather than stored here.
                return DatabaseCache.GetCusTerritory(this.cusNid);
            }
        }

        /// <summary>
        /// Keyed by ship state, not by customer, so customers in the same state reuse one
        /// StateRecord.
        /// </summary>
        readonly IDictionary<string, StateRecord> _stateRecordsByRecKey = new Dictionary<string, StateRecord>();

        public StateRecord GetStateRecord() // e.g., to get MSRP flag
        {
            string shipState = DatabaseCache.GetCusShipState(this.CusNid);
            // A customer with no ship state gets null instead of a lookup.
            if (string.IsNullOrEmpty(shipState))
                return null;
            return _stateRecordsByRecKey.GetOrInitialize(shipState, () => DatabaseCache.GetStateRecord(shipState));
        }

        ProductSetCache _productSetCache;
        public ProductSetCache ProductSetCache
        {
            get
            {
                if (_productSetCache == null)
                    _productSetCache = new ProductSetCache();
                return _productSetCache;
            }
        }

        public CustomerPrices(IDatabaseCache databaseCache)
        {
            _databaseCache = databaseCache;
            EarliestShipOrPromoDate = (ShortDate)DateTime.Today;
        }

        CachedExciseTaxRates _cachedExciseTaxRates;
        /// <summary>
        /// Beverage tax, when enabled and nonzero, takes precedence. Otherwise a rate is produced
        /// only for customers flagged to raise order unit cost by excise tax, and all other
        /// customers get zero.
        /// </summary>
        public BeverageTaxRate GetExciseTaxRate(int itemNid, ShortDate Date)
        {
            if (_databaseCache.GetExciseTaxFromBeverageTax)
            {
                BeverageTaxRate result = _databaseCache.GetBeverageTax(this.cusNid, itemNid, Date);
                if (result != BeverageTaxRate.Zero)
                    return result;
            }

            if (this.CachedCustomer.IncreaseOrderUnitCostByExciseTax) // this is slow!
            {
                if (_cachedExciseTaxRates == null)
                    _cachedExciseTaxRates = new CachedExciseTaxRates(this.DatabaseCache);

                CachedItem item = DatabaseCache.GetItemInfo(itemNid);

                // An item that is its own alt-pack family is the primary pack and is looked up
                // directly by its excise tax class.
                if (itemNid == item.AltPackFamilyNid)
                    return _cachedExciseTaxRates[item.XTaxClassNid];

                // This is bad news for excise tax calcs, which are now always based on the item as ordered,
                // so if the ordered item is an alt-pack, this results in multiplying the tax by the casecount.
                BeverageTaxRate baseItemRate = GetExciseTaxRate(item.AltPackFamilyNid, Date);
                // A zero base rate stays zero whatever the pack size, so no scaling is done.
                if (baseItemRate.CityTaxRate == 0 && baseItemRate.StateTaxRate == 0)
                    return baseItemRate;

                if (item.AltPackCasecount == 1)
                    return baseItemRate;

                // Fractional packs divide the base rate by the case count and round to four
                // places: a state rate of 1.20 with a case count of 24 gives 0.05.
                if (item.AltPackIsFractionOfPrimaryPack)
                    return new BeverageTaxRate(Numbers.Round4(baseItemRate.StateTaxRate / (decimal)item.AltPackCasecount), Numbers.Round4(baseItemRate.CityTaxRate / (decimal)item.AltPackCasecount));

                // Otherwise the alt pack holds several primary packs and the rate is multiplied:
                // 0.10 with a case count of 6 gives 0.60.
                return new BeverageTaxRate(
                    baseItemRate.StateTaxRate * (decimal)item.AltPackCasecount,
                    baseItemRate.CityTaxRate * (decimal)item.AltPackCasecount);
            }
            return BeverageTaxRate.Zero;
        }

        SpecialPrices _specialPrices;
        internal SpecialPrices GetSpecialPrices()
        {
            // Special prices belong to the pricing parent, so customers sharing a parent share one
            // set. A rebuild happens when none is loaded, when the parent differs, or when
            // EarliestShipOrPromoDate has moved before the loaded range.
            if (_specialPrices == null ||
                EarliestShipOrPromoDate < _specialPrices.EarliestShipDate ||
                CachedCustomer.PricingParentNid != _specialPrices.CusNid)
                _specialPrices = new SpecialPrices(
                    CachedCustomer.PricingParentNid,
                    EarliestShipOrPromoDate,
                    _databaseCache.GetSpecialPrices(
                        CachedCustomer.PricingParentNid, EarliestShipOrPromoDate));
            return _specialPrices;
        }

        public decimal? GetSpecialPrice(int itemNid, ShortDate shipDate)
        {
            return GetSpecialPrices().GetSpecialPrice(itemNid, shipDate);
        }
        
        IPermit[] _Permits;
        public IPermit[] Permits
        {
            get
            {
                // All permits are loaded once and never refreshed, since they do not depend on the
                // customer.
                if (_Permits == null)
                    _Permits = _databaseCache.GetAllPermits();
                return _Permits;
            }
        }

        ICusPermit[] _CusPermits;
        public ICusPermit[] CusPermits
        {
            get
            {
                // Loaded for the current customer; the CusNid setter sets this back to null when
                // the customer changes.
                if (_CusPermits == null)
                    _CusPermits = _databaseCache.GetCusPermits(cusNid);
                return _CusPermits;
            }
        }

        bool PermitAppliesToItem(IPermit Permit, int AltPackFamilyNid)
        {
            // A permit with no items applies to none.
            if (Permit.ItemNids.Count == 0)
                return false;
            return Permit.ItemNids.Contains(AltPackFamilyNid); // already determined to be alt-pack family in _databaseCache.GetAllPermits
        }

        /// <summary>
        /// Finds the permit by number in Permits with a linear scan; an unknown permit number
        /// counts as not applying.
        /// </summary>
        bool PermitAppliesToItem(int PermitNid, int AltPackFamilyNid)
        {
            foreach (IPermit Permit in this.Permits)
                if (Permit.PermitNid == PermitNid)
                    return PermitAppliesToItem(Permit, AltPackFamilyNid);
            return false;
        }

        /// <summary>
        /// True when any permit lists the family, not only a permit the customer holds;
        /// GetCusPermits returns the ones the customer has.
        /// </summary>
        public bool ItemRequiresPermit(int AltPackFamilyNid)
        {
            foreach (IPermit Permit in this.Permits)
                if (PermitAppliesToItem(Permit, AltPackFamilyNid))
                    return true;
            return false;
        }

        public ICollection<ICusPermit> GetCusPermits(int AltPackFamilyNid)
        {
            // Sized for the case where every customer permit matches.
            List<ICusPermit> Result = new List<ICusPermit>(CusPermits.Length);
            foreach (var cusPermit in CusPermits)
                if (PermitAppliesToItem(cusPermit.PermitNid, AltPackFamilyNid))
                    Result.Add(cusPermit);
            return Result;
        }

        CachedTaxAreas _taxAreas;
        CachedTaxArea TaxArea
        {
            get
            {
                if (_taxAreas == null)
                    _taxAreas = new CachedTaxAreas(this.DatabaseCache);
                // The area is looked up on every access by the current customer's TaxAreaNid, so
                // it follows changes of customer, while the area cache itself is built only once.
                return _taxAreas[this.CachedCustomer.TaxAreaNid];
            }
        }

        public int GetTaxAreaNid()
        {
            return TaxArea.TaxAreaNid;
        }

        public decimal GetTaxRate(int itemNid, ShortDate shipDate)
        {
            return GetTaxRates(itemNid).GetTaxPct(shipDate);
        }

        public TaxRate GetTaxRates(int itemNid)
        {
            // The rate comes from the item's tax class within the customer's tax area; the three
            // GetTaxRateIs methods below read their flags from this same lookup.
            return TaxArea[DatabaseCache.GetItemInfo(itemNid).TaxClassNid];
        }

        public TaxRate GetTaxRateForTaxClassOrNull(int TaxClassNid)
        {
            // A customer without a tax area, or a request without a tax class, gets null instead
            // of a lookup.
            if (TaxArea.TaxAreaNid == 0)
                return null;
            if (TaxClassNid == 0)
                return null;
            return TaxArea[TaxClassNid];
        }

        public bool GetTaxRateIsPct(int itemNid)
        {
            return GetTaxRates(itemNid).IsPct;
        }

        public bool GetTaxRateIsRatePerGallon(int itemNid)
        {
            return GetTaxRates(itemNid).IsRatePerGallon;
        }

        public bool GetTaxRateIsRatePerLiter(int itemNid)
        {
            return GetTaxRates(itemNid).IsRatePerLiter;
        }

        CachedTaxSchedules _taxSchedules;
        public CachedTaxSchedules TaxSchedules
        {
            get
            {
                if (_taxSchedules == null)
                    _taxSchedules = new CachedTaxSchedules(this.DatabaseCache);
                return _taxSchedules;
            }
        }

        public CachedCustomer CachedCustomer
        {
            get
            {
                // Loads a customer on first use and keeps it; nothing here removes or refreshes an
                // entry.
                if (!_CachedCustomers.ContainsKey(cusNid))
                    _CachedCustomers[cusNid] = _databaseCache.GetCustomerInfo(cusNid);
                return _CachedCustomers[cusNid];
            }
        }

        public void AddCachedCustomers(IEnumerable<CachedCustomer> CachedCustomers)
        {
            // Preloads records so later CachedCustomer reads skip the database; an existing entry
            // with the same CusNid is replaced.
            foreach (CachedCustomer c in CachedCustomers)
                _CachedCustomers[c.CusNid] = c;
        }

        CachedBrands _cachedBrands;
        public CachedBrands CachedBrands
        {
            get
            {
                if (_cachedBrands == null)
                    _cachedBrands = new CachedBrands(this.DatabaseCache);
                return _cachedBrands;
            }
        }

        CachedContainers _cachedContainers;
        public CachedContainers CachedContainers
        {
            get
            {
                if (_cachedContainers == null)
                    _cachedContainers = new CachedContainers(this.DatabaseCache);
                return _cachedContainers;
            }
        }

        CachedAuthorizedItemLists _cachedAuthorizedItemLists;
        public CachedAuthorizedItemLists CachedAuthorizedItemList
        {
            get {
                if (_cachedAuthorizedItemLists == null)
                    _cachedAuthorizedItemLists = new CachedAuthorizedItemLists(this.DatabaseCache);
                return _cachedAuthorizedItemLists;
            }
        }
        
        WhsePriceSheetLinks whsePriceSheetLinks;
        public WhsePriceSheetLinks WhsePriceSheetLinks
        {
            get
            {
                // Warehouse links are keyed by the customer's warehouse. On rebuild the price
                // sheet headers are cleared so AllPriceSheetHeaders reloads them from the new
                // links.
                if (whsePriceSheetLinks == null ||
                    EarliestShipOrPromoDate < whsePriceSheetLinks.EarliestShipDate ||
                    this.CachedCustomer.WhseNid != whsePriceSheetLinks.WhseNid)
                {
                    _allPriceSheetHeaders = null;
                    whsePriceSheetLinks = new WhsePriceSheetLinks(
                        this.CachedCustomer.WhseNid,
                        EarliestShipOrPromoDate,
                        this.DatabaseCache);
                }
                return whsePriceSheetLinks;
            }
        }

        PriceRulePriceSheetLinks priceRulePriceSheetLinks;
        public PriceRulePriceSheetLinks PriceRulePriceSheetLinks
        {
            get
            {
                // Keyed by pricing parent, unlike the warehouse links.
                if (priceRulePriceSheetLinks == null ||
                    EarliestShipOrPromoDate < priceRulePriceSheetLinks.EarliestShipDate ||
                    this.CachedCustomer.PricingParentNid != priceRulePriceSheetLinks.CusNid)
                {
                    _allPriceSheetHeaders = null; // Just in case pricing parent changed...
                    priceRulePriceSheetLinks = new PriceRulePriceSheetLinks(
                        this.CachedCustomer.PricingParentNid,
                        EarliestShipOrPromoDate,
                        this.DatabaseCache);
                }
                return priceRulePriceSheetLinks;
            }
        }

        CustomerPriceSheetLinks customerPriceSheetLinks;
        public CustomerPriceSheetLinks CustomerPriceSheetLinks
        {
            get
            {
                if (customerPriceSheetLinks == null ||
                    EarliestShipOrPromoDate < customerPriceSheetLinks.EarliestShipDate ||
                    this.CachedCustomer.PricingParentNid != customerPriceSheetLinks.CusNid)
                {
                    _allPriceSheetHeaders = null; // Just in case pricing parent changed...
                    customerPriceSheetLinks = new CustomerPriceSheetLinks(
                        this.CachedCustomer.PricingParentNid,
                        EarliestShipOrPromoDate,
                        this.DatabaseCache);
                }
                return customerPriceSheetLinks;
            }
        }
        
        ICollection<int> GetRequiredPriceSheetNids()
        {
            // The set removes sheet numbers that repeat within or across the three sources.
            // Reading the three properties also refreshes them, and AllPriceSheetHeaders relies on
            // that.
            HashSet<int> result = new HashSet<int>();
            result.UnionWith(this.CustomerPriceSheetLinks.GetPriceSheetNids());
            result.UnionWith(this.PriceRulePriceSheetLinks.GetPriceSheetNids());
            result.UnionWith(this.WhsePriceSheetLinks.GetPriceSheetNids());
            return result;
        }

        PriceSheetHeaders _allPriceSheetHeaders;
        internal PriceSheetHeaders AllPriceSheetHeaders
        {
            get
            {
                // Rebuilds when a link property has cleared the headers, or when the customer or
                // warehouse differs from the one the headers were built for.
                if (_allPriceSheetHeaders == null || priceSheetHeadersCusNid != this.CachedCustomer.CusNid || priceSheetHeadersWhseNid != this.CachedCustomer.WhseNid)
                {
                    priceSheetHeadersCusNid = this.CachedCustomer.CusNid;
                    priceSheetHeadersWhseNid = this.CachedCustomer.WhseNid;

                    // This must come before the loops below. It reads the three link properties,
                    // which refresh the backing fields the loops read directly, and it may set
                    // _allPriceSheetHeaders to null, which is checked next.
                    ICollection<int> actualNids = GetRequiredPriceSheetNids();

                    if (_allPriceSheetHeaders == null)
                        _allPriceSheetHeaders = new PriceSheetHeaders(this.DatabaseCache);
                    // If the headers object survived, the numbers are added to that existing
                    // object rather than to a new one.
                    _allPriceSheetHeaders.AddPriceSheetNids(actualNids);
                    
                    // Each link asks its sheet for the link's price level, and links that may use
                    // automatic columns also ask for every automatic level.
                    foreach (var link in customerPriceSheetLinks.Links)
                    {
                        _allPriceSheetHeaders[link.PriceSheetNid].NeedPriceLevel(link.PriceLevel);
                        if (link.CanUseAutomaticColumns)
                            _allPriceSheetHeaders[link.PriceSheetNid].NeedAllAutoPriceLevels();
                    }
                    foreach (var link in priceRulePriceSheetLinks.Links)
                    {
                        _allPriceSheetHeaders[link.PriceSheetNid].NeedPriceLevel(link.PriceLevel);
                        if (link.CanUseAutomaticColumns)
                            _allPriceSheetHeaders[link.PriceSheetNid].NeedAllAutoPriceLevels();
                    }
                    foreach (var link in whsePriceSheetLinks.Links)
                    {
                        _allPriceSheetHeaders[link.PriceSheetNid].NeedPriceLevel(link.PriceLevel);
                        if (link.CanUseAutomaticColumns)
                            _allPriceSheetHeaders[link.PriceSheetNid].NeedAllAutoPriceLevels();
                    }
                    // Items are loaded once, after all three link sets have recorded which levels
                    // they need.
                    _allPriceSheetHeaders.LoadNeededPriceSheetItems();
                }
                return _allPriceSheetHeaders;
            }
        }

        public AltPackConversion GetAltPackConversion(int itemNid)
        {
            // Reads the item on each call; nothing is cached here.
            CachedItem slowItemInfo = _databaseCache.GetItemInfo(itemNid);
            return new AltPackConversion(slowItemInfo.AltPackCasecount, slowItemInfo.AltPackIsFractionOfPrimaryPack);
        }

        public decimal RoundLineItemPrice(decimal amount)
        {
            return Numbers.Round(amount, this.NumberOfDecimalsInLineItemPrices);
        }

        public CaseQty GetCaseQty(int itemNid, int qty)
        {
            return new CaseQty(qty, GetAltPackConversion(itemNid));
        }

        internal PriceSheetHeader GetPriceSheetHeader(int priceSheetNid)
        {
            return this.AllPriceSheetHeaders[priceSheetNid];
        }

        internal IEnumerable<PriceSheetHeader> GetPriceSheetHeaders(IEnumerable<int> priceSheetNids)
        {
            List<PriceSheetHeader> result = new List<PriceSheetHeader>();
            // Each lookup goes through AllPriceSheetHeaders, so the first lookup may trigger a
            // rebuild; repeated numbers yield repeated headers.
            foreach (int priceSheetNid in priceSheetNids)
                result.Add(this.AllPriceSheetHeaders[priceSheetNid]);
            return result;
        }
        
        CustomerPromoSectionNids _customerPromoSectionNids;
        QualifiedPromoCache _qualifiedPromoCache;
        PromoSections _promoSections;
        int priceSheetHeadersCusNid;
        int priceSheetHeadersWhseNid;
        List<PromoSection> _cachedPromoSectionsForCustomerAndShipDate;
        ShortDate _shipDateForCachedPromoSectionsForCustomerAndShipDate;
        
        public List<PromoSection> GetPromoSections(ShortDate shipDate)
        {
            // Promo section numbers depend on the pricing parent and a start date. Like the other
            // date-ranged caches, they are rebuilt only for an earlier ship date.
            if (_customerPromoSectionNids == null ||
                _customerPromoSectionNids.PricingParentNid != this.CachedCustomer.PricingParentNid ||
                shipDate < _customerPromoSectionNids.EarliestShipDate)
            {
                _cachedPromoSectionsForCustomerAndShipDate = null;
                _customerPromoSectionNids = new CustomerPromoSectionNids(this.CachedCustomer.PricingParentNid, shipDate, this.DatabaseCache);
            }
            // Qualified promos depend only on the pricing parent.
            if (_qualifiedPromoCache == null || _qualifiedPromoCache.PricingParentNid != this.CachedCustomer.PricingParentNid)
            {
                _cachedPromoSectionsForCustomerAndShipDate = null;
                _qualifiedPromoCache = new QualifiedPromoCache(this.CachedCustomer.PricingParentNid, this.DatabaseCache);
            }
            if (_promoSections == null)
            {
                _cachedPromoSectionsForCustomerAndShipDate = null;
                _promoSections = new PromoSections(this.DatabaseCache);
            }
            // The result list is cached for one exact ship date. E.g. with a list cached for day
            // D, a call for D+1 recomputes the list but reuses the section numbers, while a call
            // for D-1 rebuilds the numbers too. Any rebuild above also clears the list.
            if (shipDate != _shipDateForCachedPromoSectionsForCustomerAndShipDate)
                _cachedPromoSectionsForCustomerAndShipDate = null;
            if (_cachedPromoSectionsForCustomerAndShipDate == null)
            {
                _shipDateForCachedPromoSectionsForCustomerAndShipDate = shipDate;
                _cachedPromoSectionsForCustomerAndShipDate = _promoSections.GetPromoSections(
                    this.DatabaseCache,
                    _customerPromoSectionNids.PromoSectionNids,
                    _qualifiedPromoCache.QualifiedPromos,
                    shipDate,
                    this.CachedCustomer);
            }
            // Callers receive the cached list itself, not a copy.
            return _cachedPromoSectionsForCustomerAndShipDate;
        }
        
        /// <summary>
        /// Exposes the PromoSections instance as object so it can be handed to another
        /// CustomerPrices through SetPromoSectionsObject.
        /// </summary>
        public object GetPromoSectionsObject()
        {
            if (_promoSections == null)
                _promoSections = new PromoSections(this.DatabaseCache);
            return _promoSections;
        }

        public void SetPromoSectionsObject(object PromoSections)
        {
            // The cast throws for anything other than a PromoSections or null. A list already
            // cached by GetPromoSections is not cleared here, but passing null makes the next
            // GetPromoSections create a new instance and recompute.
            _promoSections = (PromoSections)PromoSections;
        }

        Dictionary<int, DeliveryChargeRule> deliveryChargeRules;
        internal DeliveryChargeRule GetDeliveryChargeRule(int deliveryChargeNid)
        {
            // Numbers of zero or below return null without loading any rules.
            if (deliveryChargeNid > 0)
            {
                // All active rules are loaded on the first positive request and kept; if a
                // DeliveryChargeNid repeats, the last rule read wins.
                if (deliveryChargeRules == null)
                {
                    deliveryChargeRules = new Dictionary<int, DeliveryChargeRule>();
                    foreach (DeliveryChargeRule dcr in _databaseCache.GetAllActiveDeliveryChargeRules())
                        deliveryChargeRules[dcr.DeliveryChargeNid] = dcr;
                }
                // A number with no active rule gives null.
                if (deliveryChargeRules.ContainsKey(deliveryChargeNid))
                    return deliveryChargeRules[deliveryChargeNid];
            }
            return null;
        }
    }
}
