/*
 * Holds a shelf sequence record whose alternate pack family ids arrive as a byte blob of decimal
 * numbers, each ended by a non-digit byte. GetAltPackFamilyNids decodes them on demand.
 */
namespace MobileDatabase.Download
{
    using System;
    using System.Collections.Generic;

    public
    class ShelfSequenceRecord : PlusOptionRecord
    {
        private IEnumerable<Byte> altPackFamilyNidsBlob;

        public
        ShelfSequenceRecord()
        {
        }

        public
        int NumberOfAltPacks { get; private set; }

        internal
        ShelfSequenceRecord(FieldScanner rr)
            : base(rr)
        {
            this.NumberOfAltPacks = rr.FetchInt();
            this.altPackFamilyNidsBlob = rr.FetchNullableByteArray();
        }

        public
        int[] GetAltPackFamilyNids()
        {
            // A null blob gives an empty array, whatever NumberOfAltPacks says.
            if(this.altPackFamilyNidsBlob == null)
            {
                return new int[0];
            }

            int[] altPacks = new int[NumberOfAltPacks];
            int i = 0;
            var accum = 0;

            // Digits build the current number, and any other byte stores it and starts the next.
            // For example, "12,345," with NumberOfAltPacks 2 gives [12, 345]. A last number with
            // no terminating byte is never stored, so the count check below throws.
            foreach (var item in this.altPackFamilyNidsBlob)
            {
                var c = (char)item;

                if (char.IsDigit(c))
                {
                    accum = (accum * 10) + (c - '0');
                }
                else
                {
                    altPacks[i++] = accum;
                    accum = 0;
                }
            }

            if(i != NumberOfAltPacks)
            {
                throw new Exception(string.Format("Database error (ShelfSequenceRecordNid={0})", RecNid));
            }

            return altPacks;
        }

    }
}
