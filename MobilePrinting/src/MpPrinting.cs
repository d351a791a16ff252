using System;

namespace MobilePrinting
{
    /// <summary>
    /// The numbers are set explicitly; keep the existing values stable and add new types at the
    /// end.
    /// </summary>
    public enum PrintReportType
    {
        Invoice = 0,
        Transfer = 1,
        NonServiceVisit = 2,
        OrdersRecap = 3,
        PaymentReceipt = 4,
        PaymentsRecap = 5,
        PickList = 6,
        Scansheet = 7,
        SurveyRecap = 8,
        TruckCount = 9,
        TruckInspection = 10,
        TruckLevel = 11,
        TruckOS = 12,
        TruckPreorder = 13,
        TruckWorksheet = 14,
        VendServiceRecap = 15,
        Undelivered = 16,
        PalletTag = 17,
        ReturnAndAdjustments = 18,
        KnownShortageReport = 19,
        VendInvoice = 20,
        PalletBreakdown = 21,
        OneStopRecap = 22,
        TestPrintout = 23,
        PalletsByBay = 24,
        RouteCard = 25,
        MergedPrintReports = 26,
        ItemLevelAudit = 27,
        StopSequence = 28,
        ARStatement = 29,
        VendFillsRecap = 30,
        VendCustomerInvoice = 31,
    }
    
    /// <summary>
    /// Sizes are in printer dots; a monospace cell takes width plus spacing, 10 + 2 = 12 dots, so
    /// 832 dots fit 69 characters.
    /// </summary>
    public static class ZebraRW420
    {
        public const Int32 MonospaceCharacterHeight = 18;
        public const Int32 MonospaceCharacterWidth = 10;
        public const Int32 MonospaceCharacterSpacing = 2;
        public const Int32 LineSpacing = 6;

        /// <summary>
        /// This is not a 'hard' limit as the ZebraRW420 doucumentation had implied.
        /// 1) Causes the Operate/Hold/Clear indicator to flash on the printer.
        /// 2) The search (-1) did not find any fonts uploaded to the printer.
        /// 3) Eg. Formats\TruckPreorder_>6_6P0505.ZPL
        /// </summary>
        public const Int32 LabelWidth = 832;
    }
}
