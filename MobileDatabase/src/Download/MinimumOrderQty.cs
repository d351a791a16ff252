/*
 * Reads one minimum order quantity rule from a downloaded record. The base record reads its own
 * fields first. This constructor then fetches the product set, minimum quantity, customer set,
 * effective date, two comma-separated id lists and a note, in that order, which must match the
 * record layout.
 */
using System;
using sollevik;

namespace MobileDatabase.Download
{
    public class MinimumOrderQty : PlusOptionRecord
    {
        public int ProductSetNid { get; private set; }
        public int MinQty { get; private set; }
        public int CustomerSetNid { get; private set; }
        public ShortDate EffectiveDate { get; private set; }
        public int[] CusNids { get; private set; }
        public int[] AltPackFamilyNids { get; private set; }
        public string Note { get; private set; }

        public MinimumOrderQty()
        {

        }

        internal MinimumOrderQty( FieldScanner rr )
            : base( rr )
        {
            ProductSetNid = rr.FetchInt();
            MinQty = rr.FetchInt();
            CustomerSetNid = rr.FetchInt();
            EffectiveDate = (ShortDate)rr.FetchDate();

            // Each comma-separated entry that fails to parse is stored as 0, so the array length
            // always equals the number of entries; an empty field still splits into one entry.
            var custNidsInSet = rr.FetchField().Split( ',' );
            CusNids = new int[ custNidsInSet.Length ];
            for( int i = 0; i < CusNids.Length; i++ )
            {
                int parsedNid = 0;
                var success = Misc.IntTryParse( custNidsInSet[ i ], out parsedNid );

                if( success )
                    CusNids[ i ] = parsedNid;
                else
                    CusNids[ i ] = 0;
            }

            // Parsed the same way as the customer list.
            var altIdsInSet = rr.FetchField().Split( ',' );
            AltPackFamilyNids = new int[ altIdsInSet.Length ];
            for( int i = 0; i < AltPackFamilyNids.Length; i++ )
            {
                int parsedNid = 0;
                var success = Misc.IntTryParse( altIdsInSet[ i ], out parsedNid );

                if( success )
                    AltPackFamilyNids[ i ] = parsedNid;
                else
                    AltPackFamilyNids[ i ] = 0;
            }

            Note = rr.FetchField();
        }
    }
}
