/*
 * Tracks a customer's allocation of an item at a warehouse over an inclusive date range, and how
 * much of it is still available. Available quantity is the amount allocated minus what has been
 * delivered and what is pending, clamped to the allocated amount.
 */
namespace sollevik.PricingLogic
{
  public class ItemAllocation
  {
    public int AllocationNid { get; private set; }
    public int WhseNid { get; private set; }
    public int CusNid { get; private set; }
    public int ItemNid { get; private set; }
    public string Note { get; private set; }

    public ShortDate AllocationDate { get; private set; }
    public ShortDate AllocationThruDate { get; private set; }

    public int QtyAllocated { get; set; }
    public int QtyDelivered { get; private set; }
    public int QtyPending { get; set; }
    public int QtyPendingOnDeliveries { get; set; }

    /// <summary>
    /// Both ends of the range are inclusive.
    /// </summary>
    public bool Contains(ShortDate orderShippedDate)
    {
      return this.AllocationDate <= orderShippedDate && orderShippedDate <= this.AllocationThruDate;
    }

    public int LoggedInEmpNid { get; private set; }

    public int OriginalQtyAvailable { get; set; }

    public int QtyAvailable
    {
      get
      {
        // For example, 10 allocated, 4 delivered and 3 pending gives 3, while 8 pending gives -2,
        // which is returned as 0. A result above QtyAllocated arises only when delivered plus
        // pending is negative.
        int diff = (this.QtyAllocated - this.QtyDelivered - this.QtyPending);
        if (diff > this.QtyAllocated)
        {
          return this.QtyAllocated;
        }

        if(diff < 0)
        {
          return 0;
        }
        return diff;
      }
    }

    public ItemAllocation(int AllocationNid, int WhseNid, int CusNid, int ItemNid, int LoggedInEmpNid, string Note, ShortDate AllocationDate, ShortDate AllocationThruDate, int QtyAllocated, int QtyDelivered)
    {
      this.AllocationNid = AllocationNid;
      this.WhseNid = WhseNid;
      this.CusNid = CusNid;
      this.ItemNid = ItemNid;
      this.LoggedInEmpNid = LoggedInEmpNid;
      this.Note = Note;
      this.AllocationDate = AllocationDate;
      this.AllocationThruDate = AllocationThruDate;
      this.QtyAllocated = QtyAllocated;
      this.QtyDelivered = QtyDelivered;

      // QtyPending is still 0 here, so this records allocated minus delivered, clamped.
      this.OriginalQtyAvailable = this.QtyAvailable;
    }
  }
}
