/*
 * Declares a single operation that splits one order partition into a list of partitions, given
 * both caches.
 */
namespace sollevik.PricingLogic
{
    using System.Collections.Generic;

    public interface IOrderPartitioner
    {
        IList<OrderPartition> GetOrderPartitions(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, OrderPartition OriginalPartition);
    }
}
