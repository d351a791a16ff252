/*
 * Represents a pallet layer filler entry keyed by four integers, compared by value over all of
 * them, with a shallow copy method.
 */
namespace sollevik.PricingLogic
{
    public class PalletOptimizationLayerFillerItem
    {
        public int PkgNid { get; set; }
        public int WhseNid { get; set; }
        public int AltPackFamilyNid { get; set; }
        public int Sequence { get; set; }
        public override bool Equals(object obj)
        {
            PalletOptimizationLayerFillerItem other = obj as PalletOptimizationLayerFillerItem;
            return other != null && other.PkgNid == PkgNid && other.WhseNid == WhseNid && other.AltPackFamilyNid == AltPackFamilyNid && other.Sequence == Sequence;
        }
        public override int GetHashCode()
        {
            // Sums the four keys, so (1,2,0,0) and (2,1,0,0) both hash to 3 yet stay unequal.
            return PkgNid + WhseNid + AltPackFamilyNid + Sequence;
        }
        public PalletOptimizationLayerFillerItem Clone()
        {
            return (PalletOptimizationLayerFillerItem)MemberwiseClone();
        }
    }
}
