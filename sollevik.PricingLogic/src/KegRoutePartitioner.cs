using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// Splits the kegs off an order onto a keg route: when one of the order's drivers runs a keg
    /// route (CachedEmployee.IsKegRoute) and the partition belongs to another driver, the keg
    /// line groups (a keg with the non-product lines that follow it) go to a partition of the
    /// keg-route driver, and the rest stays with its driver.
    /// </summary>
    public class KegRoutePartitioner : IOrderPartitioner
    {
        private ICollection<int> driverNids;

        public KegRoutePartitioner(ICollection<int> driverNids)
        {
            this.driverNids = driverNids;
        }

        public IList<OrderPartition> GetOrderPartitions(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, OrderPartition OriginalPartition)
        {
            if (OriginalPartition.Lines.Count == 0)
                return new[] { OriginalPartition };

            // The first keg-route driver in collection order takes the kegs.
            int kegDriverNid = driverNids.FirstOrDefault(x => x > 0 && databaseCache.GetEmpInfo(x).IsKegRoute);
            if (kegDriverNid == 0 || OriginalPartition.DriverNid == kegDriverNid)
                return new[] { OriginalPartition };

            var groups = PartitionLineGroup.GroupNonProductsWithProducts(databaseCache, OriginalPartition.Lines, false).ToArray();
            var kegGroups = groups.Where(g => g.HasRealItems && databaseCache.GetItemInfo(g.BaseLine.ItemNid).IsKeg).ToArray();
            if (kegGroups.Length == 0)
                return new[] { OriginalPartition };

            string kegPartitionName = "Driver " + databaseCache.GetEmpRecName(kegDriverNid) + " [Keg route]";

            // An order of kegs only (lines without a product of their own, such as notes, do not
            // count) goes to the keg route whole.
            var otherGroups = groups.Except(kegGroups).ToArray();
            if (!otherGroups.Any(g => g.HasRealItems))
                return new[] { new OrderPartition(OriginalPartition.Lines, kegPartitionName, OriginalPartition) { DriverNid = kegDriverNid } };

            return new[]
            {
                new OrderPartition(otherGroups.SelectMany(g => g), null, OriginalPartition),
                new OrderPartition(kegGroups.SelectMany(g => g), kegPartitionName, OriginalPartition) { DriverNid = kegDriverNid },
            };
        }
    }
}
