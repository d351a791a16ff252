/*
 * Builds a county from a FieldScanner: after the base fields it reads the nid of a county to copy
 * the blacklist from, turning zero into null, then a comma-separated list of blacklisted brand
 * nids.
 */
using System;
using System.Linq;
using sollevik;

namespace MobileDatabase.Download
{
	public class County : PlusOptionRecord
	{
		public RecNidSet BlacklistedBrands { get; private set; }
		public int? BlacklistLikeCountyNid { get; private set; }

		public County()
		{
			BlacklistedBrands = new RecNidSet();
		}

		internal County(FieldScanner rr) : base(rr)
		{
			BlacklistLikeCountyNid = rr.FetchInt();
			if (BlacklistLikeCountyNid == 0)
			{
				BlacklistLikeCountyNid = null;
			}

			var brandBlacklist = rr.FetchNullableString();

			if (!string.IsNullOrEmpty(brandBlacklist))
			{
				BlacklistedBrands = new RecNidSet(brandBlacklist.Split(',').Select(x => int.Parse(x)));
				return;
			}

			BlacklistedBrands = new RecNidSet();
		}
	}
}
