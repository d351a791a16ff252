/*
 * Keeps objectives keyed by RecNid together with TempNid. An objective without a server RecNid
 * carries a temporary TempNid obtained from MobileCache. Removal does not drop the entry: it
 * stores the objective's deleted copy under the same key, so the deletion is saved and counted
 * with the other objectives. Adds are journaled as "@J" blobs and removals as "@J!!" lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private struct ObjectiveKey : IEquatable<ObjectiveKey>
    {
      public ObjectiveKey(int recNid, int tempNid)
      {
        RecNid = recNid;
        TempNid = tempNid;
      }

      public readonly int RecNid;
      public readonly int TempNid;

      public bool Equals(ObjectiveKey other)
      {
        return RecNid == other.RecNid && TempNid == other.TempNid;
      }

      public override bool Equals(object obj)
      {
        return (obj is ObjectiveKey) && Equals((ObjectiveKey) obj);
      }

      /// <summary>
      /// Adds the two hash codes, so keys (1, 2) and (2, 1) hash alike; Equals still tells them
      /// apart.
      /// </summary>
      public override int GetHashCode()
      {
        return RecNid.GetHashCode() + TempNid.GetHashCode();
      }
    }

    private readonly Dictionary<ObjectiveKey, Objective> _RecordedObjectives = new Dictionary<ObjectiveKey, Objective>();

    public IEnumerable<Objective> RecordedObjectives { get { return _RecordedObjectives.Values; } }

    public int NbrOfRecordedObjectives { get { return _RecordedObjectives.Count; } }

    public void AddOrReplaceObjective(MobileCache mobileCache, Objective objective)
    {
      // Only an objective with both numbers at 0 gets a temp number, so a later call with the same
      // objective keeps its key.
      if (objective.RecNid == 0 && objective.TempNid == 0)
        objective.TempNid = mobileCache.GetNextObjectiveTempNid();
      AppendAndBackupObjective(objective);
      AddObjectiveCore(objective);
    }
    private void AddObjectiveCore(Objective objectiveToAdd)
    {
      _RecordedObjectives[new ObjectiveKey(objectiveToAdd.RecNid, objectiveToAdd.TempNid)] = objectiveToAdd;
    }

    public void RemoveObjective(Objective objectiveToRemove)
    {
      RemoveObjectiveCore(objectiveToRemove);
      AppendAndBackupObjectiveRemoval(objectiveToRemove);
    }

    public void RemoveObjective(MobileCache mobileCache, string objectiveName)
    {
      var objectiveForThisName = RemoveObjectiveCore(mobileCache, objectiveName);
      if (objectiveForThisName != null)
      {
        AppendAndBackupObjectiveRemoval(objectiveForThisName);
      }
    }

    private Objective RemoveObjectiveCore(MobileCache mobileCache, string objectiveName)
    {
      // First throws when no objective in the cache has that name.
      var objectiveForThisName = mobileCache.GetAllObjectives().First(x => x.RecName == objectiveName);
      RemoveObjectiveCore(objectiveForThisName);
      return objectiveForThisName;
    }
    private void RemoveObjectiveCore(Objective objectiveToRemove)
    {
      var key = new ObjectiveKey(objectiveToRemove.RecNid, objectiveToRemove.TempNid);
      var deletedCopy = objectiveToRemove.GetDeletedCopy();
      _RecordedObjectives[key] = deletedCopy;
    }
  }
}
