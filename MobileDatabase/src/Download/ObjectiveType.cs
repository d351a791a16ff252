/*
 * Downloaded objective type record with only the base option record's fields.
 */
namespace MobileDatabase.Download
{
  public class ObjectiveType : PlusOptionRecord
  {
    public ObjectiveType() { }
    internal ObjectiveType(FieldScanner rr) : base(rr) { }
  }
}
