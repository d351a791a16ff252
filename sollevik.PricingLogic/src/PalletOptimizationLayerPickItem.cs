/*
 * Represents a pallet layer pick entry of four integers including a minimum quantity, compared by
 * value over all of them, with a shallow copy.
 */
namespace sollevik.PricingLogic
{
    public class PalletOptimizationLayerPickItem
    {
        public int ItemNid { get; set; }
        public int WhseNid { get; set; }
        public int MinQty { get; set; }
        public int Sequence { get; set; }
        public override bool Equals(object obj)
        {
            PalletOptimizationLayerPickItem other = obj as PalletOptimizationLayerPickItem;
            return other != null && other.ItemNid == ItemNid && other.WhseNid == WhseNid && other.MinQty == MinQty && other.Sequence == Sequence;
        }
        public override int GetHashCode()
        {
            // Sums the four fields, so (5,1,0,0) and (1,5,0,0) both hash to 6 yet stay unequal.
            return ItemNid + WhseNid + MinQty + Sequence;
        }
        public PalletOptimizationLayerPickItem Clone()
        {
            return (PalletOptimizationLayerPickItem)MemberwiseClone();
        }
    }
}
