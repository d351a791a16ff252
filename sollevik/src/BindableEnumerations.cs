/*
 * Declares the enumerations that identify customer and item fields, scheduler tasks and date-range
 * kinds, plus the status and audit codes used for stock movement, palletizing, picking and order
 * logging. The types hold no logic. Many members carry a System.ComponentModel
 * DescriptionAttribute whose text is a display label, readable by reflection on the enum field. A
 * member without an initializer takes the previous member's value plus one, so one explicit value
 * fixes every implicit member after it. Inserting or reordering members in an implicit run
 * renumbers everything that follows, while appending at the end leaves existing numbers intact.
 */
using System;
using System.ComponentModel;

namespace sollevik
{
    /// <summary>
    /// The underlying type is int, and it has to stay that way because the numbering starts at 0
    /// with CusNid and goes well past 255. Every member except CusFlag20 is numbered implicitly, so
    /// a value depends only on the member's position and on the explicit 80 given to CusFlag20.
    /// Description texts are labels, not keys. Two members here share the same text, so mapping a
    /// description back to a member is not one-to-one.
    /// </summary>
    public enum eCusField
    {
        /// <summary>
        /// CusNid is 0, which also makes it the value of any eCusField field or array slot that has
        /// never been assigned.
        /// </summary>
        [Description("Customer ID")]
        CusNid,
        [Description("Customer Code")]
        CusKey,
        [Description("Customer Name")]
        CusName,
        [Description("Designated Warehouse")]
        CustomerWarehouse,
        [Description("Channel")]
        Channel,
        [Description("Chain")]
        Chain,
        [Description("Account Manager")]
        AccountManager,
        [Description("Sales Person")]
        SalesPerson,
        [Description("Geographic Area")]
        GeographicArea,
        [Description("Secondary Address (Ship To)")]
        ShipAdr2,
        [Description("City (Ship To)")]
        ShipCity,
        [Description("State (Ship To)")]
        ShipState,
        [Description("Zip Code (Ship To)")]
        ShipZip,
        [Description("Premise Type")]
        PremiseType,
        /// <summary>
        /// SlsEmp1Nid through SlsEmp5Nid take 14 to 18 in order. The numbered series is split:
        /// SlsEmp6Nid to SlsEmp10Nid sit much further down, so adding n to SlsEmp1Nid stops giving
        /// employee n once n passes 5.
        /// </summary>
        [Description("Sales Employee #1")]
        SlsEmp1Nid,
        [Description("Sales Employee #2")]
        SlsEmp2Nid,
        [Description("Sales Employee #3")]
        SlsEmp3Nid,
        [Description("Sales Employee #4")]
        SlsEmp4Nid,
        [Description("Sales Employee #5")]
        SlsEmp5Nid,
        [Description("Service Type")]
        ServiceType,
        [Description("Allow Displays On Location")]
        AllowsDisplaysOnLocationFlag_Text,
        [Description("Has Liquor License (Flag)")]
        HasLiquorLicenseFlag_Text,
        [Description("Delivery Route")]
        DeliveryRoute,
        [Description("Sales Route")]
        SalesRoute,
        [Description("District Manager")]
        DistrictManager,
        [Description("Coors Territory (Flag)")]
        CoorsTerritoryFlag_Text,
        [Description("Coors Military (Flag)")]
        CoorsMilitaryFlag_Text,
        [Description("Has Draft Beer (Flag)")]
        HasDraftBeerFlag_Text,
        [Description("MillerCoors Class of Trade")]
        MillerClassOfTrade,
        [Description("MillerCoors Customer (Flag)")]
        MillerCustomerFlag_Text,
        [Description("MillerCoors Industry Volume Segment")]
        MillerIndustryVolume_Text,
        [Description("MillerCoors Patron Ethnicity")]
        MillerPatronEthnicity_Text,
        [Description("MillerCoors Off-Premise (Flag)")]
        MillerOffPremiseFlag_Text,
        [Description("MillerCoors Chain Status")]
        MillerChainStatus_Text,
        [Description("MillerCoors Package Type")]
        MillerPackageType_Text,
        [Description("MillerCoors Patron Age")]
        MillerPatronAge_Text,
        [Description("MillerCoors Patron Lifestyle")]
        MillerPatronLifestyle_Text,
        [Description("DriveTap Industry Volume Segment")]
        SrsIndustryVolume,
        [Description("AR Type")]
        ARType,
        [Description("MillerCoors Channel")]
        MillerChannel,
        [Description("Contact Name")]
        ContactName,
        [Description("Contact Phone")]
        ContactPhone,
        [Description("Contact Fax")]
        ContactFax,
        [Description("Contact Email")]
        ContactEmail,
        [Description("Web Site")]
        WebSite,
        [Description("May Buy Strong Beer")]
        MayBuyStrongBeer,
        [Description("Customer Global Identification Number")]
        CustomerGLN,
        [Description("Outlet Global Identification Number")]
        OutletGLN,
        [Description("Bev Co Customer (Flag)")]
        IsBevCo,
        [Description("ShelfLink Customer (Flag)")]
        IsRedBullShelf,
        [Description("CoolLink Customer (Flag)")]
        IsRedBullOnPremise,
        [Description("Faygo Bonus Customer (Flag)")]
        IsFaygoBonus,
        [Description("VisiCooler Customer (Flag)")]
        IsVisiCooler,
        [Description("Impact Customer (Flag)")]
        IsImpact,
        [Description("Micro- Import Customer (Flag)")]
        IsMicroImport,
        /// <summary>
        /// MainDeliveryDriver is 55 and is a separate member from MainDeliveryDriverNumber, which
        /// is declared much later with a much larger value. SalesPerson (7) and SalesPersonNumber
        /// are split the same way.
        /// </summary>
        [Description("Main Delivery Driver")]
        MainDeliveryDriver,
        [Description("Special Request Sell Customer (Flag)")]
        SrsCustomerFlag,
        [Description("Liquor License #")]
        LiquorLicenseNumber,
        [Description("Liquor License Expiration Date")]
        LiquorLicenseExpirationDate,
        /// <summary>
        /// CusFlag1 gets 59 only because LiquorLicenseExpirationDate before it is 58. CusFlag1 to
        /// CusFlag19 then run from 59 to 77, the same numbers ItemFlag1 to ItemFlag19 hold in
        /// eItemField, where ItemFlag1 is pinned to 59 explicitly.
        /// </summary>
        [Description("Customer Flag #1")]
        CusFlag1,
        [Description("Customer Flag #2")]
        CusFlag2,
        [Description("Customer Flag #3")]
        CusFlag3,
        [Description("Customer Flag #4")]
        CusFlag4,
        [Description("Customer Flag #5")]
        CusFlag5,
        [Description("Customer Flag #6")]
        CusFlag6,
        [Description("Customer Flag #7")]
        CusFlag7,
        [Description("Customer Flag #8")]
        CusFlag8,
        [Description("Customer Flag #9")]
        CusFlag9,
        [Description("Customer Flag #10")]
        CusFlag10,
        [Description("Customer Flag #11")]
        CusFlag11,
        [Description("Customer Flag #12")]
        CusFlag12,
        [Description("Customer Flag #13")]
        CusFlag13,
        [Description("Customer Flag #14")]
        CusFlag14,
        [Description("Customer Flag #15")]
        CusFlag15,
        [Description("Customer Flag #16")]
        CusFlag16,
        [Description("Customer Flag #17")]
        CusFlag17,
        [Description("Customer Flag #18")]
        CusFlag18,
        [Description("Customer Flag #19")]
        CusFlag19,
        /// <summary>
        /// The explicit 80 breaks the run. CusFlag19 is 77, so without the initializer this member
        /// would be 78; with it, 78 and 79 name no member at all. Everything below counts on from
        /// 80, so ShipAdr1 is 81, and removing this initializer would shift every later member down
        /// by two.
        /// </summary>
        [Description("Customer Flag #20")]
        CusFlag20 = 80,
        /// <summary>
        /// ShipAdr1 lands at 81, away from ShipAdr2, ShipCity, ShipState and ShipZip at 9 to 12, so
        /// the ship-to address members do not form one numeric range.
        /// </summary>
        [Description("Address")]
        ShipAdr1,
        /// <summary>
        /// IsClosed is 82. IsClosedNote, declared far below, is an unrelated number, so the two
        /// cannot be paired by offset.
        /// </summary>
        [Description("Is Closed")]
        IsClosed,
        [Description("Area Manager")]
        AreaManager,
        [Description("Chain Manager")]
        ChainManager,
        [Description("Red Bull Channel")]
        RedBullChannel,
        [Description("Red Bull Buying Group")]
        RedBullBuyingGroup,
        [Description("Red Bull Tier")]
        RedBullTier,
        /// <summary>
        /// CusFlag21 to CusFlag40 run from 88 to 107. Flag n therefore equals n plus 58 for flags 1
        /// to 19, exactly 80 for flag 20 and n plus 67 from flag 21 on, so any arithmetic from a
        /// flag number to its member must handle all three cases. Worked: CusFlag21 is 21 + 67 = 88
        /// and CusFlag40 is 40 + 67 = 107.
        /// </summary>
        [Description("Customer Flag #21")]
        CusFlag21,
        [Description("Customer Flag #22")]
        CusFlag22,
        [Description("Customer Flag #23")]
        CusFlag23,
        [Description("Customer Flag #24")]
        CusFlag24,
        [Description("Customer Flag #25")]
        CusFlag25,
        [Description("Customer Flag #26")]
        CusFlag26,
        [Description("Customer Flag #27")]
        CusFlag27,
        [Description("Customer Flag #28")]
        CusFlag28,
        [Description("Customer Flag #29")]
        CusFlag29,
        [Description("Customer Flag #30")]
        CusFlag30,
        [Description("Customer Flag #31")]
        CusFlag31,
        [Description("Customer Flag #32")]
        CusFlag32,
        [Description("Customer Flag #33")]
        CusFlag33,
        [Description("Customer Flag #34")]
        CusFlag34,
        [Description("Customer Flag #35")]
        CusFlag35,
        [Description("Customer Flag #36")]
        CusFlag36,
        [Description("Customer Flag #37")]
        CusFlag37,
        [Description("Customer Flag #38")]
        CusFlag38,
        [Description("Customer Flag #39")]
        CusFlag39,
        [Description("Customer Flag #40")]
        CusFlag40,
        /// <summary>
        /// TaxArea directly follows CusFlag40, so TaxArea, CustomerBuysAlcohol and RawSlsEmpNid are
        /// 108, 109 and 110.
        /// </summary>
        [Description("Tax Area")]
        TaxArea,
        [Description("Customer Buys Alcohol")]
        CustomerBuysAlcohol,
        [Description("Raw Sales Employee Number")]
        RawSlsEmpNid,
        [Description("Mail To Address")]
        MailAdr1,
        [Description("Secondary Mail To Address")]
        MailAdr2,
        [Description("Mail To City")]
        MailCity,
        [Description("Mail To State")]
        MailState,
        [Description("Mail To Zip Code")]
        MailZip,
        [Description("Warehouse Ship To Address")]
        WhseShipAdr1,
        [Description("Warehouse Ship To Secondary Address")]
        WhseShipAdr2,
        [Description("Warehouse Ship To City")]
        WhseShipCity,
        [Description("Warehouse Ship To State")]
        WhseShipState,
        [Description("Warehouse Ship To Zip Code")]
        WhseShipZip,
        [Description("Warehouse Mail To Address")]
        WhseMailAdr1,
        [Description("Warehouse Mail To Secondary Address")]
        WhseMailAdr2,
        [Description("Warehouse Mail To City")]
        WhseMailCity,
        [Description("Warehouse Mail To State")]
        WhseMailState,
        [Description("Warehouse Mail To Zip Code")]
        WhseMailZip,
        /// <summary>
        /// RawCusNid is 126, right after the two warehouse address blocks that occupy 116 to 125.
        /// </summary>
        [Description("Raw Customer Number")]
        RawCusNid,
        [Description("Retail (Flag)")]
        IsRetail,
        [Description("Military (Flag)")]
        IsMilitary,
        [Description("Wholesaler (Flag)")]
        IsWholesaler,
        [Description("Credit Limit")]
        CreditLimit,
        [Description("Date Acquired")]
        CusDateAcquired,
        [Description("Off Premise(Flag)")]
        IsOffPremise,
        [Description("Vendor ID")]
        VendorID,
        [Description("UX Field")]
        UxField,
        [Description("TDLinx Family Name")]
        TDLinxFamilyName,
        [Description("TDLinx Chain")]
        TDLinxChain,
        [Description("TDLinx DBA")]
        TDLinxDBA,
        [Description("TDLinx Store")]
        TDLinxStore,
        [Description("TDLinx Channel")]
        TDLinxChannel,
        [Description("TDLinx SubChannel")]
        TDLinxSubChannel,
        [Description("TDLinx FoodType")]
        TDLinxFoodType,
        [Description("TDLinx Neighborhood")]
        TDLinxNeighborhood,
        [Description("TDLinx Premise")]
        TDLinxPremise,
        /// <summary>
        /// The ten members starting here alternate a population member and an index member for each
        /// group, so every index member equals its population member plus one. Their descriptions
        /// are identifier-style strings rather than spaced labels like those above, and any display
        /// built from descriptions shows them exactly as written.
        /// </summary>
        [Description("Pinnacle92buff_White21_Pop")]
        White21Population,
        [Description("Pinnacle92buff_White21_Index")]
        White21Index,
        [Description("Pinnacle92buff_Black21_Pop")]
        Black21Population,
        [Description("Pinnacle92buff_Black21_Index")]
        Black21Index,
        [Description("Pinnacle92buff_Hispanic21_Pop")]
        Hispanic21Population,
        [Description("Pinnacle92buff_Hispanic21_Index")]
        Hispanic21Index,
        [Description("Pinnacle92buff_Asian21_Pop")]
        Asian21Population,
        [Description("Pinnacle92buff_Asian21_Index")]
        Asian21Index,
        [Description("Pinnacle92buff_Other21_Pop")]
        Other21Population,
        [Description("Pinnacle92buff_Other21_Index")]
        Other21Index,
        /// <summary>
        /// ProfileDI1 to ProfileDI20 are twenty consecutive values, 154 to 173. The digit in each
        /// member name is only its position in this run. The description text is what distinguishes
        /// the fields, and no member name can be derived from its description.
        /// </summary>
        [Description("ProfileDI15_color")]
        ProfileDI1,
        [Description("ProfileDI15_12MoPurch_over21")]
        ProfileDI2,
        [Description("ProfileDI15_Age_over_21")]
        ProfileDI3,
        [Description("ProfileDI15_HH")]
        ProfileDI4,
        [Description("Profiledi15_value_lower")]
        ProfileDI5,
        [Description("ProfileDI15_pop_per_sqMi_0000")]
        ProfileDI6,
        [Description("ProfileDI15_HSCompleted")]
        ProfileDI7,
        [Description("ProfileDI15_12monthFrequency3times")]
        ProfileDI8,
        [Description("ProfileDI15_PopSquareMile_0_1700")]
        ProfileDI9,
        [Description("ProfileDI15_SingleFamilyUnit_LessThan")]
        ProfileDI10,
        [Description("ProfileDI15_CredCardBroad_InclusiveAll")]
        ProfileDI11,
        [Description("ProfileDI15_12MoPurch_under21")]
        ProfileDI12,
        [Description("ProfileDI15_value_higher")]
        ProfileDI13,
        [Description("ProfileDI15_PopSquareMile_0001more")]
        ProfileDI14,
        [Description("ProfileDI15_VacatedMostRecently12Months")]
        ProfileDI15,
        [Description("ProfileDI15_BusinessOwner")]
        ProfileDI16,
        [Description("ProfileDI15_income")]
        ProfileDI17,
        [Description("ProfileDI15_pop_per_sqMi_0000000")]
        ProfileDI18,
        [Description("ProfileDI15_AddressResidenceType_Exact")]
        ProfileDI19,
        [Description("ProfileDI15_12Mo_Soon")]
        ProfileDI20,
        /// <summary>
        /// CommissionPct is 174, one after ProfileDI20. SalesRepCommission, DriverCommission and
        /// AccountManagerCommission follow four positions later as three consecutive values.
        /// </summary>
        [Description("Customer's Commission (Percent)")]
        CommissionPct,
        [Description("Bill To (Customer)")]
        BillTo,
        [Description("Customer Is Active (Flag)")]
        CusActiveFlag,
        [Description("Date Lost")]
        DateLost,
        [Description("Sales Representative's Commission (Percent)")]
        SalesRepCommission,
        [Description("Driver's Commission (Percent)")]
        DriverCommission,
        [Description("Account Manager's Commission (Percent)")]
        AccountManagerCommission,
        [Description("Store #")]
        StoreNum,
        [Description("G/L Group")]
        GLGroup,
        [Description("Main Delivery Driver #")]
        MainDeliveryDriverNumber,
        [Description("Sales Person #")]
        SalesPersonNumber,
        [Description("COA #")]
        CoANumber,
        [Description("COA Expiration")]
        CoAExpiration,
        [Description("Main Sales Person")]
        MainSalesPerson,
        [Description("Main Sales Person #")]
        MainSalesPersonNumber,
        [Description("Tax Exempt #")]
        TaxExemptNumber,
        [Description("Hold Code")]
        HoldCode,
        /// <summary>
        /// The sales hierarchy members come in six pairs, each a number member followed directly by
        /// its name member. A name member's value is therefore always its number member's value
        /// plus one.
        /// </summary>
        [Description("Sales Hierarchy Supervisor #")]
        SalesHierarchySupervisor,
        [Description("Sales Hierarchy Supervisor Name")]
        SalesHierarchySupervisorName,
        [Description("Sales Hierarchy Branch Manager #")]
        SalesHierarchyBranchManager,
        [Description("Sales Hierarchy Branch Manager Name")]
        SalesHierarchyBranchManagerName,
        [Description("Sales Hierarchy Sales Manager #")]
        SalesHierarchySalesManager,
        [Description("Sales Hierarchy Sales Manager Name")]
        SalesHierarchySalesManagerName,
        [Description("Sales Hierarchy General Sales Manager #")]
        SalesHierarchyGeneralSalesManager,
        [Description("Sales Hierarchy General Sales Manager Name")]
        SalesHierarchyGeneralSalesManagerName,
        [Description("Sales Hierarchy On Premise Manager #")]
        SalesHierarchyOnPremiseManager,
        [Description("Sales Hierarchy On Premise Manager Name")]
        SalesHierarchyOnPremiseManagerName,
        [Description("Sales Hierarchy Off Premise Manager #")]
        SalesHierarchyOffPremiseManager,
        [Description("Sales Hierarchy Off Premise Manager Name")]
        SalesHierarchyOffPremiseManagerName,
        [Description("EIN")]
        EIN,
        [Description("Territory")]
        Territory,
        [Description("May buy wine")]
        MayBuyWine,
        [Description("Promo Code Recipient")]
        PromoCodeRecName,
        [Description("Promo Code Supplier")]
        PromoCodeSupplierRecName,
        [Description("Promo Code Condition Description")]
        PromoCodeConditionDescription,
        [Description("Prospect Customer")]
        IsProspect,
        /// <summary>
        /// The second block of sales employees begins here. SlsEmp6Nid to SlsEmp10Nid are
        /// consecutive among themselves but far from SlsEmp1Nid to SlsEmp5Nid (14 to 18). Worked:
        /// SlsEmp10Nid minus SlsEmp6Nid is 4, but SlsEmp6Nid minus SlsEmp5Nid is well over 100.
        /// </summary>
        [Description("Sales Employee #6")]
        SlsEmp6Nid,
        [Description("Sales Employee #7")]
        SlsEmp7Nid,
        [Description("Sales Employee #8")]
        SlsEmp8Nid,
        [Description("Sales Employee #9")]
        SlsEmp9Nid,
        [Description("Sales Employee #10")]
        SlsEmp10Nid,
        [Description("Coke Trade Channel")]
        CokeTradeChannel,
        [Description("Coke Sub Trade Channel")]
        CokeSubTradeChannel,
        [Description("Coke Customer Activity Cluster")]
        CokeCustomerActivityCluster,
        [Description("Coke Global Customer")]
        CokeGlobalCustomer,
        [Description("Coke Trade Name")]
        CokeTradeName,
        [Description("Service zone")]
        ServiceZone,
        [Description("Coke Business Type")]
        CokeBusinessType,
        [Description("Coke USA Demographic Classification")]
        CokeUSADemo,
        [Description("Coke Outlet Type")]
        CokeOutletType,
        [Description("Dr Pepper National Agreement - Pricing")]
        DrPepperNationalPricingFlag,
        [Description("Dr Pepper National Agreement - Billing Terms")]
        DrPepperBillingTermIndicatorFlag,
        [Description("Taxable (Flag)")]
        IsTaxable,
        [Description("Commission Statement Period")]
        CommissionPeriod,
        [Description("Commission Statement Recipient")]
        CommissionPayableTo,
        [Description("Vendor Check Name")]
        VendCheckName,
        [Description("Coke Matrix Customer (Flag)")]
        IsCokeMatrixCustomer,
        [Description("Chain Key")]
        ChainKey,
        [Description("Volume Per Minute")]
        VolumePerMinute,
        [Description("POA Amount")]
        POAAmount,
        [Description("DriveTap Premise Type")]
        SrsPremiseType,
        [Description("DriveTap Chain Description")]
        SrsChainDescription,
        [Description("DriveTap Trade Channel")]
        SrsTradeChannel,
        [Description("DriveTap Allowed Packages")]
        SrsAllowedPackages,
        [Description("DriveTap License Type")]
        SrsLicenseType,
        [Description("DriveTap Eligible for Fine Wine Program (SRS) (Flag)")]
        SrsFineWineProgram,
        [Description("DriveTap Primary Ethnicity")]
        SrsPrimaryEthnicity,
        [Description("DriveTap Primary Lifestyle")]
        SrsPrimaryLifestyle,
        [Description("DriveTap Primary Occupation")]
        SrsPrimaryOccupation,
        [Description("DriveTap Primary Age")]
        SrsPrimaryAge,
        [Description("Driver Supervisor Number")]
        DriverSupervisor,
        [Description("Eligible for TAP Surveys")]
        IsEligibleForTapSurveys,
        [Description("DriveTap SRS99 Customer")]
        SrsIsSRS99CustomerFlag,
        [Description("Red Bull Customer")]
        RedBullFlag,
        [Description("EDI Direct Red Bull (Flag)")]
        RedBullEdiDirectFlag,
        [Description("Is Chain Headquarters (Flag)")]
        RedBullIsChainHeadquarters,
        [Description("CoolLink Account Classification")]
        RedBullAccountClassification_Text,
        [Description("CoolLink Outlet Type")]
        RedBullAccountType_Text,
        [Description("CoolLink VIP Classification")]
        RedBullVIPClassType_Text,
        [Description("CoolLink Number of Shelves")]
        RedBullNumberOfShelves,
        [Description("CoolLink PP 8.4 Participation")]
        RedBullPricingParticipation84oz,
        [Description("CoolLink PP 12 Participation")]
        RedBullPricingParticipation12oz,
        [Description("CoolLink PP 16 Participation")]
        RedBullPricingParticipation16oz,
        [Description("CoolLink PP 20 Participation")]
        RedBullPricingParticipation20oz,
        [Description("CoolLink SKU Assortment")]
        RedBullSKUAssortment,
        [Description("CoolLink Cashier Cooler")]
        RedBullCashierCooler,
        [Description("CoolLink Permanent Cooler")]
        RedBullPermanentCooler,
        [Description("CoolLink Temporary Cooler")]
        RedBullTemporaryCooler,
        [Description("CoolLink Visibility")]
        RedBullVisibility,
        [Description("CoolLink Perfect Serve")]
        RedBullPerfectServe,
        [Description("CoolLink Consumption Activation")]
        RedBullConsumptionActivation,
        [Description("CoolLink Exclusivity")]
        RedBullExclusivity,
        [Description("CoolLink Last Update")]
        RedBullLastUpdate,
        [Description("Delivery Instruction")]
        CusDeliveryInstruction,
        [Description("Order Note")]
        OrderNote,
        [Description("EDI Partner")]
        EdiPartner,
        [Description("GPS Latitude")]
        Latitude,
        [Description("GPS Longitude")]
        Longitude,
        [Description("Default Payment Terms")]
        DefaultPaymentTerms,
        [Description("Hours of Operation")]
        Hours,
        [Description("AB - Customer Account Type (Store Type)")]
        ABCustomerAccountType,
        [Description("AB - Chain Account Status (Corporate Status)")]
        ABChainAccountStatus,
        [Description("AB - Seasonal Open Date")]
        ABSeasonalOpenDate,
        [Description("AB - Seasonal Close Date")]
        ABSeasonalCloseDate,
        [Description("AB - Open/Closed Status")]
        ABOpenClosedStatus,
        [Description("AB - Primary Consumption Type")]
        ABPrimaryConsumptionType,
        [Description("AB - Package Consumption Type")]
        ABPackageConsumptionType,
        [Description("AB - Draught Consumption Type")]
        ABDraughtConsumptionType,
        [Description("AB - Neighborhood Store Status")]
        ABNeighborhoodStoreStatus,
        [Description("AB - Age")]
        ABAge,
        [Description("AB - Occupation")]
        ABOccupation,
        [Description("AB - Race")]
        ABRace,
        [Description("AB - Trendy and Contempory and Craft Focussed Customer Classification")]
        ABContempAdultOrHighEndStatus,
        [Description("AB - Customer Group An account classification maintained in AB-InBev internal systems, not used by distributors.")]
        ABRetailAccountClassification,
        [Description("AB - Licensed Account Status")]
        ABLicensedAccountStatus,
        [Description("AB - Display Account Status")]
        ABDisplayAccountStatus,
        [Description("AB - Point of Sale Status")]
        ABPointOfSaleStatus,
        [Description("AB - Package Selling Method")]
        ABPackageSellingMethod,
        [Description("AB - Draught Selling Method")]
        ABDraughtSellingMethod,
        [Description("AB - Performance Pays Account Status")]
        ABPerformancePaysAccountStatus,
        [Description("AB - Industry Volume Segment")]
        ABIndustryVolume,
        [Description("AB - Owner Language")]
        ABOwnerLanguage,
        /// <summary>
        /// This member's description is the same "Standing PO #" text used by StandingPONumBlob
        /// further down, so a lookup keyed by description cannot tell the two apart.
        /// </summary>
        [Description("Standing PO #")]
        StandingPONum,
        /// <summary>
        /// The two delivery windows are four consecutive members: start before end, and window 1
        /// before window 2.
        /// </summary>
        [Description("Delivery Window 1 Start")]
        DeliveryWindow1Start,
        [Description("Delivery Window 1 End")]
        DeliveryWindow1End,
        [Description("Delivery Window 2 Start")]
        DeliveryWindow2Start,
        [Description("Delivery Window 2 End")]
        DeliveryWindow2End,
        [Description("Open Time")]
        OpenTime,
        [Description("Close Time")]
        CloseTime,
        [Description("Delivery Windows Override")]
        DeliveryWindowsOverride,
        [Description("Commission Payable To #")]
        CommissionPayableToNumber,
        [Description("Dr. Pepper National Accounts #")]
        DrPepperNationalAccountNumber,
        [Description("Closed Note")]
        IsClosedNote,
        [Description("Demographic")]
        Demographic,
        [Description("County")]
        County,
        [Description("Hold Code 2")]
        HoldCode2,
        [Description("Chain Type")]
        ChainType,
        /// <summary>
        /// StandingPONumBlob reuses StandingPONum's description, so a list of labels built from
        /// descriptions shows two identical entries for different members.
        /// </summary>
        [Description("Standing PO #")]
        StandingPONumBlob,
        [Description("AB - Chain ID")]
        ABChainID,
        [Description("Account Manager (Sales Org)")]
        SalesOrgAccountManager,
        [Description("Area (Sales Org)")]
        SalesOrgArea,
        [Description("Broker (Sales Org)")]
        SalesOrgBroker,
        [Description("Customer Development Team (Sales Org)")]
        SalesOrgCustomerDevelopmentTeam,
        [Description("Division (Sales Org)")]
        SalesOrgDivision,
        [Description("Roll Additional Fees into Price (Flag)")]
        RollAdditionalFeesIntoPrice,
        [Description("Charge only supplier deposits")]
        ChargeOnlySupplierDeposits,
        [Description("Do not charge carrier deposits")]
        DoNotChargeCarrierDeposits,
        [Description("Use secondary container deposits")]
        UseSecondaryContainerDeposits,
        [Description("County Key")]
        CountyKey,
        [Description("City Key")]
        CityKey,
        [Description("On Alcohol Compliance (Flag)")]
        IsOnAlcoholCompliance,
        [Description("Alcohol Compliance Terms")]
        AlcoholComplianceTerms,
        [Description("Alcohol Compliance Hold Code")]
        AlcoholComplianceHoldCode,
        /// <summary>
        /// Special terms come in ten pairs, each terms member immediately followed by its
        /// product-set member. Terms members are therefore two apart, and each product-set member
        /// is its terms member plus one. Worked: SpecialPaymentTerms3 equals SpecialPaymentTerms1
        /// plus 4.
        /// </summary>
        [Description("Special Terms for Line Item #1")]
        SpecialPaymentTerms1,
        [Description("Custom Product Set for Special Terms #1")]
        SpecialPaymentTerms1ProductSet,
        [Description("Special Terms for Line Item #2")]
        SpecialPaymentTerms2,
        [Description("Custom Product Set for Special Terms #2")]
        SpecialPaymentTerms2ProductSet,
        [Description("Special Terms for Line Item #3")]
        SpecialPaymentTerms3,
        [Description("Custom Product Set for Special Terms #3")]
        SpecialPaymentTerms3ProductSet,
        [Description("Special Terms for Line Item #4")]
        SpecialPaymentTerms4,
        [Description("Custom Product Set for Special Terms #4")]
        SpecialPaymentTerms4ProductSet,
        [Description("Special Terms for Line Item #5")]
        SpecialPaymentTerms5,
        [Description("Custom Product Set for Special Terms #5")]
        SpecialPaymentTerms5ProductSet,
        [Description("Special Terms for Line Item #6")]
        SpecialPaymentTerms6,
        [Description("Custom Product Set for Special Terms #6")]
        SpecialPaymentTerms6ProductSet,
        [Description("Special Terms for Line Item #7")]
        SpecialPaymentTerms7,
        [Description("Custom Product Set for Special Terms #7")]
        SpecialPaymentTerms7ProductSet,
        [Description("Special Terms for Line Item #8")]
        SpecialPaymentTerms8,
        [Description("Custom Product Set for Special Terms #8")]
        SpecialPaymentTerms8ProductSet,
        [Description("Special Terms for Line Item #9")]
        SpecialPaymentTerms9,
        [Description("Custom Product Set for Special Terms #9")]
        SpecialPaymentTerms9ProductSet,
        [Description("Special Terms for Line Item #10")]
        SpecialPaymentTerms10,
        [Description("Custom Product Set for Special Terms #10")]
        SpecialPaymentTerms10ProductSet,
        [Description("Bulk Orders Only (Flag)")]
        IsBulkOrder,
        [Description("Bill To Code")]
        BillToKey,
        [Description("Controls how AR statement is transmitted.")]
        ARStatementTransmission,
        [Description("Statement Cycle")]
        ARStatementCycle,
        [Description("Allows order substitutions (Flag)")]
        AllowsSubstitutions,
        /// <summary>
        /// HasEquipment is the last member, so a member appended after it takes HasEquipment plus
        /// one without disturbing any existing number.
        /// </summary>
        [Description("Has Equipment (Flag)")]
        HasEquipment
    }

    /// <summary>
    /// Every member has an explicit value from 0 to 13 with no gaps, so reordering the declarations
    /// changes no number. Standard at 0 is also the default.
    /// </summary>
    public enum eDateRangeType { Standard = 0, FullMonth = 1, FullYear = 2, PartialMonth = 3, PartialYear = 4, Weekday = 5, Quarter = 6, Daily = 7, FourFourFiveMonth = 8, FourFourFiveQuarter = 9, FourFourFiveYear = 10, PartialFourFourFiveMonth = 11, PartialFourFourFiveQuarter = 12, PartialFourFourFiveYear = 13 };
    
    /// <summary>
    /// All members except SendSRSExports are implicit. NotDefined is 0 and the default, and
    /// TrimEDIExportBlobs ends the first run at 11. The explicit 13 on SendSRSExports leaves 12
    /// without a member, and the rest follow on from 13 up to FtniExport at 42.
    /// </summary>
    public enum eSolleVikSchedulerTaskID { NotDefined, IONReports, SQLReports, GoalExtract, ILS, CustomerARReports, CanBuyExtract, TrimHHLogs, TrimSRSExportBlobs, TrimPalletsTable, TrimCokeMatrixExportBlobs, TrimEDIExportBlobs, SendSRSExports = 13, SendCokeMatrix, FintechExport, FintechImport, ReceiveEdiDocuments, FifoRecompute, MobilityDownloadToServer, MobilityUploadFromServer, SendEDI810s, SendEDI894s, SendEDIASNs, GPPOImport, VertiquePickImport, BudNetImport, BudNetExport, ImportInboundAsns, SurveyLinkDisplayExport, SurveyLinkDraftExport, ABBofAExport, ABBofAImport, SendEDIPricing, iControlExport, iControlImport, SAPExport, WMIImport, SAPASNImport, RebateCalculator, RecomputeReplenForecast, LilypadExport, FtniExport };
    
    /// <summary>
    /// The underlying type is int. Numbering is implicit except for three members: ItemFlag1 at 59,
    /// ItemFlag20 at 80 and BDNSupNum at 118. Each of these fixes the numbers of every member after
    /// it until the next explicit one. ItemFlag1 to ItemFlag20 share their numbers with CusFlag1 to
    /// CusFlag20 in eCusField, but the two enums diverge again from flag 21 on.
    /// </summary>
    public enum eItemField
    {
        /// <summary>
        /// ItemNid is 0 and therefore the default of an unassigned eItemField.
        /// </summary>
        [Description("Item Number")]
        ItemNid,
        [Description("Item Code")]
        ItemKey,
        [Description("Item Name")]
        ItemName,
        [Description("Package")]
        Package,
        [Description("Brand")]
        Brand,
        [Description("Category")]
        Category,
        [Description("Manufacturer")]
        Manufacturer,
        [Description("Primary Supplier")]
        PrimarySupplier,
        [Description("Package Type")]
        PackageType,
        [Description("Beverage Type")]
        BeverageType,
        [Description("Brand Family")]
        BrandFamily,
        [Description("Product Family")]
        ProductFamily,
        /// <summary>
        /// The display label and the member name differ here, as they do for UnitUPC, PrimaryAlias
        /// and IsAutoCaseEquiv below. The name is the identifier; the description is only text
        /// attached to it.
        /// </summary>
        [Description("Case's Carry")]
        UnitsPerCase,
        [Description("Product Class")]
        ProductClass,
        [Description("Stock Location")]
        StockLocation,
        [Description("Backstock Location")]
        BackstockLocation,
        [Description("Vintage")]
        WineVintage,
        [Description("Region")]
        WineRegion,
        [Description("Varietal")]
        WineVarietal,
        [Description("Classification")]
        WineClassification,
        [Description("Appellation")]
        WineAppellation,
        [Description("Wine Type")]
        WineType,
        [Description("Character")]
        WineCharacter,
        [Description("Color")]
        WineColor,
        /// <summary>
        /// The wine scoring members alternate a scoring-system member and its score, so each score
        /// is its system member plus one.
        /// </summary>
        [Description("Wine Scoring Sys #1")]
        WineScoringSystem1,
        [Description("Score #1")]
        WineScore1,
        [Description("Wine Scoring Sys #2")]
        WineScoringSystem2,
        [Description("Score #2")]
        WineScore2,
        /// <summary>
        /// UPC and GTIN members each come as a case, pack, unit triple in the same order, so the
        /// offset within a triple means the same packaging level in both.
        /// </summary>
        [Description("Case UPC")]
        CaseUPC,
        [Description("Pack UPC")]
        PackUPC,
        [Description("Bottle UPC")]
        UnitUPC,
        [Description("Case GTIN")]
        CaseGTIN,
        [Description("Pack GTIN")]
        PackGTIN,
        [Description("Unit GTIN")]
        UnitGTIN,
        [Description("Frontline Price")]
        FrontlinePrice,
        [Description("Cost")]
        StdCost,
        [Description("Std. Margin")]
        StdMgn,
        [Description("Std. Margin %")]
        StdMgnPct,
        [Description("Strong Beer (Flag)")]
        IsStrongBeer,
        [Description("Wine (Flag)")]
        IsWine,
        [Description("Alcohol (Flag)")]
        IsAlcohol,
        [Description("Item Type")]
        ItemType,
        [Description("Deposit")]
        Deposit,
        /// <summary>
        /// PrimaryAlias is labelled "Retailer UPC", while RetailUPC further down is labelled
        /// "Retail UPC". The near-identical texts belong to different members.
        /// </summary>
        [Description("Retailer UPC")]
        PrimaryAlias,
        [Description("Pack Name")]
        PackName,
        [Description("G/L Group")]
        LedgerGroup,
        [Description("Is Competitor (Flag)")]
        IsCompetitor,
        /// <summary>
        /// IsCompetitor before this is implicitly 46, so the explicit 59 leaves 47 to 58 without
        /// any member. ItemFlag1 to ItemFlag19 then run from 59 to 77.
        /// </summary>
        [Description("Item Flag #1")]
        ItemFlag1 = 59,
        [Description("Item Flag #2")]
        ItemFlag2,
        [Description("Item Flag #3")]
        ItemFlag3,
        [Description("Item Flag #4")]
        ItemFlag4,
        [Description("Item Flag #5")]
        ItemFlag5,
        [Description("Item Flag #6")]
        ItemFlag6,
        [Description("Item Flag #7")]
        ItemFlag7,
        [Description("Item Flag #8")]
        ItemFlag8,
        [Description("Item Flag #9")]
        ItemFlag9,
        [Description("Item Flag #10")]
        ItemFlag10,
        [Description("Item Flag #11")]
        ItemFlag11,
        [Description("Item Flag #12")]
        ItemFlag12,
        [Description("Item Flag #13")]
        ItemFlag13,
        [Description("Item Flag #14")]
        ItemFlag14,
        [Description("Item Flag #15")]
        ItemFlag15,
        [Description("Item Flag #16")]
        ItemFlag16,
        [Description("Item Flag #17")]
        ItemFlag17,
        [Description("Item Flag #18")]
        ItemFlag18,
        [Description("Item Flag #19")]
        ItemFlag19,
        /// <summary>
        /// As in eCusField, the explicit 80 skips 78 and 79. ItemFlag19 is 77, and BrandKey below
        /// continues at 81.
        /// </summary>
        [Description("Item Flag #20")]
        ItemFlag20 = 80,
        [Description("Brand (Key)")]
        BrandKey,
        [Description("Pick Seq")]
        PickSeq,
        [Description("mL per Unit")]
        mlPerUnit,
        [Description("Brand Manager")]
        BrandManager,
        /// <summary>
        /// ItemFlag21 to ItemFlag40 are 85 to 104, three lower than CusFlag21 to CusFlag40 (88 to
        /// 107). The difference is that four members sit between flag 20 and flag 21 here, against
        /// seven there. Worked: 80 + 4 + 1 = 85 here, against 80 + 7 + 1 = 88 in eCusField.
        /// </summary>
        [Description("Item Flag #21")]
        ItemFlag21,
        [Description("Item Flag #22")]
        ItemFlag22,
        [Description("Item Flag #23")]
        ItemFlag23,
        [Description("Item Flag #24")]
        ItemFlag24,
        [Description("Item Flag #25")]
        ItemFlag25,
        [Description("Item Flag #26")]
        ItemFlag26,
        [Description("Item Flag #27")]
        ItemFlag27,
        [Description("Item Flag #28")]
        ItemFlag28,
        [Description("Item Flag #29")]
        ItemFlag29,
        [Description("Item Flag #30")]
        ItemFlag30,
        [Description("Item Flag #31")]
        ItemFlag31,
        [Description("Item Flag #32")]
        ItemFlag32,
        [Description("Item Flag #33")]
        ItemFlag33,
        [Description("Item Flag #34")]
        ItemFlag34,
        [Description("Item Flag #35")]
        ItemFlag35,
        [Description("Item Flag #36")]
        ItemFlag36,
        [Description("Item Flag #37")]
        ItemFlag37,
        [Description("Item Flag #38")]
        ItemFlag38,
        [Description("Item Flag #39")]
        ItemFlag39,
        [Description("Item Flag #40")]
        ItemFlag40,
        [Description("Packs Carry")]
        UnitsPerPack,
        [Description("Packs per Case")]
        PacksPerCase,
        [Description("Keg (Flag)")]
        IsKeg,
        [Description("Case (Flag)")]
        IsCase,
        /// <summary>
        /// ItemMinLevel is 109. The matching ItemMaxLevel and ItemParLevel are declared next to
        /// each other near the end, so the three level members are not adjacent.
        /// </summary>
        [Description("Minimum Level")]
        ItemMinLevel,
        [Description("Gallons per Case")]
        GallonsPerCase,
        [Description("Equivalency")]
        Equivalency,
        [Description("Supplier Deposit")]
        SupplierDeposit,
        [Description("Item Description")]
        ItemDescription,
        [Description("Excise Tax Class")]
        ExciseTaxClass,
        [Description("Item's Commission (Percent)")]
        ItemCommissionPct,
        /// <summary>
        /// ItemCommissionPct before this is 115, so the explicit 118 leaves 116 and 117 unused, and
        /// ItemActiveFlag continues at 119. Deleting this initializer would move every later member
        /// down by two.
        /// </summary>
        [Description("Budweiser Depletions #")]
        BDNSupNum = 118,
        [Description("Item Is Active (Flag)")]
        ItemActiveFlag,
        [Description("Date Acquired")]
        ItemDateAcquired,
        [Description("ABV")]
        BrandABV,
        [Description("IBU")]
        BrandIBU,
        [Description("SRM")]
        BrandSRM,
        [Description("Calories")]
        BrandCalories,
        [Description("Carbs")]
        BrandCarbs,
        [Description("Open To Sales (Flag)")]
        CanSell,
        [Description("Weight")]
        ItemWeight,
        [Description("Lead Time")]
        LeadTime,
        [Description("State Code (For Beer Tax)")]
        StateID,
        [Description("Std. Discount")]
        StdDisc,
        [Description("Retail UPC")]
        RetailUPC,
        [Description("Weight per (FL. OZ.)")]
        FluidOuncesPerUnit,
        [Description("Country of Origin")]
        Country,
        [Description("Supplier Website")]
        SupplierWebAddress,
        [Description("Is a Dunnage Item (Flag)")]
        IsDunnage,
        [Description("Buy? (Flag)")]
        CanBuy,
        [Description("Issue To Driver? (Flag)")]
        CanIssue,
        [Description("Is Serialized (Flag)")]
        IsSerialized,
        [Description("Syrup Equivalency")]
        ItemSyrupEquiv,
        [Description("Coke Brand")]
        CokeBrand,
        [Description("Coke Flavor")]
        CokeFlavor,
        [Description("Coke Brand Owner")]
        CokeBrandOwner,
        [Description("Coke Trademark")]
        CokeTrademark,
        [Description("Coke Pack Size")]
        CokePackSize,
        [Description("Coke Pack Type")]
        CokePackType,
        [Description("Coke Sales Unit")]
        CokeSalesUnit,
        [Description("Coke Beverage Category")]
        CokeBeverageCategory,
        [Description("Coke Beverage Product")]
        CokeBeverageProduct,
        [Description("Coke Container Code")]
        CokePackage,
        [Description("Coke Physical State Code")]
        CokePhysicalState,
        [Description("Coke GRN")]
        CokeGlobalReferenceNumber,
        [Description("Coke Matrix Product (Flag)")]
        IsCokeMatrixProduct,
        [Description("Coke Syrup Item")]
        CokeSyrupItemNum,
        [Description("Coke Return Indicator (Flag)")]
        CokeReturnIndicator,
        [Description("Coke Promo Indicator (Flag)")]
        CokePromoIndicator,
        [Description("Coke Beverage Type")]
        CokeBeverageType,
        [Description("Erased Date")]
        ErasedDate,
        [Description("Item's Sales Tax Class")]
        SalesTaxClass,
        [Description("Web Description")]
        WebDescription,
        [Description("May Backorder (Flag)")]
        MayBackorder,
        [Description("Primary Supplier (Key)")]
        PrimarySupplierKey,
        [Description("Shelf Price")]
        ShelfPrice,
        [Description("Shelf Life (Days)")]
        ItemShelfLifeDays,
        [Description("Brand State Type")]
        BrandStateType,
        [Description("Brand Priority")]
        BrandBrandPriority,
        [Description("Alcohol Type")]
        BrandType,
        [Description("Beverage Style")]
        BrandStyle,
        [Description("Pricing Category")]
        BrandPricingCategory,
        [Description("Brand Country")]
        BrandCountry,
        [Description("Craft Category")]
        BrandCraftCategory,
        [Description("Region Category")]
        BrandRegionCategory,
        [Description("Brand Availability")]
        BrandAvailability,
        [Description("Brand Continent")]
        BrandContinent,
        /// <summary>
        /// Length, height, width and volume are four consecutive members in that order.
        /// </summary>
        [Description("Item Length")]
        ItemLength,
        [Description("Item Height")]
        ItemHeight,
        [Description("Item Width")]
        ItemWidth,
        [Description("Item Volume")]
        ItemVolume,
        /// <summary>
        /// Cases per pallet, cases per layer and layers per pallet are three consecutive members.
        /// </summary>
        [Description("Cases per Pallet")]
        CasesPerFullPallet,
        [Description("Cases per Layer")]
        CasesPerLayer,
        [Description("Layers per Pallet")]
        LayersPerPallet,
        [Description("Container Name")]
        ContainerName,
        [Description("Container Code")]
        ContainerKey,
        [Description("SRS Product Key")]
        SrsProductKey,
        [Description("SRS Product Name")]
        SrsProductName,
        [Description("SRS Supplier Key")]
        SrsSupplierKey,
        [Description("SRS Supplier Name")]
        SrsSupplierName,
        [Description("Red Bull SKU")]
        RedBullSku,
        [Description("Red Bull Visibility Size SL")]
        RedBullServingUnitsSize,
        [Description("Allocation Required For Order (Flag)")]
        SellOnlyViaAllocations,
        [Description("Primary Label")]
        PrimaryLabel, 
        [Description("Date Code Tracking Required (Flag)")]
        DateCodeTrackingRequired,
        [Description("Date Code Is Sell-By (Flag)")]
        DateCodeIsSellByDate,
        [Description("Date Code Label Format")]
        DateCodeLabelFormatOverride,
        [Description("Glassware")]
        BrandGlassware,
        [Description("Brand Brewery")]
        BrandBrewery,
        [Description("Brand Description")]
        BrandDescription,
        [Description("Item IBU")]
        ItemIBU,
        [Description("Item ColorValue")]
        ItemColorValue,
        [Description("Item ABV")]
        ItemAlcoholByVolume,
        [Description("Web Description Name")]
        BrandWebDescription,
        [Description("AB Mobility Description")]
        AbMobilityDescription,
        [Description("BudNet Product Container Code")]
        AbBudNetProductContainerCodeKey,
        [Description("BudNet Product Container Code Description")]
        AbBudNetProductContainerCodeName,
        [Description("Date Code Label Format (Supplier)")]
        SupplierDateCodeLabelFormat,
        [Description("Brand Family (Key)")]
        BrandFamilyKey,
        [Description("Brand Website URL")]
        BrandWebAddress,
        [Description("Maximum Level")]
        ItemMaxLevel,
        [Description("Par")]
        ItemParLevel,
        [Description("Brand-level Case Shelf Life Alert Lockout (mm/dd format)")]
        BrandCaseShelfLifeAlert,
        [Description("Brand-level Keg Shelf Life Alert Lockout (mm/dd format)")]
        BrandKegShelfLifeAlert,
        [Description("Item-level Shelf Life Alert Lockout (mm/dd format)")]
        ItemShelfLifeAlert,
        [Description("Primary Supplier-to-Item Case Shelf Life Alert Lockout (mm/dd format)")]
        PrimarySupplierCaseShelfLifeAlert,
        [Description("Primary Supplier-to-Item Keg Shelf Life Alert Lockout (mm/dd format)")]
        PrimarySupplierKegShelfLifeAlert,
        [Description("Is Auto Case Width (Flag)")]
        IsAutoCaseEquiv,
        [Description("Has Product Image (Flag)")]
        HasProductImage,
        /// <summary>
        /// SecondarySuppliers is the last member. The trailing comma after it is allowed by C# and
        /// adds no member.
        /// </summary>
        [Description("Secondary Suppliers")]
        SecondarySuppliers,
    }

    /// <summary>
    /// Every member has an explicit value and the underlying type is byte, so values must stay
    /// within 0 to 255. The values follow declaration order from 0 to 64 with one hole: 30 belongs
    /// to no member.
    /// </summary>
    public enum eMoveStockAuditType : byte
    {
        /// <summary>
        /// None is 0 and therefore the default of an unassigned field of this type.
        /// </summary>
        None = 0,
        PickPalletLine = 1,
        OverTheCounterPick = 2,
        OverTheCounterRestock = 3,
        WriteOff = 4,
        Repack = 5,
        Kit = 6,
        Purchase = 7,
        Add = 8,
        Cut = 9,
        PreorderedLoad = 10,
        SummaryTransfer = 11,
        Load = 12,
        SummaryTransferFromOTL = 13,
        InterWarehouseTransfer = 14,
        /// <summary>
        /// The plain InterWarehouseTransfer (14) is a separate code from the Out (15) and In (16)
        /// codes, so a test for one does not match the others.
        /// </summary>
        InterWarehouseTransferOut = 15,
        InterWarehouseTransferIn = 16,
        StripTruck = 17,
        HotShotTransferOut = 18,
        HotShotTransferIn = 19,
        OffTruckOrder = 20,
        PresellOrder = 21,
        /// <summary>
        /// Codes 22 to 29 are location-to-location transfers grouped by source in the order truck,
        /// drop point, warehouse. The warehouse group has only two targets, which is why it ends at
        /// 29.
        /// </summary>
        TruckToTruckTransfer = 22,
        TruckToDropPointTransfer = 23,
        TruckToWarehouseTransfer = 24,
        DropPointToTruckTransfer = 25,
        DropPointToDropPointTransfer = 26,
        DropPointToWarehouseTransfer = 27,
        WarehouseToTruckTransfer = 28,
        WarehouseToDropPointTransfer = 29,
        VendTicket = 31,
        ServiceTicket = 32,
        LegacyMoveStock = 33,
        Reconciliation = 34,
        Upgrade = 35,
        /// <summary>
        /// The members sharing the _eoWarehouse suffix are 36 to 44 plus 48 and 54, so they are not
        /// one contiguous range.
        /// </summary>
        MoveStocks_eoWarehouse = 36,
        PutAway_eoWarehouse = 37,
        Replenishment_eoWarehouse = 38,
        ReceivePurchases_eoWarehouse = 39,
        ReceiveTransfers_eoWarehouse = 40,
        SendTransfers_eoWarehouse = 41,
        SpecialPicking_eoWarehouse = 42,
        Returns_eoWarehouse = 43,
        QuickPutAway_eoWarehouse = 44,
        PurgeBalanceForward = 45,
        UnwrapPallet = 46,
        DataCorrection = 47,
        ChangeDateCodes_eoWarehouse = 48,
        MoveStocks_solleVik = 49,
        TechSupportScript = 50,
        TestCase = 51,
        ASN = 52,
        StagingForInterWarehouseTransfer = 53,
        SeedInventory_eoWarehouse = 54,
        MoveStocks_SuperScreen = 55,
        DunnageInventoryReconciliation = 56,
        AuditTrailAdjustment_solleVik = 57,
        PickListPick = 58,
        SeedInventory_Validate = 59,
        ShortPickLocationAdjustment = 60,
        CombineOrders = 61,
        ClearVirtualLevelsUtility = 62,
        ChangeDateCodes_solleVik = 63,
        CompletedPickReviewAdjustment = 64,
    }

    /// <summary>
    /// This is a separate byte enum with explicit values 0 to 3, and Unspecified at 0 is the
    /// default.
    /// </summary>
    public enum eMoveStockAuditType_TestCase : byte
    {
        Unspecified = 0,
        PickCalculator_PickRequest = 1,
        PickCalculator_WashRequest = 2,
        PickCalculator_FlushRequest = 3,
    }

    /// <summary>
    /// Byte-based with spaced values 0, 40 and 80 that rise in declaration order. A new member
    /// needs an unused byte value, and one placed in a gap sorts numerically between the existing
    /// stages.
    /// </summary>
    public enum eOrderPalletStatus : byte
    {
        Unknown = 0,
        Picked = 40,
        QCComplete = 80,
    }

    /// <summary>
    /// PartiallyPalletized is 0, so an unassigned field of this type reads as partially palletized
    /// rather than NotPalletized.
    /// </summary>
    public enum eOrderPalletizationStatus : byte
    {
        PartiallyPalletized = 0,
        FullyPalletized = 1,
        NotPalletized = 2,
    }

    /// <summary>
    /// Int-based with explicit values 0 to 4, and Unknown is the default.
    /// </summary>
    public enum eOrderPrintLogDocumentType
    {
        Unknown = 0,
        Picklist = 1,
        DeliveryDocument = 2,
        Invoice = 3,
        OtcInvoice = 4,
    }

    /// <summary>
    /// Byte values rise with declaration order but are unevenly spaced (0, 5, 10, 20, 90, 99, 100).
    /// Voided at 100 is the largest, and InitialOrder at 0 is the default.
    /// </summary>
    public enum eOrderQtyLogType : byte
    {
        InitialOrder = 0,
        PlannedPickup = 5,
        Palletized = 10,
        Shipped = 20,
        DriverPickup = 90,
        Delivered = 99,
        Voided = 100,
    }

    /// <summary>
    /// Byte-based with explicit values 0 to 6; Unknown is 0 and the default.
    /// </summary>
    public enum ePreferredContactMethod : byte
    {
        Unknown = 0,
        OfficePhone = 1,
        HomePhone = 2,
        CellPhone = 3,
        Fax = 4,
        Email = 5,
        TextMessage = 6,
    }

    /// <summary>
    /// Implicit values 0 to 4. None is 0 and carries the label "Not Specified", so the default
    /// value still has display text.
    /// </summary>
    public enum ePackageQualifier
    {
        [Description("Not Specified")]
        None,
        [Description("Case")]
        Case,
        [Description("Bottle")]
        Bottle,
        [Description("Pack")]
        Pack,
        [Description("Pallet")]
        Pallet
    }

    /// <summary>
    /// None is 0 and is the only member without a DescriptionAttribute, so a description lookup on
    /// it finds no attribute. The other members are 1 to 5.
    /// </summary>
    public enum ePickAssignmentType
    {
        None,
        [Description("Normal")]
        Normal,
        [Description("Layer Pick")]
        LayerPick,
        [Description("Finishing Pick")]
        FinishingPick,
        [Description("SPFP")]
        SingleProductFullPallet,
        [Description("Zone Pick")]
        ZonePick,
    }

    /// <summary>
    /// Byte-based with explicit values 0 to 4, and Unknown at 0 is the default.
    /// </summary>
    public enum ePickPalletMoveAuditType : byte
    {
        Unknown = 0,

        // These values represent the stages of Pallet Building
        LayerStaging = 1,
        TruckStaging = 2,
        TruckLoading = 3,

        /// <summary>
        /// PickDispatcher continues the numbering at 4 but is set apart from the staging members by
        /// a blank line.
        /// </summary>
        PickDispatcher = 4,
    }

    /// <summary>
    /// Byte-based with explicit values 0 to 2. None at 0 is the default, so an unassigned field
    /// carries the most restrictive setting.
    /// </summary>
    public enum ePickFallbackType : byte
    {
        /// <summary>
        /// A Pick Policy data entry <b>may not</b> be created in the requested zone, and the pick will be rejected if it can only be resolved via a fallback type.
        /// </summary>
        [Description("None")]
        None = 0,

        /// <summary>
        /// A Pick Policy data entry <b>may not</b> be created in the requested zone for items that are not on the <b>Master Favorites</b> list.
        /// </summary>
        [Description("Favorites Only")]
        FavoritesOnly = 1,

        /// <summary>
        /// A Pick Policy data entry <b>may</b> be created in the requested zone for items that are not on the <b>Master Favorites</b> list.
        /// </summary>
        [Description("All Location-Item Entries")]
        AllLocationItemEntries = 2,
    }

    /// <summary>
    /// Int-based with implicit values 0 to 9 in declaration order. NotPicked at 0 is the default,
    /// and inserting a member shifts every later status.
    /// </summary>
    public enum ePickCompletionStatus
    {
        NotPicked,
        AssignedButNotPicked,
        PickedManually,
        PickedViaHandheld,
        AwaitingShortPickFulfillment,
        AwaitingShirazLaneClear,
        CTCPortionPicked,
        SentToVertique,
        PickedByVertique,
        SentToShiraz,
    }

    /// <summary>
    /// Byte-based with explicit values 0 to 2, and Unknown at 0 is the default.
    /// </summary>
    public enum eReceivablesGroup : byte
    {
        Unknown = 0,
        ReceivablesGroup1 = 1,
        ReceivablesGroup2 = 2,
    }
}
