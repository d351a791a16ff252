/*
 * Keeps item transfers in a dictionary keyed by TicketNumber, so a second transfer with the same
 * ticket replaces the first. Adds and removals are journaled as "@f" lines before memory changes.
 * NbrItemTransfersToUpload counts every transfer, which is the same number as NbrItemTransfers.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private System.Collections.Generic.Dictionary<int, sollevik.PricingLogic.ItemTransfer> _itemTransfers = new System.Collections.Generic.Dictionary<int, sollevik.PricingLogic.ItemTransfer>();

    public IEnumerable<sollevik.PricingLogic.ItemTransfer> ItemTransfers { get { return _itemTransfers.Values; } }
    public int NbrItemTransfers { get { return _itemTransfers.Count; } }
    public int NbrItemTransfersToUpload
    {
      get
      {
        var totalCount = _itemTransfers.Count(t => true);
        return totalCount;
      }
    }

    public void AddOrReplaceItemTransfer(sollevik.PricingLogic.ItemTransfer ItemTransfer)
    {
      AppendAndBackupItemTransfer(ItemTransfer);
      AddOrReplaceItemTransferCore(ItemTransfer);
    }
    private void AddOrReplaceItemTransferCore(sollevik.PricingLogic.ItemTransfer ItemTransfer)
    {
      _itemTransfers[ItemTransfer.TicketNumber] = ItemTransfer;
    }
    public void RemoveItemTransfer(int TicketNumber)
    {
      AppendAndBackupItemTransferRemoval(TicketNumber);
      RemoveItemTransferCore(TicketNumber);
    }
    private void RemoveItemTransferCore(int TicketNumber)
    {
      // Removing an unknown ticket changes nothing in memory, although the public removal still
      // journals it.
      _itemTransfers.Remove(TicketNumber);
    }
  }
}
