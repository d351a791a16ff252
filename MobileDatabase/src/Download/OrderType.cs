/*
 * Order type download record: the shared RecNid, RecKey and RecName fields, followed by twelve
 * boolean flags. Records built with the public constructors leave every flag false.
 */
using sollevik;

namespace MobileDatabase.Download {
  public class OrderType : PlusOptionRecord {
    public bool IsHotshotFlag { get; private set; }
    public bool IsForSamples { get; private set; }
    public bool IsForPOS { get; private set; }
    public bool IsForCumulativePromotions { get; private set; }
    public bool IsBillAndHold { get; private set; }
    public bool IgnoreOrderReturnPartitionRules { get; private set; }
    public bool IsSwap { get; private set; }
    public bool DoNotDEX { get; private set; }
    public bool IsBillAndHoldDeliver { get; private set; }
    public bool ExcludeFromUseOnMobileDevices { get; private set; }
    public bool DoNotChargeCrv { get; private set; }
    public bool ExcludeFromOneStopDiscounting { get; private set; }

    public OrderType() {
    }

    public OrderType(int orderTypeNid, string recKey, string recName)
      : base(orderTypeNid, recKey, recName) {
    }

    internal OrderType(FieldScanner rr)
      : base(rr) {
        // Flags are read in a fixed stream order that differs from their declaration order
        // (IsForSamples comes before IsHotshotFlag). A new flag must be fetched at the position
        // where the download writes it.
        this.IsForSamples = rr.FetchBool();
        this.IsForPOS = rr.FetchBool();
        this.IsHotshotFlag = rr.FetchBool();
        this.IsForCumulativePromotions = rr.FetchBool();
        this.IsBillAndHold = rr.FetchBool();
        this.IgnoreOrderReturnPartitionRules = rr.FetchBool();
        this.IsSwap = rr.FetchBool();
        this.DoNotDEX = rr.FetchBool();
        this.IsBillAndHoldDeliver = rr.FetchBool();
        this.ExcludeFromUseOnMobileDevices = rr.FetchBool();
        this.DoNotChargeCrv = rr.FetchBool();
        this.ExcludeFromOneStopDiscounting = rr.FetchBool();
    }
  }
}
