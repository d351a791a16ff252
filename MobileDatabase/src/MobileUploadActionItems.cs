/*
 * Keeps the action items recorded in the upload and journals each add and each removal as "@L"
 * lines. An item without a number gets a temporary negative one. Replacing an item with an
 * existing number removes it and adds the new one.
 */
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private readonly List<ActionItem> _recordedActionItems = new List<ActionItem>();

    public int NbrOfActionItemsToUpload { get { return _recordedActionItems.Count; } }
    public IEnumerable<ActionItem> RecordedActionItems { get { return _recordedActionItems; } }

    /// <summary>
    /// An item numbered null or 0 gets one less than the lowest recorded number, or -1 when that
    /// would not be negative. Lowest -3 gives -4; lowest 5, or an empty list, gives -1. An item
    /// whose number is already recorded is dropped without journaling.
    /// </summary>
    private void AddActionItem(ActionItem actionItem)
    {
      if ( actionItem.ActionItemNumber == 0 || !actionItem.ActionItemNumber.HasValue )
      {
        var nextNumber = _recordedActionItems.Min(x => x.ActionItemNumber) - 1;
        actionItem.ActionItemNumber = (nextNumber < 0) ? nextNumber : -1;
      }

      if ( _recordedActionItems.Any ( x => x.ActionItemNumber == actionItem.ActionItemNumber ) )
      {
        return;
      }

      AppendAndBackupActionItem(actionItem);
      _recordedActionItems.Add(actionItem);
    }

    public void RemoveActionItem(int ActionItemNumber)
    {
      AppendAndBackupActionItemRemoval(ActionItemNumber);
      // The removal line is written before the list changes.
      _recordedActionItems.Remove(_recordedActionItems.First(x => x.ActionItemNumber == ActionItemNumber));
    }

    public void AddOrReplaceActionItem(ActionItem ActionItem)
    {
      // WARNING: ActionItem.ActionItemNumber is nullable!!!
      // Or maybe someone passed in an APP = 0
      if (ActionItem.ActionItemNumber == null || ActionItem.ActionItemNumber == 0 || _recordedActionItems.All(x => x.ActionItemNumber != ActionItem.ActionItemNumber))
      {
        AddActionItem ( ActionItem );
      }
      else
      {
        RemoveActionItem(ActionItem.ActionItemNumber.Value);
        AddActionItem(ActionItem);
      }
    }
  }
}
