/*
 * Declares the read-only contracts that pricing and ledger code work through, with no behavior of
 * its own. IDatabaseCache is a wide lookup surface. It has parameterless settings flags, getters
 * keyed by int nids, and a repeated RecKey/RecNid/RecName triplet that converts between string
 * keys and int nids for each record kind. The IDrCr* interfaces expose charges, payments, applies,
 * transfers, orders and purchases to ledger-building code. Most monetary members are decimals,
 * paired with int Dr_ and Cr_ members. Headers reach their lines through IEnumerable properties:
 * transfers to transfer lines, orders to order lines, purchases to purchase lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik.Ledger;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Provides an interface for a cache of database data.  The data provided by this cache should be
    /// static for the duration of a data access session.  The use of this cache should be
    /// optional.  Be careful that this cache does not conflict with the data access layer's internal caching.
    /// See the DatabaseCaches class for some sample implementations.
    /// </summary>
    public interface IDatabaseCache
    {
        /// <summary>
        /// Returned as a string key rather than an int nid, unlike most identifiers on this
        /// interface.
        /// </summary>
        string /* RecKey */ RutherfordDatabaseNumber { get; }

        /// <summary>
        /// Settings exposed as parameterless properties take no customer, item or warehouse
        /// argument, so each yields one answer for the whole cache.
        /// </summary>
        bool IsQtyVendedBasedOnFills { get; }

        /// <summary>
        /// The flag and the payment terms nid are separate members, and nothing in the interface
        /// ties the nid's value to the flag's state.
        /// </summary>
        bool AutoCODPaymentTermsEnabled { get; }
        int /* PaymentTermsNid */ AutoCODPaymentTermsNid { get; }

        //Is the given item deposited at this customer's location?
        bool HasInventoryImpact(int ItemNid);

        /// <summary>
        /// Keyed by item nid alone, whereas GetItemCompanyNid below also needs a host warehouse
        /// nid.
        /// </summary>
        bool ItemNidMustObeyCompanyRules(int ItemNid);

        /// <summary>
        /// These three predicates take an item writeoff nid, the kind GetItemWriteoffRecNid returns
        /// for a RecKey.
        /// </summary>
        bool AdjustmentReasonBasesPricesAndPromosOnQtyOrdered(int itemWriteoffNid);
        bool ItemWriteoffNidIsDeliveryAdjustmentReason(int itemWriteoffNid);
        bool ItemWriteoffNidUsesDeliveryDayPriceForReturns(int itemWriteoffNid);

        bool GetExciseTaxFromBeverageTax { get; }
        /// <summary>
        /// Can return null, so callers test the result before reading the rate. The lookup depends
        /// on customer, item and date together, so a result for one date does not answer for
        /// another.
        /// </summary>
        BeverageTaxRate /* nullable */ GetBeverageTax(int CusNid, int ItemNid, ShortDate Date);
        
        /// <summary>
        /// An int count of decimal places for line item prices, not a scale factor: a value of 2
        /// matches prices such as 12.34.
        /// </summary>
        int NumberOfDecimalsInLineItemPrices { get; }
        /// <summary>
        /// Two separate bool switches. The interface sets no precedence between them, so an
        /// implementation may return true for both.
        /// </summary>
        bool UseQtyOrderedForPricingAndPromos { get; }
        bool DoNotUseQtyOrderedForBuyXGetY { get; }

        /// <summary>
        /// Plugin flags are plain bool properties read without arguments. How installation is
        /// detected is left to the implementation.
        /// </summary>
        bool IsAllocationPluginInstalled { get; }
        bool IsBeerWinePluginInstalled { get; }

        bool IsDeliveryChargePluginInstalled { get; }
        bool IsCumulativePromotionPluginInstalled { get; }
        bool IsTaxSchedulePluginInstalled { get; }
        bool IsCokePluginInstalled { get; }
        bool IsCaliforniaTaxPluginInstalled { get; }
        bool PromoRebatesSupercedeSupplierRebates { get; }
        bool IsMultiCompanyPluginInstalled { get; }

        bool SupplierCostIsWholesalerPrice { get; }
        bool ApplyWholesalerInStateExciseTax { get; }
        bool ApplyWholesalerOutOfStateExciseTax { get; }
        /// <summary>
        /// Both markups are decimals whose unit the type does not fix. Whether a percentage arrives
        /// as 5 or 0.05 depends on the implementation.
        /// </summary>
        decimal PerCaseWholesalerMarkup { get; }
        decimal PercentageWholesalerMarkup { get; }

        bool IncludeBillingCodesInTermsPartitioning { get; }

        /// <summary>
        /// Company resolution goes through a host warehouse nid, the value GetHostWhseNid produces.
        /// Item company needs both the host warehouse and the item.
        /// </summary>
        CompanyItems GetCompanyItems();
        int /* CompanyNid */ GetItemCompanyNid(int /* HostWhseNid */ HostWhseNid, int ItemNid);
        int /* CompanyNid */ GetWarehouseCompanyNid(int /* HostWhseNid */ HostWhseNid);

        /// <summary>
        /// Returns int?, so a warehouse can come back with no sellable-items product set. Null must
        /// be handled before calling GetProductSetAltPackFamilyNidSet, which takes a non-nullable
        /// int.
        /// </summary>
        int? /* ProductSetNid */ GetWarehouseSellableItemsProductSetNid(int /* WhseNid */ whseNid);
        /// <summary>
        /// Returns an IEnumerable rather than a list, so enumerating it more than once may repeat
        /// work, depending on the implementation.
        /// </summary>
        IEnumerable<int> /* AltPackFamilyNid */ GetBlacklistedAltPackFamilyNids(int /* CusNid */ CusNid);
        bool NoRedBullSalesToOffPremiseAccounts { get; }
        IEnumerable<int> /* ItemNid */ GetAllNonSaleableEmpties();

        CachedTruck GetTruckInfo(int truckNid);
        CachedEmployee GetEmpInfo(int empNid);
        CachedCustomer GetCustomerInfo(int cusNid);
        /// <summary>
        /// Takes a payment terms nid and a delivery date and may return null, so the caller must
        /// handle terms that yield no due date.
        /// </summary>
        ShortDate /* nullable */ GetDueDate(int PaymentTermsNid, ShortDate DeliveryDate);
        IPermit[] GetAllPermits();
        ICusPermit[] GetCusPermits(int CusNid);
        /// <summary>
        /// Two hold codes go in together and an array of company nids comes out. HoldCodeIsNoSell
        /// further down tests a single nullable hold code instead.
        /// </summary>
        int[] /* CompanyNid */ GetNoSellCompanyNids(int holdCode1, int holdCode2);
        List<TaxRate> GetTaxRates(int /* TaxAreaNid */ taxAreaNid);
        /// <summary>
        /// The pricing-parent and warehouse link lookups here take an earliest ship date alongside
        /// the key, so results depend on date as well as on the parent or warehouse.
        /// </summary>
        List<SpecialPrice> GetSpecialPrices(int pricingParentNid, ShortDate earliestShipDate);
        CachedItem GetItemInfo(int itemNid);
        int /* AltPackFamilyNid */ GetAltPackFamilyNid(int ItemNid);
        decimal? /* Money */ GetWarehouseKegDeposit(int WhseNid);
        /// <summary>
        /// Unlike most getters, this takes already fetched CachedCustomer and CachedItem objects,
        /// as returned by GetCustomerInfo and GetItemInfo, plus an order type nid that may be null.
        /// </summary>
        decimal /* Money */ GetItemCRV(CachedCustomer Customer, CachedItem Item, int? OrderTypeNid);
        /// <summary>
        /// Returns a RecNidSet of alt pack family nids. The bool chooses whether the context
        /// company is ignored, so one product set can yield different sets.
        /// </summary>
        RecNidSet GetProductSetAltPackFamilyNidSet(int ProductSetNid, bool ignoreContextCompany);
        IEnumerable<PriceSheetItem> GetPriceLines(int priceSheetNid, bool[] flags);
        List<PriceSheetLink> GetPriceRulePriceSheetLinks(int pricingParentNid, ShortDate earliestShipDate);
        List<PriceSheetLink> GetCustomerPriceSheetLinks(int pricingParentNid, ShortDate earliestShipDate);
        List<PriceSheetLink> GetWarehousePriceSheetLinks(int /* WhseNid */ whseNid, ShortDate earliestShipDate);
        /// <summary>
        /// Takes a whole List of price sheet nids, so nids gathered from the link lists above can
        /// be resolved in one call.
        /// </summary>
        List<PriceSheetHeader> GetPriceSheetHeaders(List<int> priceSheetNids);

        /// <summary>
        /// Resolves a warehouse, a truck and a drop point nid into one host warehouse nid, the key
        /// that GetItemCompanyNid and GetWarehouseCompanyNid take.
        /// </summary>
        int /* HostWhseNid */ GetHostWhseNid(int /* WhseNid */ WhseNid, int /* TrkNid */ TrkNid, int /* DropPointNid */ DropPointNid);
        string GetCompanyRecName(int companyNid);

        List<int> GetPromoSectionNids(int pricingParentNid, ShortDate earliestShipDate);
        /// <summary>
        /// Section nids from GetPromoSectionNids feed both this method and GetPromoItems, which
        /// take the same List&lt;int&gt;.
        /// </summary>
        List<PromoSection> GetPromoSections(List<int> promoSectionNids);
        IEnumerable<PromoItem> GetPromoItems(List<int> promoSectionNids);
        ICollection<QualifiedPromo> GetQualifiedPromos(int cusNid);
        
        List<ExciseTaxRate> GetExciseTaxRates();

        ICollection<CachedSplitCaseCharge> GetSplitCaseCharges();
        ICollection<CachedContainer> GetContainers();

        CachedBrand GetBrandInfo(int /* Item.SuppliersBrandNid */ brandNid);
        CachedPackage GetPackageInfo(int /* SuppliersBrandPackNid */ brandNid);

        CachedPaymentTerm GetPaymentTermsInfo(int paymentTermsNid);

        IEnumerable<int> /* SubBrandNid */ GetCustomerBrandFamilyNids(int cusNid);
        /// <summary>
        /// Single-customer and batch overloads. The batch form returns an ILookup keyed by customer
        /// nid, and an ILookup indexer yields an empty sequence for a missing key, so customers
        /// with no lists need no special case.
        /// </summary>
        IEnumerable<int> /* AuthorizedItemListNid */ GetCustomerAuthorizedItemListNids(int CusNid);
        ILookup<int, int> /* ILookup<CusNid, AuthorizedItemListNid> */ GetCustomerAuthorizedItemListNids(IEnumerable<int> CusNids);
        bool CustomerIsInCustomerSet(int cusNid, int customerSetNid);
        IEnumerable<int> /* ItemNid */ GetAuthorizedItemNids(int CusNid);
        /// <summary>
        /// Chained with the batch overload above, customer nids map to list nids, and list nids map
        /// to item nids here.
        /// </summary>
        ILookup<int, int> /* ILookup<AuthorizedItemListNid, ItemNid> */ GetAuthorizedItemNids(IEnumerable<int> /* AuthorizedItemListNid */ AuthorizedItemListNids);
        /// <summary>
        /// The second argument is an order number, not a customer key. GetAvailableCreditInfo takes
        /// an order number to ignore in the same way.
        /// </summary>
        ItemAllocation[] GetItemAllocationsForCustomer(int cusNid, int OrderNumberToIgnore);

        List<AutoBumpRule> GetAutoBumpRules(int cusNid);

        List<DeliveryChargeRule> GetAllActiveDeliveryChargeRules();

        IEnumerable<RebateItem> GetRebateItems(int primarySupNid);

        IEnumerable<int> /* SubBrandNid */ GetTerritoryBrandFamilyNids(int terrNid);

        IEnumerable<CachedTaxScheduleDetail> GetTaxScheduleDetails(int taxScheduleNid);

        /// <summary>
        /// May return null rather than an empty array, so callers distinguish null from zero
        /// history lines. It takes the whole Order rather than a customer nid.
        /// </summary>
        CusItemHistoryLine[] /* nullable */ GetCustomerItemHistoryForReturns(Order Order, int ItemNid);

        bool IsInStateSale(int whseNid, int cusNid);

        /// <summary>
        /// The cost getters take System.DateTime, while most date parameters here are ShortDate, so
        /// callers convert between the two types.
        /// </summary>
        decimal GetItemCogs(int /* WhseNid */ whseNid, int /* ItemNid */ itemNid, System.DateTime shipDate);
        decimal GetCostForWholesalerPrice(int /* WhseNid */ whseNid, int /* ItemNid */ itemNid, System.DateTime shipDate);

        /// <summary>
        /// From here most record kinds share a triplet: RecNid from a string RecKey, and RecKey and
        /// RecName from an int RecNid. This lets code move between keys and nids.
        /// </summary>
        int GetItemRecNid(string recKey);
        string GetItemRecKey(int recNid);
        string GetItemRecName(int recNid);
        string GetItemPackName(int recNid);
        /// <summary>
        /// Nullable numeric type for the case UPC, so callers check for null before use.
        /// </summary>
        NumericStringLong /* nullable */ GetItemCaseUPC(int recNid);
        string GetItemDEXPackMapping(int recNid);
        string GetBrandRecName(int recNid);
        string GetPackageRecName(int recNid);
        ICollection<int> /* AltPackNid */ GetAltPackNids(int itemNid);
        IEnumerable<CachedItem> AllCachedItems { get; }

        int GetCusRecNid(string recKey);
        string GetCusRecKey(int recNid);
        string GetCusRecName(int recNid);
        string /* nullable */ GetCusShipAdr1(int recNid);
        string /* nullable */ GetCusShipAdr2(int recNid);
        string /* nullable */ GetCusShipCity(int recNid);
        string /* nullable */ GetCusShipState(int recNid);
        string /* nullable */ GetCusShipZip(int recNid);
        /// <summary>
        /// Latitude and longitude are double? and can be absent independently of the string address
        /// fields, which are also marked nullable.
        /// </summary>
        double? GetCusShipLatitude(int recNid);
        double? GetCusShipLongitude(int recNid);
        /// <summary>
        /// The off-invoice discount percent is an int, so a fractional percent cannot be carried
        /// through this member.
        /// </summary>
        int GetCusOffInvoiceDiscPct(int recNid);
        int GetCusDeliveryChargeNid(int recNid);
        int /* CatNid */ GetCusTerritory(int recNid);

        string /* nullable */ GetCusDUNS(int recNid); // Only available starting in Argon
        string /* nullable */ GetCusLocationNum(int recNid);
        int /* EmpNid */ GetCusDriverNid(int recNid);

        int GetEmpRecNid(string recKey);
        string GetEmpRecKey(int recNid);
        string GetEmpRecName(int recNid);

        int GetPromoRecNid(string recKey);
        string GetPromoRecKey(int recNid);
        string GetPromoRecName(int recNid);

        int /* TrkNid */ GetTruckRecNid(string recKey);
        /// <summary>
        /// Trucks and drop points each map to a warehouse nid. With their own nids, that is what
        /// GetHostWhseNid takes.
        /// </summary>
        int /* WhseNid */ GetTruckWhseNid(int recNid);
        string GetTruckRecKey(int recNid);
        string GetTruckRecName(int recNid);

        int /* WhseNid */ GetWhseRecNid(string recKey);
        string GetWhseRecKey(int recNid);
        string GetWhseRecName(int recNid);

        int /* DropPointNid */ GetDropPointRecNid(string recKey);
        int /* WhseNid */ GetDropPointWhseNid(int recNid);
        string GetDropPointRecKey(int recNid);
        string GetDropPointRecName(int recNid);

        int GetNonServiceReasonRecNid(string recKey);
        string GetNonServiceReasonRecKey(int recNid);
        string GetNonServiceReasonRecName(int recNid);

        int /* PaymentTermsNid */ GetPaymentTermsRecNid(string recKey);
        string GetPaymentTermsRecKey(int recNid);
        string GetPaymentTermsRecName(int recNid);

        int GetOrderTypeRecNid(string recKey);
        string GetOrderTypeRecKey(int recNid);
        string GetOrderTypeRecName(int recNid);

        int GetTransferTypeRecNid(string recKey);
        string GetTransferTypeRecKey(int recNid);
        string GetTransferTypeRecName(int recNid);

        int GetDeliveryChargeRecNid(string recKey);
        string GetDeliveryChargeRecKey(int recNid);
        string GetDeliveryChargeRecName(int recNid);

        int GetItemWriteoffRecNid(string recKey);
        string GetItemWriteoffRecKey(int recNid);
        string GetItemWriteoffRecName(int recNid);

        int GetPriceBasisRecNid(string recKey);
        string GetPriceBasisRecKey(int recNid);
        string GetPriceBasisRecName(int recNid);

        int GetLedgerBatchRecNid(string recKey);
        string GetLedgerBatchRecKey(int recNid);
        string GetLedgerBatchRecName(int recNid);

        int GetInventoryBatchRecNid(string recKey);
        string GetInventoryBatchRecKey(int recNid);
        string GetInventoryBatchRecName(int recNid);

        int GetSupRecNid(string recKey);
        string GetSupRecKey(int recNid);
        string GetSupRecName(int recNid);

        int GetShipperRecNid(string recKey);
        string GetShipperRecKey(int recNid);
        string GetShipperRecName(int recNid);

        /// <summary>
        /// States break the triplet pattern: a single lookup by key returns a whole StateRecord.
        /// </summary>
        StateRecord GetStateRecord(string recKey);

        int GetPurchaseCategoryRecNid(string recKey);
        string GetPurchaseCategoryRecKey(int recNid);
        string GetPurchaseCategoryRecName(int recNid);

        int GetPlantRecNid(string recKey);
        string GetPlantRecKey(int recNid);
        string GetPlantRecName(int recNid);

        int GetARWriteoffRecNid(string recKey);
        string GetARWriteoffRecKey(int recNid);
        string GetARWriteoffRecName(int recNid);

        int GetVoidReasonRecNid(string recKey);
        string GetVoidReasonRecKey(int recNid);
        string GetVoidReasonRecName(int recNid);

        int GetEquipRecNid(string recKey);
        string GetEquipRecKey(int recNid);
        string GetEquipRecName(int recNid);
        /// <summary>
        /// Adds an includeRecKey flag to the equipment name lookup, so one nid can give a name with
        /// or without its key.
        /// </summary>
        string GetEquipFullName(int recNid, bool includeRecKey);

        int GetCategoryRecNid(string recKey);
        string GetCategoryRecKey(int recNid);
        string GetCategoryRecName(int recNid);

        int GetManufacturerRecNid(string recKey);
        string GetManufacturerRecKey(int recNid);
        string GetManufacturerRecName(int recNid);

        int GetEquipmentTypeRecNid(string recKey);
        string GetEquipmentTypeRecKey(int recNid);
        string GetEquipmentTypeRecName(int recNid);

        int GetEquipmentModelRecNid(string recKey);
        string GetEquipmentModelRecKey(int recNid);
        string GetEquipmentModelRecName(int recNid);

        int GetChainRecNid(string recKey);
        string GetChainRecKey(int recNid);
        string GetChainRecName(int recNid);

        int GetSalesChannelRecNid(string recKey);
        string GetSalesChannelRecKey(int recNid);
        string GetSalesChannelRecName(int recNid);

        int GetGeographicAreaRecNid(string recKey);
        string GetGeographicAreaRecKey(int recNid);
        string GetGeographicAreaRecName(int recNid);

        /// <summary>
        /// Takes the customer, an order number to leave aside and two decimal amounts, and returns
        /// an AvailableCreditInfo. CusNidMeetsAutoCODRequirements is a separate yes-or-no check.
        /// </summary>
        AvailableCreditInfo GetAvailableCreditInfo(int CusNid, int OrderNumberToIgnore, decimal TotalChargedOrCredited, decimal NewPaymentsOrCredits);
        bool CusNidMeetsAutoCODRequirements(int CusNid);

        bool NeverUseHistoricalPriceForReturns { get; }
        bool PreserveQuotedDiscountsAfterPartitioning { get; }

        bool OrderTypeIgnoresReturnPartitioning(int orderTypeNid);
        bool OrderTypeDoesNotChargeCrv(int orderTypeNid);

        bool OrderTypeIsExcludedFromOneStopDiscounting(int orderTypeNid);

        int LiquorLicenseExpirationGracePeriod { get; }
        bool StrictLiquorLicenseEnforcement { get; }
        /// <summary>
        /// Follows the try pattern: the bool reports success and the out DateTime? carries the
        /// date. The item nid is part of the input, so conversion can differ by item.
        /// </summary>
        bool ConvertTextToDate(out System.DateTime? date, string input, int itemNid);

        /// <summary>
        /// Survey lookups are generic over a table named by string. The RecNidSet carries the nids
        /// already selected.
        /// </summary>
        IEnumerable<RecNidAndRecName> GetUxSurveyRecordChoices(string TableName, RecNidSet SelectedRecNids);
        string GetUxSurveyRecordName(string TableName, int RecNid);
        IEnumerable<OrderMinimum> GetMinimumOrderQuantities(int CusNid);
        TinyOrderLineInfo[] GetRelatedOrderLinesForMinimumOrderQuantities(int orderNumber, int cusNid, int drvEmpNid, System.DateTime shippedDate);
        /// <summary>
        /// Takes an OrderCalculatorCache, the same type IDrCrOrder exposes, plus a delivery charge
        /// nid and a sales history date.
        /// </summary>
        IEnumerable<TinyOrderLineWithPricingInfo> GetRelatedOrderLinesForDeliveryCharge(int orderNumber, int cusNid, int drvEmpNid, int deliveryChargeNid, System.DateTime salesHistoryDate, OrderCalculatorCache orderCalculatorCache);

        int GetCustomerDeliveryChargePaymentTermNid(int cusNid);

        /// <summary>
        /// Vending lookups: a product set by warehouse, and two fill-unit flags by equipment nid.
        /// The flags are separate bools rather than one mode value.
        /// </summary>
        int GetVendProductSetNid(int WhseNid);
        bool VendFillsAreByCount(int equipNid);
        bool VendFillsAreInCases(int equipNid);

        bool PromoIsAdditionFeeIgnoresHistoryForReturns(int PromoSectionNid);

        /// <summary>
        /// The warehouse-keyed layer rounding getters here are grouped by name with the three
        /// WarehouseUses flags below. Each mode has its own item source and, where present, its own
        /// decimal minimum.
        /// </summary>
        IEnumerable<PalletOptimizationLayerPickItem> GetLayerRoundingPickItemsForWarehouse(int whseNid);
        IEnumerable<PalletOptimizationLayerFillerItem> GetLayerRoundingPackageFillItemsForWarehouse(int whseNid);
        RecNidSet GetLayerRoundingPercentCompleteItems(int whseNid);
        decimal GetLayerRoundingPercentCompleteMinimum(int whseNid);
        decimal GetLayerRoundingPackageFillPercentMinimum(int whseNid);
        /// <summary>
        /// Customer-side layer checks: whether the customer permits layer rounding, and an int
        /// count of cases per layer for an item on that customer's pallet.
        /// </summary>
        bool CustomerAllowsLayerRounding(int cusNid);
        int GetCasesPerLayerForCustomerPallet(int cusNid, int itemNid);
        bool WarehouseUsesLayerPickLayerRounding(int whseNid);
        bool WarehouseUsesPercentCompleteLayerRounding(int whseNid);
        bool WarehouseUsesPackageFillLayerRounding(int whseNid);

        /// <summary>
        /// The DEX location override is looked up by customer, company and category nid together,
        /// and returns a string.
        /// </summary>
        string GetDEXLocationOverride(int cusNid, int companyNid, int catNid);
        bool OrderCanBeUsedForDEX(Order orderToCheck);
        RecNidSet GetCountyBlacklistedBrands(int countyNid);

        bool IsCustomerInStateCompliance(int cusNid);
        /// <summary>
        /// Both take nullable ints, so a missing hold code or promo code can be passed directly,
        /// and the implementation decides the answer for null.
        /// </summary>
        bool HoldCodeIsNoSell(int? holdCodeNid);
        bool PromoCodeIsIncludedInSalesTax(int? promoCode);

        /// <summary>
        /// The rebate allowance is one flag for the whole cache, while the sample check below is
        /// made per order type nid.
        /// </summary>
        bool AllowSupplierRebatesOnSamples { get; }
        bool OrderTypeIsForSamples(int orderTypeNid);
    }

    /// <summary>
    /// A read-only interface that is consumed by the BuffaloLedger dll to build a CusPaymentLine
    /// </summary>
    public interface IDrCrCusCharge
    {
        /// <summary>
        /// The ledger-requirement members mirror IDrCrCusPayment. This interface adds Note and
        /// ReversesCusPaymentNid on top of them.
        /// </summary>
        int CusChargeNid { get; }

        #region For SplitLogicWrapper
        string BankDepositID { get; }
        #endregion

        #region BufflaloLedger  Requirements
        //These must exist for CusPaymentLines to be built in the DrCrLedger dll
        int LedgerBatchNid { get; }
        eLedgerSource? LedgerSource { get; }

        /// <summary>
        /// Dr_Amount and Cr_Amount are int? here, while the Dr_ and Cr_ members on the transfer,
        /// order and apply interfaces are plain int. Callers must handle a missing value for
        /// charges and payments.
        /// </summary>
        int? Dr_Amount { get; }
        int? Cr_Amount { get; }

        int /* CompanyNid */ CompanyNid { get; }
        /// <summary>
        /// The batch entry date is non-nullable. The decimal Amount is kept separate from the int
        /// Dr_ and Cr_ members.
        /// </summary>
        System.DateTime BatchEntryDate { get; }
        decimal Amount { get; }
        #endregion

        string Note { get; }
        //Lets us know if this cus charge is reversing another cus payment (as in the case of a quantity  rejected line).  If null the this cus charge is not a reverse.
        int? ReversesCusPaymentNid { get; }
    }

    /// <summary>
    /// A read-only interface that is consumed by the BuffaloLedger dll to build a CusPaymentLine
    /// </summary>
    public interface IDrCrCusPayment
    {
        /// <summary>
        /// Carries the same ledger members as IDrCrCusCharge, including the nullable LedgerSource
        /// and Dr_/Cr_ amounts, but has no note and no reversal link.
        /// </summary>
        int CusPaymentNid { get; }

        #region For SplitLogicWrapper
        string BankDepositID { get; }
        #endregion

        #region BufflaloLedger  Requirements
        //These must exist for CusPaymentLines to be built in the DrCrLedger dll
        int LedgerBatchNid { get; }
        eLedgerSource? LedgerSource { get; }

        int? Dr_Amount { get; }
        int? Cr_Amount { get; }

        int /* CompanyNid */ CompanyNid { get; }
        System.DateTime BatchEntryDate { get; }
        decimal Amount { get; }
        #endregion


    }


    /// <summary>
    /// A read-only interface that is consumed by the BuffaloLedger dll to build CusPaymentLineApplies
    /// </summary>
    public interface IDrCrCusPaymentApply
    {
        #region For SplitLogicWrapper
        /// <summary>
        /// LineItemNid is nullable, so an apply need not point at a line item.
        /// </summary>
        int? LineItemNid { get; }
        #endregion

        #region BufflaloLedger  Requirements
        //These must exist for CusPaymentLines to be built in the DrCrLedger dll
        int? LedgerBatchNid { get; }
        /// <summary>
        /// The batch nid above is int? here, unlike the non-nullable batch nid on charges,
        /// payments, transfers, orders and purchases.
        /// </summary>
        System.DateTime BatchEntryDate { get; }
        /// <summary>
        /// The source payment and both company nids are nullable. A cross-company apply is
        /// described by the From and To company pair.
        /// </summary>
        int? FromCusPaymentNid { get; }
        int? FromCompanyNid { get; }
        int? ToCompanyNid { get; }

        decimal Amount { get; }

        /// <summary>
        /// Four transfer kinds each carry a non-nullable Dr_ and Cr_ int pair: in and out, for both
        /// plain and credit transfers.
        /// </summary>
        int Dr_TransferInAmount { get; }
        int Cr_TransferInAmount { get; }

        int Dr_TransferOutAmount { get; }
        int Cr_TransferOutAmount { get; }

        int Dr_CreditTransferInAmount { get; }
        int Cr_CreditTransferInAmount { get; }

        int Dr_CreditTransferOutAmount { get; }
        int Cr_CreditTransferOutAmount { get; }

        /// <summary>
        /// Reversal is a flag here, whereas IDrCrCusCharge names the reversed payment by nid.
        /// </summary>
        bool IsReversingApply { get; }

        #endregion


    }

    /// <summary>
    /// A read-only interface that is consumed by the BuffaloLedger dll to build InventoryTransferline
    /// </summary>
    public interface IDrCrItemTransfer
    {
        #region For SplitLogicWrapper
        /// <summary>
        /// The ticket number sits in the wrapper region, apart from the ledger members that follow.
        /// </summary>
        int TicketNumber { get; }
        #endregion

        #region BuffaloLedger Requirements
        int LedgerBatchNid { get; }
        /// <summary>
        /// Two non-nullable dates: a verified date and an expected transfer date.
        /// </summary>
        System.DateTime VerifiedDate { get; }
        System.DateTime ExpectedTransferDate { get; }
        /// <summary>
        /// Both ends are host warehouse nids, the kind GetHostWhseNid returns.
        /// IsWarehouseToWarehouse is its own flag and is not derived from them here.
        /// </summary>
        int FromHostWhseNid { get; }
        int ToHostWhseNid { get; }
        bool IsWarehouseToWarehouse { get; }
        /// <summary>
        /// Lines are exposed as an IEnumerable of IDrCrItemTransferLine, the interface declared
        /// next.
        /// </summary>
        IEnumerable<IDrCrItemTransferLine> DrCrItemTransferLines { get; }
        #endregion

    }

    /// <summary>
    /// A read-only interface that is consumed by the BuffaloLedger dll to build InventoryTransferline
    /// </summary>
    public interface IDrCrItemTransferLine
    {
        #region For SplitLogicWrapper
        int ItemNid { get; }
        #endregion

        #region BuffaloLedger Requirements
        /// <summary>
        /// The from-side unit cost, deposit and freight are required decimals. The to-side cost and
        /// the W2W excise and differential values are nullable.
        /// </summary>
        decimal FromUnitCost { get; }
        decimal FromUnitDeposit { get; }
        decimal W2WFreightCost { get; }
        decimal? ToUnitCost { get; }
        decimal? W2WFromUnitExciseTax { get; }
        decimal? W2WToUnitExciseTax { get; }
        decimal? W2WCostDifferential { get; }

        //these are for repacks 
        int QtyShipped { get; }
        /// <summary>
        /// Shipped, writeoff and repacked quantities are separate ints on each line, next to the
        /// line's own from and to company nids.
        /// </summary>
        int QtyWriteoff { get; }
        int QtyRepacked { get; }
        int ToCompanyNid { get; }
        int FromCompanyNid { get; }

        /// <summary>
        /// Every Dr_ member below has a Cr_ member with the same suffix, so adding a posting
        /// component means adding both sides.
        /// </summary>
        int Dr_TransferOutCost { get; }
        int Dr_TransferInCost { get; }
        int Dr_RepackCost { get; }
        int Dr_WriteoffCost { get; }
        int Dr_RepackSupplierDeposit { get; }
        int Dr_TransferOutSupplierDeposit { get; }
        int Dr_TransferInSupplierDeposit { get; }
        int Dr_WriteoffSupplierDeposit { get; }
        /// <summary>
        /// Freight has three variants: a plain W2W freight pair, plus transfer-in and transfer-out
        /// pairs.
        /// </summary>
        int Dr_W2WFreightCost { get; }
        int Dr_TransferInW2WFreightCost { get; }
        int Dr_TransferOutW2WFreightCost { get; }
        int Dr_TransferInW2WExciseTax { get; }
        int Dr_TransferOutW2WExciseTax { get; }
        int Dr_TransferInW2WCostDifferential { get; }
        int Dr_TransferOutW2WCostDifferential { get; }
        
        int Cr_TransferOutCost { get; }
        int Cr_TransferInCost { get; }
        int Cr_RepackCost { get; }
        int Cr_WriteoffCost { get; }
        int Cr_RepackSupplierDeposit { get; }
        int Cr_TransferOutSupplierDeposit { get; }
        int Cr_TransferInSupplierDeposit { get; }
        int Cr_WriteoffSupplierDeposit { get; }
        int Cr_W2WFreightCost { get; }
        int Cr_TransferInW2WFreightCost { get; }
        int Cr_TransferOutW2WFreightCost { get; }
        int Cr_TransferInW2WExciseTax { get; }
        int Cr_TransferOutW2WExciseTax { get; }
        int Cr_TransferInW2WCostDifferential { get; }
        int Cr_TransferOutW2WCostDifferential { get; }

        /// <summary>
        /// A single accrued payable account nid, outside the Dr_/Cr_ pairs.
        /// </summary>
        int AccruedPayableAccountNid {get;}
        #endregion

    }

    /// <summary>
    /// A read-only interface that is consumed by the BuffaloLedger dll to build OrderLine
    /// </summary>
    public interface IDrCrOrder
    {
        #region For SplitLogicWrapper
        /// <summary>
        /// The send flag sits in the wrapper region beside the order number, apart from the ledger
        /// members.
        /// </summary>
        bool SendToDrCrTable { get; }
        int OrderNumber { get; }
        #endregion

        #region BuffaloLedger Requirements
        //These must exist for Order to be built in the DrCrLedger dll
        int CompanyNid { get; }
        System.DateTime SalesHistoryDate { get; }

        int LedgerBatchNid { get; }

        string DriverDiscrepancyBankDepositID { get; }

        /// <summary>
        /// SalesTax and seven split tax decimals each have a matching Dr_ and Cr_ int below, as do
        /// DiscountAmt and TotalFreight.
        /// </summary>
        decimal SalesTax { get; }
        decimal SalesTaxState { get; }
        decimal SalesTaxStateB { get; }
        decimal SalesTaxStateC { get; }
        decimal SalesTaxCounty { get; }
        decimal SalesTaxCity { get; }
        decimal SalesTaxLocal { get; }
        decimal SalesTaxWholesale { get; }

        decimal DiscountAmt { get; }
        decimal TotalFreight { get; }

        int Dr_SalesTax { get; }
        int Dr_SalesTaxState { get; }
        int Dr_SalesTaxStateB { get; }
        int Dr_SalesTaxStateC { get; }
        int Dr_SalesTaxCounty { get; }
        int Dr_SalesTaxCity { get; }
        int Dr_SalesTaxLocal { get; }
        int Dr_SalesTaxWholesale { get; }
        int Dr_DiscountAmt { get; }
        int Dr_TotalFreight { get; }

        int Cr_SalesTax { get; }
        int Cr_SalesTaxState { get; }
        int Cr_SalesTaxStateB { get; }
        int Cr_SalesTaxStateC { get; }
        int Cr_SalesTaxCounty { get; }
        int Cr_SalesTaxCity { get; }
        int Cr_SalesTaxLocal { get; }
        int Cr_SalesTaxWholesale { get; }
        int Cr_DiscountAmt { get; }
        int Cr_TotalFreight { get; }

        /// <summary>
        /// Exposes the OrderCalculatorCache, the type GetRelatedOrderLinesForDeliveryCharge takes.
        /// </summary>
        OrderCalculatorCache OrderCalculatorCache { get; }
        /// <summary>
        /// Lines come as IDrCrOrderLine, declared next.
        /// </summary>
        IEnumerable<IDrCrOrderLine> DrCrOrderLines { get; }
        #endregion
    }

    /// <summary>
    /// A read-only interface that is consumed by the BuffaloLedger dll to build OrderLine
    /// </summary>
    public interface IDrCrOrderLine
    {
        #region For SplitLogicWrapper
        int ItemNid { get; }
        #endregion

        #region BuffaloLedger Requirements
        /// <summary>
        /// The per-unit decimals sit beside QtyShipped. The interface does not multiply them, so
        /// turning a unit amount into a line total is left to the consumer.
        /// </summary>
        int QtyShipped { get; }
        decimal UnitPrice { get; }
        decimal UnitDisc { get; }
        /// <summary>
        /// Three flags mark discount-only, inventory-affecting and billing-code lines.
        /// HasInventoryImpact shares its name with the IDatabaseCache method that takes an item
        /// nid.
        /// </summary>
        bool IsDiscountOnlyLine { get; }
        bool HasInventoryImpact { get; }
        bool IsBillingCode { get; }
        decimal UnitDeposit { get; }

        decimal UnitExciseTax { get; }
        decimal CityExciseTax { get; }
        decimal UnitCRV { get; }

        decimal UnitSplitCaseCharge { get; }

        decimal UnitDeliveryCharge { get; }
        decimal UnitFreight { get; }
        decimal RebateAmount { get; }
        decimal UnitCost { get; }
        decimal CarrierDeposit { get; }
        decimal BagCredit { get; }
        decimal StatePickupCredit { get; }

        /// <summary>
        /// The CCF, CMA and CTM amounts come in nullable off and on pairs. Each matches Dr_ and Cr_
        /// OffInvoice and OnInvoice members below.
        /// </summary>
        decimal? CCFOffAmt { get; }
        decimal? CCFOnAmt { get; }
        decimal? CMAOffAmt { get; }
        decimal? CMAOnAmt { get; }
        decimal? CTMOffAmt { get; }
        decimal? CTMOnAmt { get; }

        /// <summary>
        /// Each Dr_ member here has a Cr_ member with the same suffix further down.
        /// </summary>
        int Dr_Price { get; }
        int Dr_Discount { get; }
        int Dr_Deposit { get; }
        int Dr_CarrierDeposit { get; }
        int Dr_BagCredit { get; }
        int Dr_StatePickupCredit { get; }
        int Dr_RebateAmount { get; }
        int Dr_Cost { get; }

        int Dr_ExciseTax { get; }
        int Dr_CityExciseTax { get; }
        int Dr_CRV { get; }

        int Dr_SplitCaseCharge { get; }

        int Dr_DeliveryCharge { get; }
        int Dr_FreightCharge { get; }

        int Dr_CCFOffInvoice { get; }
        int Dr_CCFOnInvoice { get; }
        int Dr_CMAOffInvoice { get; }
        int Dr_CMAOnInvoice { get; }
        int Dr_CTMOffInvoice { get; }
        int Dr_CTMOnInvoice { get; }

        int Cr_Price { get; }
        int Cr_Discount { get; }
        int Cr_Deposit { get; }
        int Cr_CarrierDeposit { get; }
        int Cr_BagCredit { get; }
        int Cr_StatePickupCredit { get; }
        int Cr_RebateAmount { get; }
        int Cr_Cost { get; }

        int Cr_ExciseTax { get; }
        int Cr_CityExciseTax { get; }
        int Cr_CRV { get; }

        int Cr_SplitCaseCharge { get; }

        int Cr_DeliveryCharge { get; }
        int Cr_FreightCharge { get; }

        int Cr_CCFOffInvoice { get; }
        int Cr_CCFOnInvoice { get; }
        int Cr_CMAOffInvoice { get; }
        int Cr_CMAOnInvoice { get; }
        int Cr_CTMOffInvoice { get; }
        int Cr_CTMOnInvoice { get; }
        #endregion
    }

    /// <summary>
    /// A read-only interface that is consumed by the BuffaloLedger dll to build PurchaseLine
    /// </summary>
    public interface IDrCrPurchase
    {
        #region For SplitLogicWrapper
        /// <summary>
        /// The ticket number sits in the wrapper region, apart from the ledger members that follow.
        /// </summary>
        int TicketNumber { get; }
        #endregion

        #region BuffaloLedger Requirements
        int LedgerBatchNid { get; }

        int CompanyNid { get;}

        /// <summary>
        /// Supplier and freight billing each pair a nullable bill-by nid with a nullable
        /// confirmation date.
        /// </summary>
        int? SupplierBillByNid { get; }
        DateTime? ReceiveConfirmedDate { get; }

        int? FreightBillByNid { get; }
        DateTime? FreightBillConfirmedDate { get; }

        /// <summary>
        /// ReceivedDate may be null, while ExpectedDate is always present.
        /// </summary>
        DateTime? ReceivedDate { get; }
        DateTime ExpectedDate { get; }

        /// <summary>
        /// Supplier invoice and freight bill numbers are strings. Their AP company and export batch
        /// nids are nullable.
        /// </summary>
        string SupplierInvoiceNum { get; }
        int? SupplierAPCompanyNid { get; }
        int? SupplierAPExportBatchNid { get; }
        int? ShipperAPExportBatchNid { get; }

        string FreightBillNum { get; }
        int? FreightAPCompanyNid { get; }

        /// <summary>
        /// Freight and excise tax each have a single classification flag.
        /// </summary>
        bool FreightIsShipperCost { get; }

        bool ExciseTaxIsInternalCost { get; }

        /// <summary>
        /// Ten cost components each carry three flags across these three blocks: shipper, supplier
        /// and internal. The interface does not require exactly one of the three to be true.
        /// </summary>
        bool CostComponent1IsShipperCost { get; }
        bool CostComponent2IsShipperCost { get; }
        bool CostComponent3IsShipperCost { get; }
        bool CostComponent4IsShipperCost { get; }
        bool CostComponent5IsShipperCost { get; }
        bool CostComponent6IsShipperCost { get; }
        bool CostComponent7IsShipperCost { get; }
        bool CostComponent8IsShipperCost { get; }
        bool CostComponent9IsShipperCost { get; }
        bool CostComponent10IsShipperCost { get; }

        bool CostComponent1IsSupplierCost { get; }
        bool CostComponent2IsSupplierCost { get; }
        bool CostComponent3IsSupplierCost { get; }
        bool CostComponent4IsSupplierCost { get; }
        bool CostComponent5IsSupplierCost { get; }
        bool CostComponent6IsSupplierCost { get; }
        bool CostComponent7IsSupplierCost { get; }
        bool CostComponent8IsSupplierCost { get; }
        bool CostComponent9IsSupplierCost { get; }
        bool CostComponent10IsSupplierCost { get; }

        bool CostComponent1IsInternalCost { get; }
        bool CostComponent2IsInternalCost { get; }
        bool CostComponent3IsInternalCost { get; }
        bool CostComponent4IsInternalCost { get; }
        bool CostComponent5IsInternalCost { get; }
        bool CostComponent6IsInternalCost { get; }
        bool CostComponent7IsInternalCost { get; }
        bool CostComponent8IsInternalCost { get; }
        bool CostComponent9IsInternalCost { get; }
        bool CostComponent10IsInternalCost { get; }

        /// <summary>
        /// One decimal total for the purchase, followed by its lines as an IEnumerable of
        /// IDrCrPurchaseLine.
        /// </summary>
        decimal TotalChargedOrCredited { get; }

        IEnumerable<IDrCrPurchaseLine> DrCrPurchaseLines { get; }
        #endregion

    }

}
