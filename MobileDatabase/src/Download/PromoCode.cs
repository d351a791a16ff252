/*
 * Promo code download record, read from the stream after the shared base fields. It also checks
 * whether a given customer is in the promo's customer list.
 */
using System;
using System.Collections.Generic;
using sollevik;

namespace MobileDatabase.Download {
    public class PromoCode : PlusOptionRecord {
        public string Note = "";
        public bool IsBuyXGetYFree;
        public bool IsQualifiedPromo;
        public string ConditionDescription = "";
        public bool IsContractPromo;
        public byte TriggerBasis;
        public bool AdditionalFeePromo_IgnoreHistoryForReturns;

        /// <summary>
        /// Parses the customer list on every call. ASCII digits build up a number and 'c' ends it,
        /// so "12c345" holds 12 and 345, and the last number needs no closing 'c'. Any other byte
        /// throws, and a null list means no customer is selected.
        /// </summary>
        public bool IsCusSelected(int cusNid) {
            if (promoCustomersBlob == null)
                return false;

            int cusRecNid = 0;

            foreach (byte b in promoCustomersBlob) {
                if ('0' <= b && b <= '9') {
                    cusRecNid = cusRecNid * 10 + (b - '0');
                } else if (b == 'c') {
                    if (cusRecNid == cusNid)
                        return true;

                    cusRecNid = 0;
                } else {
                    throw new Exception("Bad PromoCustomersBlob");
                }
            }

            if (cusRecNid == cusNid)
                return true;

            return false;
        }

        private IEnumerable<byte> promoCustomersBlob;

        public bool IncludeInCalculationsOfSalesTax;

        public PromoCode() {
        }

        internal PromoCode(FieldScanner rr)
            : base(rr) {
            // The fetch order here must match the order of fields in the download stream.
            this.promoCustomersBlob = rr.FetchNullableByteArray();
            this.Note = rr.FetchField();
            this.IsBuyXGetYFree = rr.FetchBool();
            this.IsQualifiedPromo = rr.FetchBool();
            this.ConditionDescription = rr.FetchField();
            this.IsContractPromo = rr.FetchBool();
            this.TriggerBasis = (byte)rr.FetchInt();
            this.AdditionalFeePromo_IgnoreHistoryForReturns = rr.FetchBool();
            this.IncludeInCalculationsOfSalesTax = rr.FetchBool();
        }
    }
}
