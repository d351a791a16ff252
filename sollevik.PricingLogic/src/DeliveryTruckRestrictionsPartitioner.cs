using System.Collections.Generic;
using System.Linq;


namespace sollevik.PricingLogic
{
	/// <summary>
	/// Splits an order into one partition per driver, visiting drivers in driverNids order. Each
	/// driver takes every remaining line group that its default truck can carry, and the taken
	/// groups leave the pool, so earlier drivers get first pick. A driver with no default truck
	/// takes everything left. Any groups still left go to the customer's driver, or to a partition
	/// named "Unassigned driver". Lines move only as whole groups built by
	/// PartitionLineGroup.GroupNonProductsWithProducts.
	/// </summary>
	public class DeliveryTruckRestrictionsPartitioner : IOrderPartitioner
	{
		private ICollection<int> driverNids;
		private bool ignoreDeliveryTruckRestrictions;

		public DeliveryTruckRestrictionsPartitioner(ICollection<int> driverNids, bool ignoreDeliveryTruckRestrictions)
		{
			this.driverNids = driverNids;
			this.ignoreDeliveryTruckRestrictions = ignoreDeliveryTruckRestrictions;
		}

		public IList<OrderPartition> GetOrderPartitions(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, OrderPartition OriginalPartition)
		{
			if (driverNids.Count == 0)
			{
				return new OrderPartition[] { OriginalPartition };
			}

			var partitions = new List<OrderPartition>();
			// An order with no lines still gets one partition, assigned to the first driver.
			if (OriginalPartition.Lines.Count == 0)
			{
				int driverNid = driverNids.First();
				string driverName = "Driver " + databaseCache.GetEmpRecName(driverNid);
				return new OrderPartition[] { new OrderPartition(OriginalPartition.Lines, driverName, OriginalPartition) { DriverNid = driverNid } };
			}

			List<PartitionLineGroup> remainingGroups = PartitionLineGroup.GroupNonProductsWithProducts(databaseCache, OriginalPartition.Lines, false).ToList();

			//fill out orders for the drivers
			List<PartitionLineGroup> thisOrdersProductGroups;
			foreach (int driverNid in driverNids)
			{
				thisOrdersProductGroups = new List<PartitionLineGroup>();
				var driver = databaseCache.GetEmpInfo(driverNid);

				bool hasTruckRestrictions = false;

				// A zero truck id means no truck check, so this driver absorbs every remaining
				// group and any later drivers get no partition.
				if (driver.DefaultTruckNid == 0)
				{
					thisOrdersProductGroups.AddRange(remainingGroups);
				}
				else
				{
					var truck = databaseCache.GetTruckInfo(driver.DefaultTruckNid);

					foreach (PartitionLineGroup group in remainingGroups)
					{
						// Groups without real items, or any group when restrictions are ignored,
						// go to this driver without consulting the truck.
						if (ignoreDeliveryTruckRestrictions || group.HasRealItems == false)
						{
							thisOrdersProductGroups.Add(group);
						}
						else
						{
							var item = databaseCache.GetItemInfo(group.BaseLine.ItemNid);

							if (truck.CanDeliverProductClassNid(item.ProductClassNid))
							{
								thisOrdersProductGroups.Add(group);
							}
							else
							{
								// A rejected group stays in the pool for later drivers and marks
								// this partition's name with the restriction suffix.
								hasTruckRestrictions = true;
							}
						}
					}
				}

				// A driver left with no groups gets no partition rather than an empty one.
				if (thisOrdersProductGroups.Count > 0)
				{
					string partitionName = "Driver " + databaseCache.GetEmpRecName(driverNid);
					if (hasTruckRestrictions)
					{
						partitionName += " [Truck restrictions]";
					}
					var orderPartition = new OrderPartition(thisOrdersProductGroups.SelectMany(g => g), partitionName, OriginalPartition)
						{ DriverNid = driverNid };
					partitions.Add(orderPartition);
				}

				//pull out this order's product lines
				foreach (var group in thisOrdersProductGroups)
				{
					// Removal happens after the inner loop, because changing remainingGroups while
					// enumerating it would throw.
					remainingGroups.Remove(group);
				}
			}

			//what's left belongs to a driver from the account
			if (remainingGroups.Count > 0)
			{
				// A null customer id becomes 0 before the lookup.
				var driverNid = databaseCache.GetCusDriverNid(OriginalPartition.CusNid ?? 0);
				var partitionName = "Unassigned driver";
				if (driverNid > 0)
				{
					partitionName = "Driver " + databaseCache.GetEmpRecName(driverNid);
					// The suffix is added only when some driver partitions already exist. For
					// example, if drivers A and B both have trucks that reject one group's product
					// class, that group lands here named after the customer's driver with " [Truck
					// restrictions]".
					if (partitions.Any())
					{
						partitionName += " [Truck restrictions]";
					}
				}
				var orderPartition = new OrderPartition(remainingGroups.SelectMany(g => g), partitionName, OriginalPartition)
					{ DriverNid = driverNid };
				partitions.Add(orderPartition);
			}

			return partitions;
		}
	}
}
