/*
 * Keeps replenishment orders keyed by TicketNumber. Adds store first and then journal a "@@d"
 * blob. A removal journals "@@d!!" plus the number only when an order was removed, so removing an
 * unknown number writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    readonly Dictionary<int, ReplenishmentOrder> _replenishmentOrders = new Dictionary<int, ReplenishmentOrder>();

    public int NbrReplenishmentOrdersToUpload => _replenishmentOrders.Count(x => true);

    public IEnumerable<ReplenishmentOrder> ReplenishmentOrders => _replenishmentOrders.Values;

    public ReplenishmentOrder GetReplenishmentOrder(int replenishmentOrderNumber)
    {
      return _replenishmentOrders.GetOrDefault(replenishmentOrderNumber);
    }

    public void AddOrReplaceReplenishmentOrder(ReplenishmentOrder replenishmentOrder)
    {
      AddOrReplaceReplenishmentOrderCore(replenishmentOrder);
      AppendAndBackupReplenishmentOrder(replenishmentOrder);
    }

    private void AddOrReplaceReplenishmentOrderCore(ReplenishmentOrder replenishmentOrder)
    {
      _replenishmentOrders[replenishmentOrder.TicketNumber] = replenishmentOrder;
    }

    public void RemoveReplenishmentOrder(int replenishmentOrderNumber)
    {
      var deleted = RemoveReplenishmentOrderCore(replenishmentOrderNumber);
      if(deleted)
        AppendAndBackupReplenishmentOrderRemoval(replenishmentOrderNumber);
    }

    private bool RemoveReplenishmentOrderCore(int replenishmentOrderNumber)
    {
      return _replenishmentOrders.Remove(replenishmentOrderNumber);
    }
  }
}
