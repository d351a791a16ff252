namespace MobileDatabase
{
	/// <summary>
	/// The state of an action item, stored as its number in ActionItem.ActionItemState. The back
	/// office sends each item's state with its text.
	/// </summary>
	public enum eActionItemState
	{
		New,
		Unassigned,
		Complete
	}
}
