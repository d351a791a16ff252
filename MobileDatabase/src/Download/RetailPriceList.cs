/*
 * Holds a downloaded byte blob of retail prices and decodes it into item and price pairs when it
 * is enumerated.
 */
using System;
using System.Collections.Generic;
using sollevik;

namespace MobileDatabase.Download
{
    public class RetailPriceList : PlusOptionRecord
    {
        IEnumerable<byte> _Prices;

        public RetailPriceList()
            : base()
        {
        }

        internal RetailPriceList(FieldScanner rr)
            : base(rr)
        {
            _Prices = rr.FetchNullableByteArray();
        }

        // 2.3
        public IEnumerable<ItemRetailPrice> GetItemPrices()
        {
            // Digits build up in n, and each letter ends the number. 'p' sets the price used for
            // all following items, 'i' yields an item at that price, and any other letter discards
            // n. So "150p12i13i" yields items 12 and 13, both at raw price 150. Items that come
            // before any 'p' get price 0, and digits after the last letter are dropped.
            int Price = 0;
            int n = 0;

            if (_Prices == null)
                yield break;

            foreach (byte b in _Prices)
            {
                char ch = (char)b;
                if (Char.IsDigit(ch))
                {
                    n = n * 10 + (ch - '0');
                }
                else
                {
                    switch (ch)
                    {
                        case 'i':
                            {
                                int ItemNid = n;
                                yield return new ItemRetailPrice(ItemNid, Money2.FromRawValue(Price));
                            }
                            break;

                        case 'p':
                            Price = n;
                            break;

                        default:
                            break;
                    }
                    n = 0;
                }
            }
        }
    }
}
