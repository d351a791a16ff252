/*
 * Builds a permit from a field stream: the base record fields first, then a comma-separated list
 * of item nids held as a set.
 */
using System;
using System.Text;

using Microsoft.VisualBasic;

using sollevik;
using System.Linq;
using System.Globalization;
using sollevik.PricingLogic;


namespace MobileDatabase
{
	namespace Download
	{
		public class Permit : PlusOptionRecord, sollevik.PricingLogic.IPermit
		{
			public Permit() {}
			public int PermitNid
			{
				get { return RecNid; }
			}
			public RecNidSet ItemNids
			{get; private set;}

            internal Permit(FieldScanner rr)
                : base(rr)
            {
                // This field is read after the base fields, so the stream order matters. An empty
                // field gives an empty set, nids of zero or less are dropped, and a non-numeric
                // entry makes int.Parse throw.
                string itemNidCsv = rr.FetchField(new StringBuilder());
                if (!string.IsNullOrEmpty(itemNidCsv))
                    ItemNids = new RecNidSet(itemNidCsv
                        .Split(',')
                        .Select(x => int.Parse(x, CultureInfo.InvariantCulture))
                        .Where(x => x > 0));
                else
                    ItemNids = new RecNidSet();
            }
		}
	}
}
