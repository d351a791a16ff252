/*
 * Data holders for mobile messaging. A MobileMessage pairs a category with a text or byte payload,
 * and MobileMessages gathers messages into a list. A base class lets subclasses reach a
 * MobileCache through one property, and ShelfLabelItemAndPrice pairs an item number with a retail
 * price.
 */
using System.Collections.Generic;


namespace MobileDatabase
{
    public sealed class MobileMessage
    {
        public enum MessageCategory : byte
        {
            /// <summary>
            /// Numbering starts at 1 and each later member counts up by one, so a zero byte matches
            /// no named category.
            /// </summary>
            Orders = 1,
            Payments,
            Visits,
            Transfers,
            TruckCounts,
            SessionLog,
            MiscData,
            Survey,
            Database,
            Document,
            MobileDeviceHeader,
            RequestMobileDatabase,
            MessageFromServer,
            TestConnection,
            ModifiedShelfSequence,
            ItemPhoto,
            MobileCrashDump,
            PlusoptionRecordUpdates,
            FatalExceptionFromServer,
            GetDbServerUTC,
            Purchases,
            ProgramUpdateAvailable,
            MobileChange
        }

        public MessageCategory Category { get; set; }

        /// <summary>
        /// Nothing here links this flag to whether StringData or ByteData is filled, so readers
        /// must check it themselves.
        /// </summary>
        public bool IsStringData { get; set; }
        public string StringData { get; set; }
        public byte[] ByteData { get; set; }

        public string FileName { get; set; }
    }

    public class MobileMessages
    {
        public List<MobileMessage> Messages { get; set; }
        
        public MobileMessages()
        {
            Messages = new List<MobileMessage>();
        }

        public void AddMessage(MobileMessage m)
        {
            // Messages has a public setter and may have been set to null, so the list is rebuilt
            // before adding.
            if (Messages == null)
                Messages = new List<MobileMessage>();
            Messages.Add(m);
        }
    }

    public class BaseClassWithMobileCacheProperties
    {
        private MobileCache __mobileCache;
        protected MobileCache _mobileCache
        {
            // When a singleton exists, it always wins over the stored instance.
            get { return (MobileCache.Singleton ?? __mobileCache); }
            // While a singleton exists, the assigned value is discarded and the field is cleared
            // to null.
            set { __mobileCache = (MobileCache.Singleton == null) ? value : null; }
        }
        public MobileCache MobileCache
        {
            get { return _mobileCache; }
        }
    }

    public class ShelfLabelItemAndPrice
    {
        private int itemNid;
        private sollevik.Money2 retailPrice;

        /// <summary>
        /// Set only through the constructor, unlike RetailPrice, which can be changed later.
        /// </summary>
        public int ItemNid
        {
            get { return itemNid; }
        }

        public sollevik.Money2 RetailPrice
        {
            get { return retailPrice; }
            set { retailPrice = value; }
        }

        public ShelfLabelItemAndPrice(int itemNid, sollevik.Money2 retailPrice)
        {
            this.itemNid = itemNid;
            this.retailPrice = retailPrice;
        }
    }
}
