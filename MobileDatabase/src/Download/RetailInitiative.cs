/*
 * Download record for a retail initiative, read from a FieldScanner in a fixed order. The order is
 * the base fields, from and thru dates, a count followed by that many customer ids, a description,
 * and sections XML that is parsed and sorted by Sequence. A stored minimum date becomes null,
 * which leaves that end of the date range open. CanBeUsedForDate applies both bounds, and each
 * bound includes its own date. Zero is one shared instance with empty arrays, built through the
 * private constructor.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using static sollevik.PricingLogic.RetailInitiative;

namespace MobileDatabase.Download
{
    public class RetailInitiative : PlusOptionRecord
    {
        public DateTime? FromDate { get; private set; }
        public DateTime? ThruDate { get; private set; }
        public int[] CusNids { get; private set; }
        public string Description { get; private set; }

        public RetailInitiativeSection[] Sections { get; private set; }

        private RetailInitiative()
        {
            CusNids = new int[0];
            Sections = new RetailInitiativeSection[0];
        }

        internal RetailInitiative(FieldScanner rr)
            : base(rr)
        {
            FromDate = FetchNullableDate(rr);
            ThruDate = FetchNullableDate(rr);
            int nCusNids = rr.FetchInt();
            CusNids = new int[nCusNids];
            // The count comes first in the stream, so a count of zero leaves an empty array.
            for (int i = 0; i < nCusNids;i++ ) {CusNids[i] = rr.FetchInt();}
            Description = rr.FetchField();
            string sSectionsXml = rr.FetchField();
            XElement xElement = XElement.Parse(sSectionsXml);

            var collection=RetailInitiativeSection.LoadSectionsFromXml(xElement);

            // Sections are exposed in ascending Sequence order, whatever order the XML lists them
            // in.
            Sections = collection.OrderBy(s => s.Sequence).ToArray();
        }

        private static DateTime? FetchNullableDate(FieldScanner rr)
        {
            var dt = rr.FetchDate();
            if (dt == DateTime.MinValue)
            {
                return null;
            }
            return dt;
        }

        public bool CanBeUsedForDate(DateTime date)
        {
            // A date equal to either bound still qualifies; the comparisons include the time of
            // day.
            bool canBeUsedForDate = FromDate == null || FromDate <= date;
            canBeUsedForDate &= ThruDate == null || ThruDate >= date;
            return canBeUsedForDate;
        }

        public static readonly RetailInitiative Zero = new RetailInitiative();

    }
}
