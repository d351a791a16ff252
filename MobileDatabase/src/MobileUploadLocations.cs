/*
 * Holds learned item locations, at most one per item and warehouse when added through
 * AddNewLearnedLocation. Each change is journaled as a full "@Z" line, which the loader treats as
 * a replacement for the same item and warehouse.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<LearnedLocation> _NewLocations = new List<LearnedLocation>();

    public List<LearnedLocation> NewLocations
    {
      get { return _NewLocations; }
      private set { _NewLocations = value; }
    }

    public void RemoveAllLearnedLocations()
    {
      _NewLocations.Clear();
    }
    /// <summary>
    /// An existing entry for the item is changed in place and then journaled. A match is by ItemNid
    /// and WhseNid, as in the loader.
    /// </summary>
    public void AddNewLearnedLocation(int itemNid, string oldLocation, string location, string oldBackstock, string backstock, int empNid, int whseNid)
    {
      LearnedLocation newLearnedLocation;
      // Null entries in the list are skipped by both lookups.
      if (NewLocations.Any(x => x != null && x.ItemNid == itemNid && x.WhseNid == whseNid))
      {
        newLearnedLocation = NewLocations.First(x => x != null && x.ItemNid == itemNid && x.WhseNid == whseNid);
        // The stored object is changed in place, so the old location and backstock values it was
        // created with remain.
        newLearnedLocation.Location = location;
        newLearnedLocation.Backstock = backstock;
        newLearnedLocation.EnteredTime = DateTime.Now;
        newLearnedLocation.EnteredByNid = empNid;
        AppendAndBackupNewLocation(newLearnedLocation);
      }
      else
      {
        newLearnedLocation = new LearnedLocation(itemNid, oldLocation, location, oldBackstock, backstock, 1, empNid, whseNid, DateTime.Now);
        AppendAndBackupNewLocation(newLearnedLocation);
        NewLocations.Add(newLearnedLocation);
      }
    }
  }
}
