/*
 * Download record that adds a blacklisted items string and a shortage report flag, read in that
 * order after the base fields.
 */
using System.Runtime;

namespace MobileDatabase.Download
{
  public class FamilyMajorAccount : PlusOptionRecord
  {
    public FamilyMajorAccount()
    {
    }

    public string BlacklistedItems { get; set; }
    public bool RequiresKnownShortageReport { get; set; }

    internal FamilyMajorAccount( FieldScanner rr)
      : base( rr)
    {
      BlacklistedItems = rr.FetchNullableString();
      RequiresKnownShortageReport = rr.FetchBool();
    }
  }
}
