/*
 * Reads a downloaded action item type: after the base record fields, four integer flags are read
 * in a fixed order, and any non-zero value becomes true.
 */
namespace MobileDatabase.Download
{
  public class ActionItemType : PlusOptionRecord
  {
    public bool RequiresDescription { get; set; }
    public bool RequiresPOS         { get; set; }
    public bool RequiresContact     { get; set; }
    public bool RequiresDate        { get; set; }

    public ActionItemType() { }

    internal ActionItemType(FieldScanner rr) : base(rr)
    {
      RequiresDescription = rr.FetchInt() != 0;
      RequiresPOS = rr.FetchInt() != 0;
      RequiresContact = rr.FetchInt() != 0;
      RequiresDate = rr.FetchInt() != 0;
    }
  }
}
