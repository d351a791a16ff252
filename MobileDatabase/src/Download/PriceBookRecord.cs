/*
 * Download record that adds nothing to the fields PlusOptionRecord reads.
 */
namespace MobileDatabase.Download
{
  public class PriceBookRecord : PlusOptionRecord
  {
    public PriceBookRecord()
    {
    }

    internal PriceBookRecord( FieldScanner rr)
      : base( rr)
    {
    }
  }
}
