/*
 * Holds at most one truck count, replaced on each add and cleared on removal, and journaled as
 * "@h" with the blob or with the bare "!!". HasStripTruck looks for a strip-truck transfer among
 * the item transfers.
 */
using System.Linq;
using sollevik.PricingLogic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    public TruckCount TruckCount { get; private set; }

    public bool HasStripTruck
    {
      get { return ItemTransfers.Any(t => t.TransferTicketType == sollevik.PricingLogic.ItemTransfer.eTransferTicketType.StripTruck); }    
    }
    public bool HasTruckCount
    {
      get { return TruckCount != null; }
    }

    public void AddOrReplaceTruckCount(TruckCount TruckCount)
    {
      AppendAndBackupTruckCount(TruckCount);
      AddOrReplaceTruckCountCore(TruckCount);
    }
    private void AddOrReplaceTruckCountCore(TruckCount TruckCount)
    {
      this.TruckCount = TruckCount;
    }
    public void RemoveTruckCount()
    {
      AppendAndBackupTruckCountRemoval();
      RemoveTruckCountCore();
    }
    private void RemoveTruckCountCore()
    {
      this.TruckCount = null;
    }
  }
}
