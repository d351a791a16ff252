/*
 * Holds one sale entry's customer, item, entering employee, entry time and sell date; ToBlob
 * passes the whole object to MobileC2CSaleParser for serialization.
 */
using System;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public class MobileC2CSale
    {
        public int FromCusNid { get; set; }
        public int ItemNid { get; set; }
        public int EnteredByEmpNid { get; set; }
        public DateTime EntryTime { get; set; }
        public ShortDate SellDate { get; set; }
        public string ToBlob()
        {
            return MobileC2CSaleParser.ToBlob(this);
        }
    }
}
