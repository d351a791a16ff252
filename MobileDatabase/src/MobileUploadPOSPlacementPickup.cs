/*
 * Keeps POS placements and pickups keyed by POS request, one per request.
 * SetPickupAndPlacementDates turns a request record and two optional dates into either a
 * cancellation or a new record journaled as "@v". A cancellation journals "@v!!" only when
 * something was removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private readonly Dictionary<int, POSPlacementPickup> _recordedPosPlacementPickupsByRequestNid = new Dictionary<int, POSPlacementPickup>();

    public IEnumerable<POSPlacementPickup> RecordedPOSPlacementPickups { get { return _recordedPosPlacementPickupsByRequestNid.Values; } }
    public int NbrPOSPlacementPickups { get { return _recordedPosPlacementPickupsByRequestNid.Count; } }
    
    public POSPlacementPickup GetPOSPlacementPickup(int posRequestNid)
    {
      return _recordedPosPlacementPickupsByRequestNid.GetOrDefault(posRequestNid);
    }

    public int GetNumberOfPOSPlacementPickupForCustomer(int cusNid)
    {
      return RecordedPOSPlacementPickups.Count(posPlacementPickup => posPlacementPickup.CusNid == cusNid);
    }

    public void SetPickupAndPlacementDates ( POSRequestStatusRecord rec, int LoggedInEmpNid, DateTime? PickupDate, DateTime? PlacementDate )
    {
      // A placement date without a pickup date throws ArgumentException. No pickup date at all
      // cancels any record for the request.
      if ( PlacementDate.HasValue && !PickupDate.HasValue )
      {
        throw new ArgumentException ( "POS item can't be placed (on location) until it's picked up (from the office/warehouse)",
                                      "PlacementDate and PickupDate" );
      }
      if ( !PickupDate.HasValue )
      {
        CancelPOSPlacementPickup ( rec.POSRequestNid );
      }
      else
      {
        // A missing placement date is stored as DateTime.MinValue, and the entry time is the
        // current time.
        var pr = new POSPlacementPickup ( rec.POSRequestNid,
                                          rec.CusNid,
                                          LoggedInEmpNid,
                                          rec.ItemNid,
                                          rec.QtyApproved,
                                          DateTime.Now, 
                                          PickupDate.Value, 
                                          PlacementDate ?? DateTime.MinValue,
                                          null );
        AddPOSPlacementPickup(pr);
      }        
    }

    public void AddPOSPlacementPickup(POSPlacementPickup posPlacementPickup)
    {
      AppendAndBackupPOSPlacementPickup(posPlacementPickup);
      AddPOSPlacementPickupCore(posPlacementPickup);
    }

    private void AddPOSPlacementPickupCore(POSPlacementPickup posPlacementPickup)
    {
      // A keyed assignment, so a second record for the same request replaces the first.
      _recordedPosPlacementPickupsByRequestNid[posPlacementPickup.POSRequestNid] = posPlacementPickup;
    }

    public void CancelPOSPlacementPickup(int posRequestNid)
    {
      var wasInDict = RemovePOSPlacementPickupCore(posRequestNid);
      if (wasInDict)
        AppendAndBackupPOSPlacementPickupRemoval(posRequestNid);
    }

    private bool RemovePOSPlacementPickupCore(int posRequestNid)
    {
      return _recordedPosPlacementPickupsByRequestNid.Remove(posRequestNid);
    }
  }
}
