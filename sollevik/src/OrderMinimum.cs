/*
 * Holds one minimum-order-quantity rule: its minimum quantity, effective date and note, and the
 * customers and products it covers, stored as nid arrays, set nids and RecNidSets.
 */
namespace sollevik {
    public class OrderMinimum {

        public int MinimumOrderQtyNid { get; set; }
        public ShortDate EffectiveDate { get; set; }
        public int MinQty { get; set; }

        public int[] CusNids { get; set; }

        public int[] AltPackFamilyNids { get; set; }
        public int CustomerSetNid { get; set; }
        public int ProductSetNid { get; set; }

        public RecNidSet Customers { get; set; }
        public RecNidSet Products { get; set; }
        public string Note { get; set; }
    }
}
