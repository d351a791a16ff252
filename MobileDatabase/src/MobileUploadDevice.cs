/*
 * Holds the device record. It is set from MobileCache at construction and replaced by an "@j" line
 * on load.
 */
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    public MobileDevice MobileDevice { get; private set; }
  }
}
