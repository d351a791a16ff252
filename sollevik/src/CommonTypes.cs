/*
 * Declares enumerations for cut reasons, date-code label formats, exemption and finance-charge
 * options, invoice layouts, order-request and POS-request states, promotion plans and several
 * small choice lists. Many members carry a DescriptionAttribute label. Numbering is implicit
 * unless an initializer is given, so member order fixes the values of the implicit ones.
 */
using System.ComponentModel;

namespace sollevik
{
    /// <summary>
    /// None is 0 and the default, and the four reasons follow as 1 to 4.
    /// </summary>
    public enum eCutReason
    {
        None = 0,
        OTL,
        Picker,
        QC,
        WarehouseManager
    }

    /// <summary>
    /// None is 0, and every other member is implicit, running 1 to 47 in declaration order. A new
    /// format must be appended at the end to keep existing numbers.
    /// </summary>
    public enum eDateCodeLabelFormat
    {
        None = 0,
        MMddy_XXXXXX_XXX,
        MMddy,
        Mddy,
        yddd_XXXX,
        St_Pauli_Girl,
        MMddyy,
        Tsingtao,
        Mddyy_Skip_I,
        dddy,
        MM_dd_yy,
        ddd_yy,
        MM_yy,
        dd_MM_y_Letter_Year_X_2012,
        yyMdd,
        yMMddXXX,
        Pyramid_Brewing,
        yddd,
        yyddd,
        MMMddyy,
        dddyy,
        ddMMMyy,
        ddMMMyyyy,
        ddMMy_Letter_Year_X_2013,
        ddMMyy,
        ddMy_Skip_I,
        MMddyyyy,
        MMMddyyyy,
        MMyy,
        yyMMdd,
        yyyyMMdd,
        MMyyyy,
        MMdd,
        ddMyy_Skip_IJ,
        MMMdd,
        MMyyyydd,
        dd_MM_yyyy,
        Mddyy,
        MMMyy,
        ddd,
        Mddy_Skip_I,
        Anchor,
        ddMyy_Skip_I,
        ddMMy_Letter_Year_E_2015,
        Myydd,
        MMMyyyy,
        yyddd_Letter_Year,
        yddd_Letter_Year_Skip_J,
    }

    /// <summary>
    /// Implicit values 0 to 3; Default at 0 is also the value of an unassigned field.
    /// </summary>
    public enum eExemptionReason
    {
        [Description("Default")]
        Default,
        [Description("CalRecycle Exemption")]
        CalRecycle_Exemption,
        [Description("Statutory Exemption")]
        Statutory_Exemption,
        [Description("Other")]
        Other
    }

    /// <summary>
    /// Explicit values 0 to 4, and NotApplicable is the default.
    /// </summary>
    public enum eOrderDEXStatus
    {
        NotApplicable = 0,
        NotTransmitted = 1,
        Failed = 2,
        Succeeded = 3,
        Skipped = 4
    }

    /// <summary>
    /// Byte-based with explicit values 0 to 5, and Unknown is the default.
    /// </summary>
    public enum eDisplayLocationStatus : byte
    {
        Unknown = 0,
        Empty = 1,
        Unavailable = 2,
        Competitor = 3,
        Own = 4,
        Inactive = 5
    }

    /// <summary>
    /// Implicit values 0 to 2. NoFinanceCharges at 0 is the default, so an unassigned field means
    /// no finance charges.
    /// </summary>
    public enum eFinanceChargeFlag 
    {
        [Description("No Finance Charges")]
        NoFinanceCharges,
        [Description("Use default full payment due days")]
        DefaultFullPaymentDueDays,
        [Description("Use special full payment due days")]
        SpecialFullPaymentDueDays
    }

    public enum eForecastVersion
    {
        Original = 0,
        Modified = 1,
    }

    /// <summary>
    /// Implicit values 0 to 5 in declaration order. The member named Default is 5, while the
    /// default value of an unassigned field is Special at 0.
    /// </summary>
    public enum eFrontlinePriceType
    {
        Special,
        CustomerBook,
        PriceRule,
        WarehouseBook,
        WholesalerPrice,
        Default
    }

    /// <summary>
    /// Byte-based with every member explicit, and each value from 0 to 73 is used exactly once.
    /// Declaration order is not numeric order: the member valued 14 comes third, and members valued
    /// 10, 13 and 11 sit after the one valued 22. Enum.GetValues and Enum.GetNames return members
    /// sorted by value, so a list built from them follows the numbers, not this layout.
    /// </summary>
    public enum eHandheldInvoiceFormat : byte
    {
        DefaultFormat = 0,
        LineItemDiscounts = 1,
        OneLine_Net_ByProductClass = 14,
        OneLine_WithUPC = 2,
        StoneBrewing = 3,
        TwoLine_WithUPC_surcharges = 4,
        OneLine_NoUPC = 5,
        OneLine_NoUPC_Retail = 6,
        OneLine_Net_NoUPC_NoItemNumber = 12,
        TwoLine_Net_WithUPC_Pack = 7,
        TwoLine_Net_WithUPC_Retail = 8,
        TwoLine_Net_WithUPC_PackCount = 9,
        OneLine_WithUPC_Pack = 15,
        TwoLine_WithUPC_Pack = 16,
        TwoLine_WithUPC_Pack_NoPrice = 17,
        OneLine_Pack_Bottle = 18,
        TwoLine_WithUPC_Pack_Bottle = 19,
        TwoLine_WithUPC_Pack_NoGallons = 20,
        OneLine_WithUPC_AmountDue = 21,
        TwoLine_WithUPC_NoPrice_PackCount = 22,
        ALTALIX = 10,
        LMT = 13,
        Peerless = 11,
        Ohio = 23,
        OneLine_Pack_Net_NoUPC_NoItemNumber = 24,
        OneLine_Net_WithUPC_Pack = 25,
        Evvofen = 26,
        Sugar_Tax = 27,
        LineItemDiscounts_Eaches = 28,
        Washington_Spirit = 29,
        Virginia = 30,
        DistrictOfColumbia = 31,
        OneLine_WithUPC_TaxRollup = 32,
        // The handheld printing's other layouts, numbered after the formats above.
        ARA2Line = 33,
        ArizonaTobacco = 34,
        BreakAway_Beer = 35,
        CSO = 36,
        CaliforniaTaxPlugin = 37,
        DC80 = 38,
        DefaultLandscapeWithEaches = 39,
        EvvofenFormatNoBottle = 40,
        EvvofenFormatUsat = 41,
        FlattenedByDay = 42,
        Format22 = 43,
        FullSizeFromThermalPrinter = 44,
        JBZalriroFormat = 45,
        LabelledWash2Line = 46,
        LabelledWash2LineNoWFCR = 47,
        MD58 = 48,
        MerlinWash2Line = 49,
        OCSDefaultFormat = 50,
        OCSZalriro = 51,
        OCSZalriroWfcrUpc = 52,
        PackNetOptionUpcOptionItemNum = 53,
        PackNetOptionUpcOptionItemNumNoBtl = 54,
        PackNetSingleLine = 55,
        PackNetTwoLine = 56,
        SinTaxCounty = 57,
        SingleLineUPCByPack = 58,
        Standard4Point0Columns = 59,
        Std4UPCPack = 60,
        StoneSLRetailAbove1 = 61,
        StoneSingleLine = 62,
        SxyFourColumnsNoPrice = 63,
        TJZalriro = 64,
        Thermal42 = 65,
        ThermalOhio = 66,
        TwoLineUPCByPack = 67,
        TwoLineUPCByPackNoPrice = 68,
        TwoLineWfcrUpc = 69,
        Wash2Line = 70,
        Wash2LineTipWfcrql = 71,
        Wash2LineTipWfcrqlNoWFCR = 72,
        WashNetNoItem2Line = 73
    }

    /// <summary>
    /// Implicit values 0 to 2. The most restrictive choice, MayNotEnterInMarketOrders, is 0 and so
    /// the default.
    /// </summary>
    public enum eInMarketPermissionTypes
    {
        MayNotEnterInMarketOrders,
        MayEnterInMarketOrders,
        MayEnterInMarketOrdersWithPriceOverride
    }

    public enum eInventoryBatchesRadioButtonSelected
    {
        Warehouse,
        Trucks,
        Droppoint
    }



    /// <summary>
    /// Explicit values 0 to 3, and None at 0 is the default.
    /// </summary>
    public enum eKegSize
    {
        None = 0,
        HalfBarrel = 1,
        QuarterBarrel = 2,
        SixthBarrel = 3
    }

    /// <summary>
    /// Values start at 1, so the value 0 of an unassigned field matches neither member.
    /// </summary>
    public enum eMillerCoorsDriveExportVersion
    {
        Version1 = 1,
        Version2 = 2
    }

    /// <summary>
    /// Explicit values 0 to 3, and Unknown at 0 is the default.
    /// </summary>
    public enum eOrderRequestSource {
        [Description("")]
        Unknown = 0,
        [Description("EDI")]
        EDI = 1,
        [Description("Mdsnr")]
        Merchandiser = 2,
        [Description("solleVik")]
        solleVik = 3
    }

    public enum eOrderRequestStatus
    {
        [Description("Pending")]
        Pending = 0,
        [Description("Fulfilled")]
        Fulfilled = 1,
        [Description("DeletedByUser")]
        DeletedByUser = 2
    }

    /// <summary>
    /// Values start at 1 and run to 7, so 0, the value of an unassigned field, names no member and
    /// has no description.
    /// </summary>
    public enum ePOSRequestStatus
    {
        [Description("Requested")]
        Requested = 1,
        [Description("Approved")]
        Approved = 2,
        [Description("To Pickup")]
        ToPickup = 3,
        [Description("To Place")]
        ToPlace = 4,
        [Description("Placed")]
        Placed = 5,
        [Description("Denied")]
        Denied = 6,
        [Description("Remove By")]
        RemoveBy = 7
    }

    /// <summary>
    /// Implicit values 0 to 13 in declaration order, so Default is 0 and Display is 13. Inserting a
    /// plan shifts every later plan's number.
    /// </summary>
    public enum ePromoPlan
    {
        Default,
        Stackable,
        CMAOnInvoice,
        CCFOnInvoice,
        CTMOnInvoice,
        CMAOffInvoice,
        CCFOffInvoice,
        CTMOffInvoice,
        AdditionalFee,
        /// <summary>
        /// Priced like Default; ICPPromotion sections are applied before the others.
        /// </summary>
        ICPPromotion,
        ICTPromotion,
        /// <summary>
        /// Sections that only mark items (discontinued, on a planogram, on display) and give no
        /// discount.
        /// </summary>
        Discontinued,
        Planogram,
        Display
    }
}
