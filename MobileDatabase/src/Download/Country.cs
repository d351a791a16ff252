/*
 * Downloaded country record that adds nothing to the base option record's fields.
 */
namespace MobileDatabase.Download
{
  public class Country : PlusOptionRecord
  {
    public Country() { }

    internal Country(FieldScanner rr) : base(rr)
    { }
  }
}
