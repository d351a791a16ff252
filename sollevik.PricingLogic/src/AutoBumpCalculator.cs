using System;
using System.Linq;
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
    static class AutoBumpCalculator
	{
		public static AutoBumpQty[] GetAutoBumpQtys(OrderCalculatorCache orderCalculatorcache, DateTime salesDate)
		{
			var results = new List<AutoBumpQty>();
			// Guards against two rules bumping the same item; the first rule that bumps it wins.
			var bumpedItems = new Dictionary<int, bool>();

			var promoSections = orderCalculatorcache.GetPromoSections();
			foreach (var autoBumpRule in orderCalculatorcache.CachedCustomer.AutoBumpRules)
			{
				// A missing start or end date leaves that side of the rule open.
				var startDate = autoBumpRule.StartDate.HasValue ? (DateTime)autoBumpRule.StartDate.Value : DateTime.MinValue;
				if (startDate > salesDate) continue;
				var endDate = autoBumpRule.EndDate.HasValue ? (DateTime)autoBumpRule.EndDate.Value : DateTime.MaxValue;
				if (salesDate > endDate) continue;

				var itemNid1 = autoBumpRule.BumpItemNid1;
				var itemNid2 = autoBumpRule.BumpItemNid2;

				foreach (PromoSection promoSection in promoSections)
				{
					if (autoBumpRule.PromoCodeNid != promoSection.PromoCodeNid)
						continue;
					if (promoSection.IsBuyXGetY)
					{
						// Buy-X-get-Y sections take no auto bump, and the search for this rule
						// stops instead of trying later sections.
						break;
					}

					// A section applies only when its case minimum lies above the bump-at qty and
					// no higher than the bump-to qty, e.g. bump at 5 to 10 fits a minimum of 8.
					if (promoSection.CaseMinimum > autoBumpRule.BumpToQty || autoBumpRule.BumpAtQty >= promoSection.CaseMinimum)
						continue; // the rule doesn't apply for this price level

					var qtyOnHand = orderCalculatorcache.GetQtyForAutoBumpRule(promoSection, itemNid1);
					if (qtyOnHand == 0)
						continue; // Not even looking at this section because only look at sections with a trigger qty

					if (qtyOnHand < autoBumpRule.BumpAtQty || qtyOnHand >= autoBumpRule.BumpToQty)
						continue; // the sales rep has ordered enough of that item, don't need the auto bump

					// With bump to 10 and 7 on hand, 3 more are suggested.
					var bumpQty = autoBumpRule.BumpToQty - qtyOnHand;

					if (bumpedItems.ContainsKey(itemNid1))
					{
						break;
					}

					results.Add(new AutoBumpQty(itemNid1, itemNid2, bumpQty));
					bumpedItems[itemNid1] = true;

					break; // we are done with this rule
				}
			}

			return results.ToArray();
		}
    }
}
