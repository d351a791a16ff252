/*
 * Pairs a matched item record with an alternative item record, both set once at construction.
 */
namespace MobileDatabase.Download
{
    public class ItemRecordTuple
    {
        public readonly ItemRecord MatchedItem;
        public readonly ItemRecord AlternativeItem;

        public ItemRecordTuple( ItemRecord matchedItem, ItemRecord alternativeItem )
        {
            MatchedItem = matchedItem;
            AlternativeItem = alternativeItem;
        }
    }
}
