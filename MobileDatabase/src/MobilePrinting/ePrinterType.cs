namespace MobilePrinting
{
    /// <summary>
    /// The printer model set in config.txt (PrinterType, stored as its byte value). Config tells
    /// from it which driver prints: PrinterCE, Zebra or Alvezo.
    /// </summary>
    public enum ePrinterType : byte
    {
        ZEBRA_IMZ = 0,
        OHARA_KP610 = 1,
        ZEBRA_PRINTERCE = 2,
        STAR_POS1_POS2 = 3,
        STAR_TRC_500II_RP_FAMILY = 4,
        // The Zebra printer PrinterCE drives: Config sends ZEBRA_PRINTERCE to PrinterCE, whose model list names it Zebra_Rw_220.
        Zebra_Rw_220 = ZEBRA_PRINTERCE,
        Eddystone_P303 = 6,
        LaserOrDesktop = 7,
        Brother = 8,
    }
}
