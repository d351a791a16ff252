/*
 * Collects MBO goal completions in arrival order, with no key and no replacement, and journals
 * each as "@n" before adding it. The per-customer count and the lazy per-customer sequence both
 * scan the whole list. The sequence reflects the list as it is when enumerated.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private System.Collections.Generic.List<MboProgram.GoalCompletion> _MboGoalCompletions = new System.Collections.Generic.List<MboProgram.GoalCompletion>();

    public IEnumerable<MboProgram.GoalCompletion> MboGoalCompletions { get { return _MboGoalCompletions; } }
    public int NbrMboGoalCompletions { get { return _MboGoalCompletions.Count; } }

    public void AddMboGoalCompletion(MboProgram.GoalCompletion GoalCompletion)
    {
      AppendAndBackupMboGoalCompletion(GoalCompletion);
      _MboGoalCompletions.Add(GoalCompletion);
    }

    public int GetNumberOfGoalCompletionsForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var gc in _MboGoalCompletions)
      {
        if (gc.CusNid == cusNid)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }

    public IEnumerable<MboProgram.GoalCompletion> GetGoalCompletionsForCustomer(int cusNid)
    {
      foreach (var gc in _MboGoalCompletions)
      {
        if (gc.CusNid == cusNid)
        {
          yield return gc;
        }
      }
    }
  }
}
