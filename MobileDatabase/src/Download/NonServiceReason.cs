/*
 * Download record with no fields beyond those read by PlusOptionRecord.
 */
using System.Runtime;

namespace MobileDatabase.Download
{
  public class NonServiceReason : PlusOptionRecord
  {
    public NonServiceReason()
    {
    }

    internal NonServiceReason( FieldScanner rr)
      : base( rr)
    {
    }
  }
}
