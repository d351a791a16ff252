using System;
using System.Linq;
using sollevik;

namespace MobileDatabase
{
  /// <summary>
  /// Retrieve allocations from Mobile Download records.
  /// </summary>
  public class AllocationsService
  {
    private readonly MobileDownload _mobileDownload;

    public AllocationsService( MobileDownload mobileDownload)
    {
      // Fails at construction so GetItemAllocation never meets a null download.
      if( mobileDownload == null)
      {
        throw new ArgumentNullException( "mobileDownload");
      }
      _mobileDownload = mobileDownload;
    }

    /// <summary>
    /// Makes sure that the <paramref name="orderShippedDate"/> is in the allocation start/end dates 
    /// and that the <paramref name="itemNid"/> is the item allocated.
    /// </summary>
    /// <returns>Null if the order date/item does not match an allocation.</returns>
    public sollevik.PricingLogic.ItemAllocation GetItemAllocation( int itemNid, int cusNid, ShortDate orderShippedDate)
    {
      sollevik.PricingLogic.ItemAllocation[] allocations = _mobileDownload.GetCusAllocationRecords( cusNid);
      sollevik.PricingLogic.ItemAllocation itemAllocation = allocations.FirstOrDefault(
        allocation =>
          {
            if( !allocation.Contains( orderShippedDate))
            {
              return false;
            }
            if( allocation.ItemNid != itemNid)
            {
              return false;
            }
            return true;
          });
      return itemAllocation;
    }
  }
}
