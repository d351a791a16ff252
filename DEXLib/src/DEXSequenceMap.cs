using sollevik.PricingLogic;

namespace DEXLib
{
    /// <summary>
    /// Used to map DEX Integrity Check Values to orders for Deliver and Return Invoices
    /// </summary>
    public class DEXSequenceMap
    {
        public int OrderNumber { get; set; }
        public int NonAutoLineIndex { get; set; }
        public int Sequence { get; set; }
        public string DexOrderNumber { get; set; }
    }
}
