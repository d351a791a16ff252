/*
 * Pairs a pallet id with a finishing-picks flag; the parameterless constructor gives a null id
 * with the flag true.
 */
namespace MobileDatabase.Download
{
    public class PalletHasFinishingPicks
    {
        public string PalletId { get; set; }
        
        public bool HasFinishingPicks { get; set; }

        public PalletHasFinishingPicks() : this(null, true)
        {
        }

        public PalletHasFinishingPicks(string palletId, bool hasFinishingPicks)
        {
            this.PalletId = palletId;
            this.HasFinishingPicks = hasFinishingPicks;
        }
    }
}
