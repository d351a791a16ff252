/*
 * Extension filters over item records: one keeps the first item of each alternate pack family, the
 * other keeps only primary-pack items. Both are lazy and keep input order.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase.Download
{
    public static class ItemRecordExtensionMethods
    {
        public static IEnumerable<ItemRecord> LimitedToOneItemPerPrimaryPack( this IEnumerable<ItemRecord> items )
        {
            // Remembers which AltPackFamilyNid values have already been yielded, so later items of
            // the same family are dropped.
            var flags = new RecNidSet();
            foreach( var item in items )
            {
                if( false == flags.Contains( item.AltPackFamilyNid ) )
                {
                    flags.Add( item.AltPackFamilyNid );
                    yield return item;
                }
            }
        }
        public static IEnumerable<ItemRecord> PrimaryPacksOnly( this IEnumerable<ItemRecord> items )
        {
            return items.Where( item => item.IsPrimaryPack );
        }
    }
}
