/*
 * Keeps truck inspections keyed by TIInspectionNid when changed through
 * AddOrReplaceTruckInspection, which removes the existing inspection first. A removal journals
 * "@B!!" plus the number whenever the list is non-empty, even when no inspection matched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<TruckInspection> _RecordedTruckInspections = new List<TruckInspection>();

    public IEnumerable<TruckInspection> RecordedTruckInspections { get { return _RecordedTruckInspections; } }
    public int NbrOfTruckInspections { get { return _RecordedTruckInspections.Count; } }

    public void AddOrReplaceTruckInspection(TruckInspection truckInspection)
    {
      var existingInsp = RecordedTruckInspections.FirstOrDefault(x => x.TIInspectionNid == truckInspection.TIInspectionNid);

      if (existingInsp != null)
        RemoveTruckInspection(existingInsp.TIInspectionNid);
      AddTruckInspection(truckInspection);
    }

    public void AddTruckInspection(TruckInspection truckInspection)
    {
      AppendAndBackupTruckInspection(truckInspection);
      _RecordedTruckInspections.Add(truckInspection);
    }
    /// <summary>
    /// An empty list returns without journaling anything.
    /// </summary>
    public void RemoveTruckInspection(int truckInspNid)
    {
      if ( RecordedTruckInspections.Count() == 0 )
        return;

      int removedIndex = -1;
      for (int i = 0; i < _RecordedTruckInspections.Count; i++)
      {
        var req = _RecordedTruckInspections[i];
        if (req.TIInspectionNid == truckInspNid)
        {
          removedIndex = i;
          break;
        }
      }
      if (removedIndex != -1)
      {
        _RecordedTruckInspections.RemoveAt(removedIndex);
      }
      AppendAndBackupTruckInspectionRemoval(truckInspNid);
    }
    /// <summary>
    /// Replays removal lines for the loader, dropping every inspection with the number.
    /// </summary>
    private void RemoveTruckInspectionCore(int truckInspNid)
    {
      var allInspections = new List<TruckInspection>(_RecordedTruckInspections.Count);
      foreach (var sampleRequest in _RecordedTruckInspections)
      {
        if (sampleRequest.TIInspectionNid != truckInspNid)
        {
          allInspections.Add(sampleRequest);
        }
      }
      _RecordedTruckInspections = allInspections;
    }
  }
}
