/*
 * Decides whether one customer may be sold a given item, returning an AuthorizedItemStatus that
 * names the first restriction the item hits. GetSellStatusCore runs an ordered chain of checks,
 * and the earliest failing check decides the result. Per-customer lookups (authorization lists,
 * blacklists, brand family assignments, warehouse product set, allocations) are loaded lazily into
 * fields on first use. ResetObjectForNewCusNid clears those fields whenever CusNid is assigned.
 * GetSellStatus memoizes one status per item and ship date, while GetSellableItemNids and
 * GetSellableAndReturnableItemNids build whole-catalog sets once and keep them until a reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic {
    public class AuthorizedItemsCalculator {
        #region ----------variables----------
        /// <summary>
        /// Customer whose items are checked; assign it through CusNid so every per-customer cache
        /// is cleared with it.
        /// </summary>
        private int cusNid;
        /// <summary>
        /// Supplies the database cache, cached customer, brands and permits; every lookup in this
        /// class goes through it.
        /// </summary>
        private CustomerPrices customerPrices;
        /// <summary>
        /// Null until the CachedCustomer property first reads it, and nulled again on each reset.
        /// </summary>
        private CachedCustomer _CachedCustomer;
        private bool _CheckLiquorLicenseAndPermitRestrictions;
        private int _liquorLicenseExpirationGracePeriod;
        private bool _StrictLiquorLicenseEnforcement;
        /// <summary>
        /// Alt-pack-family nids; null means not yet loaded, while an empty set means loaded with
        /// nothing in it.
        /// </summary>
        private HashSet<int> _customerAuthorizedItems, _customerBlacklistedItems;
        /// <summary>
        /// Null until first use; _countyBlacklistedBrands is the one that reset leaves alone,
        /// because its getter reloads it whenever the customer's county differs from _countyNid.
        /// </summary>
        private RecNidSet _whseSellableItems, _customerBrandFamilyAssignments, _territoryBrandFamilyAssignments, _countyBlacklistedBrands;
        /// <summary>
        /// Maps item nid to the ship date its status was computed for; a request with another ship
        /// date recomputes and overwrites the entry. Null after a liquor-license setting changes,
        /// recreated by GetSellStatus.
        /// </summary>
        private Dictionary<int, CachedDateStatusPair> cachedSellStatus;
        /// <summary>
        /// Read once in the constructor; when false, the strong beer, wine and liquor-license
        /// helpers return false and both brand family sets stay empty.
        /// </summary>
        private bool isBeerWinePluginInstalled;
        /// <summary>
        /// Items whose status is OK, built once by GetSellableItemNids; cleared only by reset or
        /// ForceResetOfSellableItemNids.
        /// </summary>
        private RecNidSet sellableItemNids;
        private AllocationsCalculator _AllocationsCalculator;
        /// <summary>
        /// County the blacklist in _countyBlacklistedBrands was loaded for.
        /// </summary>
        private int _countyNid;
        private ShortDate cachedShipDate;
        /// <summary>
        /// Items returned by GetSellableAndReturnableItemNids, built once and cleared only by
        /// reset.
        /// </summary>
        private RecNidSet issuableItemNids;
        #endregion ----------variables----------

        #region ----------properties----------
        /// <summary>
        /// Taken from customerPrices on first access after each reset, so it is fetched again after
        /// CusNid changes.
        /// </summary>
        private CachedCustomer CachedCustomer {
            get {
                if (_CachedCustomer == null) {
                    _CachedCustomer = customerPrices.CachedCustomer;
                }
                return _CachedCustomer;
            }
        }

        ///<summary>
        /// If true, SellStatus will prohibit the sale of alcohol if the customer doesn't have a valid liquor license.(Default = false)
        ///</summary>
        ///<remarks>
        /// Changing this property will reset all fields that are dependent upon it
        ///</remarks>
        public bool CheckLiquorLicenseAndPermitRestrictions {
            get { return _CheckLiquorLicenseAndPermitRestrictions; }
            set {
                // The equality guard keeps the cached statuses when the same value is assigned
                // again.
                if (_CheckLiquorLicenseAndPermitRestrictions != value) {
                    _CheckLiquorLicenseAndPermitRestrictions = value;
                    // Only the per-item cache is dropped; the sellable and issuable sets built
                    // earlier keep the results computed under the old setting.
                    cachedSellStatus = null;
                }
            }
        }

        ///<summary>
        /// Specifies the number of days after a liqour license expires before SellStatus starts enforcing restrictions on alcohol sales (Default = 0)
        ///</summary>
        ///<remarks>
        /// Changing this property will reset all fields that are dependent upon it.
        /// This setting is only enforced if StrictLiquorLicenseEnforcement is true.
        ///</remarks>
        public int LiquorLicenseExpirationGracePeriod {
            get { return _liquorLicenseExpirationGracePeriod; }
            set {
                if (_liquorLicenseExpirationGracePeriod != value) {
                    _liquorLicenseExpirationGracePeriod = value;
                    cachedSellStatus = null;
                }
            }
        }

        ///<summary>
        /// If true, SellStatus will prohibit the sale of alcohol if the liquor license has been expired for more then n days
        /// where n is specified by LiquorLicenseExpirationGracePeriod (Default = false)
        ///</summary>
        ///<remarks>
        /// Changing this property will reset all fields that are dependent upon it
        ///</remarks>
        public bool StrictLiquorLicenseEnforcement {
            get { return _StrictLiquorLicenseEnforcement; }
            set {
                if (_StrictLiquorLicenseEnforcement != value) {
                    _StrictLiquorLicenseEnforcement = value;
                    cachedSellStatus = null;
                }
            }
        }

        /// <summary>
        /// Created on first need with the current CusNid and dropped on reset, so a new customer
        /// gets a new calculator.
        /// </summary>
        private AllocationsCalculator AllocationsCalculator {
            get {
                if (_AllocationsCalculator == null) {
                    _AllocationsCalculator = new AllocationsCalculator(customerPrices.DatabaseCache);
                    _AllocationsCalculator.CusNid = CusNid;
                }
                return _AllocationsCalculator;
            }
        }

        /// <summary>
        /// Union of every authorized item list assigned to the customer. For example, lists {1,2}
        /// and {2,3} give {1,2,3}. An empty result means the customer uses no lists, and the
        /// UnauthorizedItem check is then skipped.
        /// </summary>
        private HashSet<int> CustomerAuthorizedItems {
            get {
                if (_customerAuthorizedItems == null) {
                    _customerAuthorizedItems = new HashSet<int>();
                    var listNids = customerPrices.DatabaseCache.GetCustomerAuthorizedItemListNids(CusNid).ToArray();
                    foreach (var list in customerPrices.CachedAuthorizedItemList.GetAuthorizedItemLists(listNids).Values) {
                        _customerAuthorizedItems.UnionWith(list);
                    }
                }
                return _customerAuthorizedItems;
            }
        }

        private HashSet<int> CustomerBlacklistedItems {
            get {
                if (_customerBlacklistedItems == null) {
                    // Loaded once per customer; membership is tested against the item's
                    // AltPackFamilyNid, not its item nid.
                    _customerBlacklistedItems = new HashSet<int>(customerPrices.DatabaseCache.GetBlacklistedAltPackFamilyNids(CusNid));
                }
                return _customerBlacklistedItems;
            }
        }

        /// <summary>
        /// Empty when the warehouse has no sellable product set. GetSellStatusCore applies the
        /// warehouse check only when this set is non-empty, so a product set with no members
        /// restricts nothing.
        /// </summary>
        private RecNidSet WhseSellableItems {
            get {
                if (_whseSellableItems == null) {
                    // Reads the warehouse from customerPrices.CachedCustomer directly rather than
                    // through the lazy CachedCustomer property.
                    int? prodSetNid = customerPrices.DatabaseCache.GetWarehouseSellableItemsProductSetNid(customerPrices.CachedCustomer.WhseNid);
                    if (prodSetNid != null) {
                        _whseSellableItems = customerPrices.DatabaseCache.GetProductSetAltPackFamilyNidSet(prodSetNid.Value, true);
                    } else {
                        _whseSellableItems = new RecNidSet();
                    }
                }
                return _whseSellableItems;
            }
        }

        /// <summary>
        /// An empty set means no direct brand family restriction; without the beer/wine plugin it
        /// is always empty.
        /// </summary>
        private RecNidSet CustomerBrandFamilyAssignments {
            get {
                if (_customerBrandFamilyAssignments == null) {
                    if (isBeerWinePluginInstalled) {
                        _customerBrandFamilyAssignments = new RecNidSet(customerPrices.DatabaseCache.GetCustomerBrandFamilyNids(customerPrices.CusNid));
                    } else {
                        _customerBrandFamilyAssignments = new RecNidSet();
                    }
                }
                return _customerBrandFamilyAssignments;
            }
        }

        private RecNidSet TerritoryBrandFamilyAssignments {
            get {
                if (_territoryBrandFamilyAssignments == null) {
                    // A TerrNid of 0 gives an empty set, which leaves the territory unrestricted.
                    if (isBeerWinePluginInstalled && customerPrices.TerrNid != 0) {
                        _territoryBrandFamilyAssignments = new RecNidSet(customerPrices.DatabaseCache.GetTerritoryBrandFamilyNids(customerPrices.TerrNid));
                    } else {
                        _territoryBrandFamilyAssignments = new RecNidSet();
                    }
                }
                return _territoryBrandFamilyAssignments;
            }
        }

        private RecNidSet CountyBlacklistedBrands {
            get {
                // The county comparison lets the loaded blacklist survive a customer reset when
                // the next customer is in the same county.
                if (_countyBlacklistedBrands == null || CachedCustomer.CountyNid != _countyNid) {
                    _countyNid = CachedCustomer.CountyNid;
                    _countyBlacklistedBrands = customerPrices.DatabaseCache.GetCountyBlacklistedBrands(CachedCustomer.CountyNid);
                }
                return _countyBlacklistedBrands;
            }
        }

        ///<summary>
        /// Remembers the given ship date if it differs from the cached one.
        /// </summary>
        private void CheckShipDate(ShortDate shipDate) {
            if (shipDate != cachedShipDate) {
                cachedShipDate = shipDate;
            }
        }

        #endregion ----------properties----------

        #region ----------public functions----------

        public bool CustomerUsesAuthorizationLists {
            get {
                // Reading Count loads the customer's authorization lists if they are not loaded
                // yet.
                return CustomerAuthorizedItems.Count > 0;
            }
        }

        public bool CustomerHasBrandFamiliesAssignedDirectly {
            get {
                return CustomerBrandFamilyAssignments.Count > 0;
            }
        }

        public bool CustomerHasBrandFamiliesAssignedToTerritory {
            get {
                return TerritoryBrandFamilyAssignments.Count > 0;
            }
        }

        /// <summary>
        /// True only when the warehouse's product set exists and has at least one member.
        /// </summary>
        public bool CustomerWarehouseHasSellableProductSet {
            get {
                return WhseSellableItems.Count > 0;
            }
        }

        #endregion ----------public functions----------

        #region ----------constructors----------
        /// <summary>
        /// The plugin flag is captured here only. The reset also creates the empty per-item status
        /// dictionary.
        /// </summary>
        internal AuthorizedItemsCalculator(CustomerPrices customerPrices) {
            this.customerPrices = customerPrices;
            isBeerWinePluginInstalled = customerPrices.IsBeerWinePluginInstalled;
            ResetObjectForNewCusNid();
        }
        #endregion ----------constructors----------

        internal int CusNid {
            get { return cusNid; }
            set {
                // Resets on every assignment, even when the value is unchanged.
                cusNid = value;
                ResetObjectForNewCusNid();
            }
        }

        /// <summary>
        /// Clears all per-customer state. The liquor-license settings and the county blacklist are
        /// kept; the blacklist is re-checked against the county on each access.
        /// </summary>
        private void ResetObjectForNewCusNid() {
            _customerAuthorizedItems = null;
            _customerBlacklistedItems = null;
            _customerBrandFamilyAssignments = null;
            _territoryBrandFamilyAssignments = null;
            _whseSellableItems = null;
            cachedSellStatus = new Dictionary<int, CachedDateStatusPair>();
            _CachedCustomer = null;
            _AllocationsCalculator = null;
            sellableItemNids = null;
            issuableItemNids = null;
        }

        /// <summary>
        /// Maps each status to a user-facing message; OK maps to an empty string and any value not
        /// listed throws ArgumentException.
        /// </summary>
        public static string GetSellStatusMessage(AuthorizedItemStatus sellStatus) {
            switch (sellStatus) {
                case AuthorizedItemStatus.OK:
                    return ""; // intentionally blank
                case AuthorizedItemStatus.ErasedItem:
                    return "Erased item";
                case AuthorizedItemStatus.ErasedCustomer:
                    return "Erased customer";
                case AuthorizedItemStatus.NoCanSell:
                    return "Item is not flagged as 'can-sell'";
                case AuthorizedItemStatus.Blacklisted:
                    return "Item is blacklisted";
                case AuthorizedItemStatus.NoRedBullSalesToOffPremiseAccounts:
                    return "Red Bull may not be sold to off-premise accounts";
                case AuthorizedItemStatus.PrivateLabelRestriction:
                    return "Private label restriction";
                case AuthorizedItemStatus.MissingLiquorLicense:
                    return "Alcoholic item (customer has no liquor license)";
                case AuthorizedItemStatus.ExpiredLiquorLicense:
                    return "Alcoholic item (customer has expired liquor license)";
                case AuthorizedItemStatus.CannotBuyStrongBeer:
                    return "Customer can't buy strong beer";
                case AuthorizedItemStatus.CannotBuyWine:
                    return "Customer can't buy wine";
                case AuthorizedItemStatus.UnauthorizedItem:
                    return "Unauthorized item";
                case AuthorizedItemStatus.UnauthorizedItemNotInCustomersBrandFamilies:
                    return "Item is not in customer's brand families";
                case AuthorizedItemStatus.UnauthorizedItemNotInTerritorysBrandFamilies:
                    return "Item is not in territory's brand families";
                case AuthorizedItemStatus.AllocationRestriction:
                    return "Item sold only via allocation (customer has no allocation)";
                case AuthorizedItemStatus.NoPermit:
                    return "Item requires a permit for sale";
                case AuthorizedItemStatus.SuspendedPermit:
                    return "Customer's permit is suspended";
                case AuthorizedItemStatus.DelinquentPermit:
                    return "Customer's permit is delinquent";
                case AuthorizedItemStatus.ExpiredPermit:
                    return "Customer's permit is expired prior to delivery date";
                case AuthorizedItemStatus.CountyBlacklisted:
                    return "Brand is not authorized for this county";
                case AuthorizedItemStatus.NoSellHoldCode:
                    return "Hold code is applied";
                case AuthorizedItemStatus.NotScheduledPreseller:
                    return "Not scheduled to presell for this customer";
                case AuthorizedItemStatus.NoCanIssue:
                    return "Item is not issuable, can not return";
                case AuthorizedItemStatus.NotInWarehouseSellableProductSet:
                    return "Item is not in the customer's warehouse sellable product set";
                case AuthorizedItemStatus.DisallowedProductClass:
                    return "Item is not in allowed product class for customer";
                case AuthorizedItemStatus.ProductIsInNonReturnProductSet:
                    return "Item is in a non returnable product set";
                case AuthorizedItemStatus.NoSellAlcoholStateNonCompliance:
                    return "Customer is on the state's noncompliance list";
                default:
                    throw new ArgumentException(string.Format("Unknown SellStatus: {0}", sellStatus));
            }
        }

        /// <summary>
        /// Clears only the sellable set; the issuable set and per-item statuses stay cached.
        /// </summary>
        internal void ForceResetOfSellableItemNids() {
            sellableItemNids = null;
        }

        /// <summary>
        /// Evaluates every cached item through GetSellStatusCore without using the per-item cache.
        /// Once built, the set is returned as is, even when later calls pass a different warehouse
        /// or ship date.
        /// </summary>
        internal RecNidSet GetSellableItemNids(IDatabaseCache databaseCache, int hostWhseNid, ShortDate shipDate) {
            if (sellableItemNids == null) {
                sellableItemNids = new RecNidSet();
                foreach (CachedItem cachedItem in customerPrices.DatabaseCache.AllCachedItems) {
                    if (GetSellStatusCore(databaseCache, hostWhseNid, cachedItem, shipDate, CheckLiquorLicenseAndPermitRestrictions) == AuthorizedItemStatus.OK) {
                        sellableItemNids.Add(cachedItem.RecNid);
                    }
                }
            }
            return sellableItemNids;

        }

        internal RecNidSet GetSellableAndReturnableItemNids(IDatabaseCache databaseCache, int hostWhseNid, ShortDate shipDate) {

            // Collects items that are OK, plus any CanIssue item whose status is not
            // NotInWarehouseSellableProductSet. For example, a blacklisted item with CanIssue set
            // is included, and an OK item without CanIssue is included too.
            if (issuableItemNids == null) {
                issuableItemNids = new RecNidSet();
                foreach (CachedItem cachedItem in customerPrices.DatabaseCache.AllCachedItems) {
                    AuthorizedItemStatus sellStatus = GetSellStatusCore(databaseCache, hostWhseNid, cachedItem, shipDate, CheckLiquorLicenseAndPermitRestrictions);
                    bool issuable = cachedItem.CanIssue && sellStatus != AuthorizedItemStatus.NotInWarehouseSellableProductSet;

                    if (issuable || sellStatus == AuthorizedItemStatus.OK) {
                        issuableItemNids.Add(cachedItem.RecNid);
                    }
                }
            }
            return issuableItemNids;
        }

        public AuthorizedItemStatus GetSellStatus(IDatabaseCache databaseCache, int hostWhseNid, int itemNid, ShortDate shipDate) {
            // Null here when a liquor-license property changed since the last call.
            if (cachedSellStatus == null) {
                cachedSellStatus = new Dictionary<int, CachedDateStatusPair>();
            }
            CachedDateStatusPair result;
            // A cached entry counts only when its ship date matches. For example, item 5 asked for
            // date A, then B, then A again is computed three times.
            if (!cachedSellStatus.TryGetValue(itemNid, out result) || result.ShipDate != shipDate) {
                CachedItem cachedItem = customerPrices.DatabaseCache.GetItemInfo(itemNid);
                AuthorizedItemStatus itemStatus = GetSellStatusCore(databaseCache, hostWhseNid, cachedItem, shipDate, CheckLiquorLicenseAndPermitRestrictions);
                // The struct is stored by value, so the entry is replaced through the indexer
                // rather than edited in place.
                cachedSellStatus[itemNid] = result = new CachedDateStatusPair { ShipDate = shipDate, Status = itemStatus };
            }

            return result.Status;
        }

        /// <summary>
        /// The parameter of the same name shadows the property; this class always passes the
        /// property's value in. Order matters because the first failing check is returned, and
        /// nothing here is cached.
        /// </summary>
        public AuthorizedItemStatus GetSellStatusCore(IDatabaseCache databaseCache, int hostWhseNid, CachedItem cachedItem, ShortDate shipDate, bool CheckLiquorLicenseAndPermitRestrictions) {
            if (!CachedCustomer.ActiveFlag) {
                return AuthorizedItemStatus.ErasedCustomer;
            }

            // NOTE: An RecNid of 0 is acceptable.
            // Lots of things require order lines, but only some of those have an item on them, such as access fees, banking fees, deposit orders, etc.
            if (cachedItem.RecNid == 0) {
                return AuthorizedItemStatus.OK;
            }

            // Checked after the RecNid 0 shortcut, so lines with no item never get ErasedItem, but
            // an erased customer still blocks them.
            if (!cachedItem.ActiveFlag) {
                return AuthorizedItemStatus.ErasedItem;
            }

            // Runs before the can-sell test, so an item outside the warehouse set reports this
            // status rather than NoCanSell. GetSellableAndReturnableItemNids relies on this status
            // to keep such items out.
            if (CustomerWarehouseHasSellableProductSet && !WhseSellableItems.Contains(cachedItem.AltPackFamilyNid)) {
                return AuthorizedItemStatus.NotInWarehouseSellableProductSet;
            }

            if (!cachedItem.CanSell) {
                return AuthorizedItemStatus.NoCanSell;
            }

            // A zero brand or county skips the county blacklist lookup entirely.
            if (cachedItem.BrandNid != 0 && CachedCustomer.CountyNid != 0 && CountyBlacklistedBrands.Contains(cachedItem.BrandNid)) {
                return AuthorizedItemStatus.CountyBlacklisted;
            }

            if (CustomerBlacklistedItems.Contains(cachedItem.AltPackFamilyNid)) {
                return AuthorizedItemStatus.Blacklisted;
            }

            // When this call returns true and the ship state has a record, alcohol items are
            // refused only if that state's compliance terms apply to alcohol only and its
            // compliance hold code is a no-sell code.
            if (databaseCache.IsCustomerInStateCompliance(this.cusNid)) {
                var stateRecord = databaseCache.GetStateRecord(databaseCache.GetCusShipState(this.cusNid));
                if (stateRecord != null) {
                    if (stateRecord.AlcoholCompliancePaymentTermsApplyToAlcoholOnly == true && databaseCache.HoldCodeIsNoSell(stateRecord.AlcoholComplianceHoldCodeNid) && cachedItem.IsAlcohol == true) {
                        return AuthorizedItemStatus.NoSellAlcoholStateNonCompliance;
                    }
                }
            }

            // Either hold code can block the sale. The item's company is resolved for hostWhseNid
            // only when at least one no-sell company exists.
            if (CachedCustomer.HoldCodeNid > 0 || CachedCustomer.HoldCodeNid2 > 0) {
                var noSellCompanyNids = databaseCache.GetNoSellCompanyNids(CachedCustomer.HoldCodeNid, CachedCustomer.HoldCodeNid2);
                if (noSellCompanyNids.Any()) {
                    int itemComNid = databaseCache.GetItemCompanyNid(hostWhseNid, cachedItem.ItemNid);
                    if (noSellCompanyNids.Contains(itemComNid)) {
                        //Can not sell all items with item type * to this customer.
                        return AuthorizedItemStatus.NoSellHoldCode;
                    }
                }
            }

            if (cachedItem.IsRedBull && customerPrices.DatabaseCache.NoRedBullSalesToOffPremiseAccounts && CachedCustomer.IsOffPremise) {
                return AuthorizedItemStatus.NoRedBullSalesToOffPremiseAccounts;
            }

            // PART
            if (cachedItem.IsPart) {
                // Parts, billing codes, tap handles, point-of-sale items, empties, raw goods and
                // gas return OK at this point, so they skip the allocation, private label,
                // authorization list, brand family, license and permit checks below.
                return AuthorizedItemStatus.OK;
            }

            // BILLING CODE
            if (cachedItem.IsBillingCode) {
                return AuthorizedItemStatus.OK;
            }

            // TAP HANDLE
            if (cachedItem.IsTapHandle) {
                return AuthorizedItemStatus.OK;
            }

            // POINT-OF-SALE
            if (cachedItem.IsPOS) {
                return AuthorizedItemStatus.OK;
            }

            // EMPTY
            if (cachedItem.IsEmpty) {
                return AuthorizedItemStatus.OK;
            }

            // RAW GOODS
            if (cachedItem.IsRawGoods) {
                return AuthorizedItemStatus.OK;
            }

            // ON-SITE GAS
            if (cachedItem.IsGas) {
                return AuthorizedItemStatus.OK;
            }

            // Because of short-circuiting, the allocations calculator is created only for items
            // sold via allocations.
            if (cachedItem.SellOnlyViaAllocations && AddingItemViolatesAllocationRestrictions(cachedItem, shipDate)) {
                return AuthorizedItemStatus.AllocationRestriction;
            }

            // begin: alcohol restrictions

            int privateLabelBrandFamilyNid = cachedItem.BrandNid == 0 ? 0 : customerPrices.CachedBrands[cachedItem.BrandNid].PrivateLabelFamNid;
            // A non-zero value means the brand belongs to a private-label family; only customers
            // whose FamNid equals that family may buy it.
            if (privateLabelBrandFamilyNid != 0) {
                if (CachedCustomer.FamNid != privateLabelBrandFamilyNid) {
                    return AuthorizedItemStatus.PrivateLabelRestriction;
                }
                // Private-label items run their own license, permit, strong beer and wine checks
                // and then return OK, so authorization lists and brand family assignments never
                // apply to them.
                if (CheckLiquorLicenseAndPermitRestrictions) {
                    if (AddingAlcoholItemWithNoLiquorLicense(cachedItem)) {
                        return AuthorizedItemStatus.MissingLiquorLicense;
                    }
                    if (AddingAlcoholItemWithExpiredLiquorLicense(cachedItem, shipDate)) {
                        return AuthorizedItemStatus.ExpiredLiquorLicense;
                    }
                    AuthorizedItemStatus permitResult = GetPermitStatus(cachedItem.AltPackFamilyNid, shipDate);
                    if (permitResult != AuthorizedItemStatus.OK) {
                        return permitResult;
                    }
                } else {
                    // With license checks off, only NoPermit blocks; a delinquent, suspended or
                    // expired permit is ignored.
                    AuthorizedItemStatus permitResult = GetPermitStatus(cachedItem.AltPackFamilyNid, shipDate);
                    if (permitResult == AuthorizedItemStatus.NoPermit) {
                        // If NoPermit, then the item is unsellable
                        // Otherwise, they just might not have a liquor license
                        return permitResult;
                    }
                }
                if (AddingStrongBeerForNonStrongBeerCustomer(cachedItem)) {
                    return AuthorizedItemStatus.CannotBuyStrongBeer;
                }
                if (AddingWineForNonWineCustomer(cachedItem)) {
                    return AuthorizedItemStatus.CannotBuyWine;
                }
                return AuthorizedItemStatus.OK;
            }

            // end: alcohol restrictions

            // Customer has authorized item list
            if (CustomerUsesAuthorizationLists && !CustomerAuthorizedItems.Contains(cachedItem.AltPackFamilyNid)) {
                return AuthorizedItemStatus.UnauthorizedItem;
            }

            // begin: alcohol restrictions

            if (!cachedItem.IgnoresBrandFamilyCanBuyRestriction) {
                // both the customer and territory BrandFamilyAssignment must either be empty (the customer can buy anything)
                // or must include this item's brand family
                int brandFamilyNid = GetBrandFamilyNid(cachedItem);
                // Zero (plugin missing or item without brand) skips both assignment checks. For
                // example, customer assignments {7} with an empty territory set refuse family 9,
                // while family 7 passes because the empty territory set restricts nothing.
                if (brandFamilyNid != 0) {
                    if (CustomerBrandFamilyAssignments.Count > 0 && !CustomerBrandFamilyAssignments.Contains(brandFamilyNid)) {
                        return AuthorizedItemStatus.UnauthorizedItemNotInCustomersBrandFamilies;
                    }
                    if (TerritoryBrandFamilyAssignments.Count > 0 && !TerritoryBrandFamilyAssignments.Contains(brandFamilyNid)) {
                        return AuthorizedItemStatus.UnauthorizedItemNotInTerritorysBrandFamilies;
                    }
                }
            }

            // Same license and permit sequence as the private-label branch: no license, then
            // expired license, then any permit failure.
            if (CheckLiquorLicenseAndPermitRestrictions) {
                if (AddingAlcoholItemWithNoLiquorLicense(cachedItem)) {
                    return AuthorizedItemStatus.MissingLiquorLicense;
                }
                if (AddingAlcoholItemWithExpiredLiquorLicense(cachedItem, shipDate)) {
                    return AuthorizedItemStatus.ExpiredLiquorLicense;
                }
                AuthorizedItemStatus permitResult = GetPermitStatus(cachedItem.AltPackFamilyNid, shipDate);
                if (permitResult != AuthorizedItemStatus.OK) {
                    return permitResult;
                }
            } else {
                AuthorizedItemStatus permitResult = GetPermitStatus(cachedItem.AltPackFamilyNid, shipDate);
                if (permitResult == AuthorizedItemStatus.NoPermit) {
                    // If NoPermit, then the item is unsellable (ITEM.PERMIT_REQUIRED)
                    // Otherwise, there just might not be any record of the permit for this customer, but the item is sellable.
                    return permitResult;
                }

            }
            if (!CachedCustomer.MayBuyStrongBeer && AddingStrongBeerForNonStrongBeerCustomer(cachedItem)) {
                return AuthorizedItemStatus.CannotBuyStrongBeer;
            }
            if (!CachedCustomer.MayBuyWine && AddingWineForNonWineCustomer(cachedItem)) {
                return AuthorizedItemStatus.CannotBuyWine;
            }

            // end: alcohol restrictions

            return AuthorizedItemStatus.OK;
        }

        #region ----------private functions----------

        /// <summary>
        /// No permit required gives OK, and no permits on file gives NoPermit. Any single permit
        /// that is neither delinquent nor suspended and runs through the ship date gives OK.
        /// Otherwise the first record in list order decides, testing delinquent, then suspended,
        /// then expired. For example, [suspended, delinquent] yields SuspendedPermit.
        /// </summary>
        private AuthorizedItemStatus GetPermitStatus(int AltPackFamilyNid, ShortDate ShipDate) {
            if (!customerPrices.ItemRequiresPermit(AltPackFamilyNid)) {
                return AuthorizedItemStatus.OK;
            }
            ICollection<ICusPermit> permitList = customerPrices.GetCusPermits(AltPackFamilyNid);
            if (permitList.Count == 0) {
                return AuthorizedItemStatus.NoPermit;
            }
            foreach (ICusPermit record in permitList) {
                if (!record.IsDelinquent && !record.IsSuspended && record.ThruDate >= ShipDate) {
                    return AuthorizedItemStatus.OK;
                }
            }
            foreach (ICusPermit record in permitList) {
                if (record.IsDelinquent) {
                    return AuthorizedItemStatus.DelinquentPermit;
                }
                if (record.IsSuspended) {
                    return AuthorizedItemStatus.SuspendedPermit;
                }
                if (record.ThruDate < ShipDate) {
                    return AuthorizedItemStatus.ExpiredPermit;
                }
            }
            // Reached only if no record trips any of the three tests in the loop above.
            throw new ApplicationException(string.Format("GetPermitStatus() failed for AltPackFamilyNid={0} and ShipDate={1:d}", AltPackFamilyNid, ShipDate));
        }

        /// <summary>
        /// True only with the plugin installed, a customer not allowed strong beer, and an item
        /// whose non-zero brand is marked strong beer.
        /// </summary>
        private bool AddingStrongBeerForNonStrongBeerCustomer(CachedItem cachedItem) {
            if (!isBeerWinePluginInstalled) {
                return false;
            }
            if (CachedCustomer.MayBuyStrongBeer) {
                return false;
            }
            int brandNid = cachedItem.BrandNid;
            if (brandNid == 0) {
                return false;
            }
            if (customerPrices.CachedBrands[brandNid].IsStrongBeer) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rule as the strong beer helper, using the customer's wine permission and the
        /// brand's wine flag.
        /// </summary>
        private bool AddingWineForNonWineCustomer(CachedItem cachedItem) {
            if (!isBeerWinePluginInstalled) {
                return false;
            }
            if (CachedCustomer.MayBuyWine) {
                return false;
            }
            int brandNid = cachedItem.BrandNid;
            if (brandNid == 0) {
                return false;
            }
            if (customerPrices.CachedBrands[brandNid].IsWine) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Without the plugin, missing licenses never block.
        /// </summary>
        private bool AddingAlcoholItemWithNoLiquorLicense(CachedItem cachedItem) {
            if (!isBeerWinePluginInstalled) {
                return false;
            }
            if (CachedCustomer.HasLiquorLicense) {
                return false;
            }
            if (cachedItem.IsAlcohol) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies only under strict enforcement, with the plugin, for alcohol, and for a customer
        /// who has a license; a missing license is the other helper's job.
        /// </summary>
        private bool AddingAlcoholItemWithExpiredLiquorLicense(CachedItem cachedItem, ShortDate shipDate) {
            if (!StrictLiquorLicenseEnforcement) {
                return false;
            }
            if (!isBeerWinePluginInstalled) {
                return false;
            }
            if (!cachedItem.IsAlcohol) {
                return false;
            }
            if (!CachedCustomer.HasLiquorLicense) {
                return false;
            }
            var expirationDate = CachedCustomer.LiquorLicenseExpirationDate;
            // The grace period extends the date only for customers with HasExpirationGracePeriod
            // set.
            if (CachedCustomer.HasExpirationGracePeriod) {
                expirationDate = expirationDate.AddDays(LiquorLicenseExpirationGracePeriod);
            }
            // The ship date must be strictly later than the (possibly extended) expiration date;
            // shipping on that date is still allowed.
            if (expirationDate < shipDate) {
                return true;
            }
            return false;
        }

        private bool AddingItemViolatesAllocationRestrictions(CachedItem cachedItem, ShortDate shipDate) {
            //if it doesn't have any allocation restrictions, it can be sold
            if (!cachedItem.SellOnlyViaAllocations) {
                return false;
            }
            //if it does have allocation restrictions, check if the customer has an allocation.
            if (AllocationsCalculator.HasAllocation(shipDate, cachedItem.ItemNid)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns 0 without the plugin or without a brand; callers treat 0 as no brand family
        /// restriction.
        /// </summary>
        private int GetBrandFamilyNid(CachedItem cachedItem) {
            if (!isBeerWinePluginInstalled) {
                return 0;
            }
            int brandNid = cachedItem.BrandNid;
            if (brandNid == 0) {
                return 0;
            }
            return customerPrices.CachedBrands[brandNid].BrandFamilyNid;
        }

        #endregion ----------private functions----------

        #region ----------type definitions ----------
        /// <summary>
        /// Pairs a status with the ship date it was computed for, so GetSellStatus can tell whether
        /// an entry is stale.
        /// </summary>
        private struct CachedDateStatusPair {
            public ShortDate ShipDate { get; set; }
            public AuthorizedItemStatus Status { get; set; }
        }
        #endregion ----------type definitions ----------
    }
}
