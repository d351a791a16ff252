/*
 * Groups the enums used for mobile download formats, inventory operations, upload status, order
 * location, payment type and sync functions. Every member has an explicit number, so casts to and
 * from int give exactly these values, and reordering the members does not change them.
 */
namespace MobileDatabase
{
    public enum MobileDownloadFormat
    {
        ZippedUTF8 = 0,
        UTF8 = 1,
        Unicode = 2
    }

    public enum eMobileInventoryOperation
    {
        Cut = 0,
        Reload = 1,
        WriteOff = 2,
        Preorder = 3,
        Count = 4,
        Strip = 5,
        Repack = 6,
        Dunnage = 7
    }

    public enum eMobileUploadStatus
    {
        Unknown = 0,
        Open = 1,
        Closed = 2,
        Finalized = 3
    }

    public enum eOrderLocation
    {
        NoOrder = 0,
        DownloadedDelivery = 1,
        UploadedAlready = 2,
        ReadyToUpload = 3,
        OrderToPick = 4,
        Scanned = 5,
        Processed = 6
    }

    public enum ePaymentType
    {
        Check = 0,
        Cash = 1,
        CreditCard = 2,
        Voucher = 3,
        Coupon = 4,
        EarlyPayDiscount = 5,
        CreditInvoice = 6,
        EFT = 7
    }

    public enum eSyncFunction
    {
        UploadOnly = 0,
        Download = 1,
        UploadThenDownload = 2,
        RefreshGoals = 3,
        RefreshCloud = 4,
        EraseUpload = 5,
        RefreshInventory = 6,
        DownloadForMyself = 7,
        DownloadForMinion = 8,
        SyncMachineLearningModels = 9,
        LoadMachineLearningModels = 10
    }

}
