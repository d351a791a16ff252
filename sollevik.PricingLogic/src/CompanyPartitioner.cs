/*
 * Splits an order partition into one partition per company that owns its product lines, looking
 * companies up at the warehouse given to the constructor. Lines are first grouped so that
 * non-product lines travel with their products. A leftover group without a base line joins the
 * first company partition, or becomes a "Notes" partition when there are no product lines. An
 * empty order, or a database without the multi-company plugin, returns the original partition
 * alone.
 */
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    public class CompanyPartitioner : IOrderPartitioner
    {
		int OrderHostWhseNid;

		public CompanyPartitioner(int orderHostWhseNid)
		{
			OrderHostWhseNid = orderHostWhseNid;
		}

		public IList<OrderPartition> GetOrderPartitions(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, OrderPartition OriginalPartition)
		{
			if (OriginalPartition.Lines.Count == 0)
				return new[] { OriginalPartition };

			if (!databaseCache.IsMultiCompanyPluginInstalled)
				return new[] { OriginalPartition };

			IEnumerable<PartitionLineGroup> GroupedLineList = PartitionLineGroup.GroupNonProductsWithProducts(databaseCache, OriginalPartition.Lines, true);

			List<OrderPartition> NewOrderPartitionList = new List<OrderPartition>();

			IEnumerable<PartitionLineGroup> ProductLines = GroupedLineList.Where(g => g.BaseLine != null).ToArray();
			IEnumerable<PartitionLineGroup> NonProductLines = GroupedLineList.Where(g => g.BaseLine == null).ToArray();

			// Each group is keyed by the company of its base line's item at OrderHostWhseNid.
			IEnumerable<IGrouping<int, PartitionLineGroup>> Companies = ProductLines.GroupBy(g => OrderCalculatorCache.GetItemCompanyNid(OrderHostWhseNid, g.BaseLine.ItemNid));
			foreach (IGrouping<int, PartitionLineGroup> company in Companies)
			{
				NewOrderPartitionList.Add(new OrderPartition(company.SelectMany(g => g), databaseCache.GetCompanyRecName(company.Key), OriginalPartition, company.Key));
			}

			// SingleOrDefault throws if more than one group has no base line, so the grouping step
			// must yield at most one such group.
			PartitionLineGroup NonProductLineGroup = NonProductLines.SingleOrDefault();
			if (NonProductLineGroup != null)
			{
				if (!NewOrderPartitionList.Any())
				{
					NewOrderPartitionList.Add(new OrderPartition(NonProductLineGroup, "Notes", OriginalPartition));
				}
				else
				{
					// Find first newly created partition and start adding the non-product lines in this new partition
					OrderPartition FirstNewlyCreatedPartition = NewOrderPartitionList.First();
					foreach (PartitionLine Line in NonProductLineGroup)
					{
						FirstNewlyCreatedPartition.Lines.Add(Line);
					}
				}
			}

			return NewOrderPartitionList;
		}
    }
}
