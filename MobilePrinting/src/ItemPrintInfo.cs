/*
 * Settable bag holding an item's numeric id, key, name, pack name and category for printing.
 */
using MobileDatabase;

namespace MobilePrinting 
{
    public class ItemPrintInfo
    {
        public int ItemNid { get; set; }
        public string RecKey { get; set; }
        public string RecName { get; set; }
        public string PackName { get; set; }
        public string ItemCategory { get; set; }
    }
}
