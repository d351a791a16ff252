/*
 * Holds a co-op record together with the set of customer nids that belong to it, parsed from a
 * comma-separated string.
 */
using sollevik;
using MobileDatabase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase.Download
{
    public class Coop : PlusOptionRecord
    {
        public sollevik.HashSet<int> CoopCustomers;

        public Coop()
            : base()
        {
        }

        internal Coop(FieldScanner rr)
            : base(rr)
        {
            // A null or empty string yields an empty set, and "12,34" yields {12, 34}. An empty
            // part, as in "12,,34", makes int.Parse throw. The parameterless constructor leaves
            // CoopCustomers null.
            var coopCusNids = rr.FetchNullableString();

            if (string.IsNullOrEmpty(coopCusNids))
                CoopCustomers = new sollevik.HashSet<int>();
            else
            {
                var coopCusNidsList = coopCusNids.Split(',');
                CoopCustomers = new sollevik.HashSet<int>(coopCusNidsList.Select(x => int.Parse(x)));
            }
        }
    }
}
