using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// A <see cref="PalletHeader"/> represents a single Pallet.
    /// </summary>
    public class PalletHeader : IEquatable<PalletHeader>
    {
        #region Public properties
        /// <summary>
        /// The Global ID of the Pallet.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The Warehouse that the Pallet is coming from
        /// </summary>
        public int FromWhseNid { get; set; }

        /// <summary>
        /// The Truck that the Pallet is scheduled to be dispatched on.
        /// </summary>
        public int? TrkNid { get; set; }

        /// <summary>
        /// The Employee that the Pallet is assigned to.
        /// </summary>
        public int? EmpNid { get; set; }

        /// <summary>
        /// The Delivery Date of the Pallet.
        /// </summary>
        public DateTime DeliveryDate { get; set; }

        /// <summary>
        /// The earliest time that the Pallet may be picked - for Dispatch-by-Time Pallets only
        /// </summary>
        public DateTime? DispatchTime { get; set; }

        /// <summary>
        /// If True, the Pallet is a Priority Dispatch.
        /// </summary>
        public bool PriorityDispatch { get; set; }

        /// <summary>
        /// If True, the Pallet is ready to be dispatched - needed for the stacking evaluation
        /// </summary>
        public bool ReadyToDispatch { get; set; }

        /// <summary>
        /// The size of the Pallet.  This property is important for calculating the total volume of Pallets.
        /// </summary>
        public int? PalletSizeNid { get; set; }

        /// <summary>
        /// The image of the Pallet.  This overrides PalletSizeNid if both are set.
        /// </summary>
        public int? PalletImageNid { get; set; }

        /// <summary>
        /// Text description of the Pallet Size.  Should only be used by VoicePick for order-type allocation.  Set to NULL for all other apps.
        /// </summary>
        public string VoicePickPalletSizeDescription { get; set; }

        /// <summary>
        /// The Staging Location this pallet is allocated against
        /// </summary>
        public int? StagingLocationNid { get; set; }

        /// <summary>
        /// True if the pallet should be picked in reverse LIFO order
        /// </summary>
        public bool StagingLocationReverseDispatch { get; set; }

        /// <summary>
        /// A flag that indicates if a pallet has been stacked. 
        /// This field was added for the VoicePick solution so it knows whether or not to filter pallets. 
        /// </summary>
        public bool IsStacked { get; set; }


        /// <summary>
        /// If true, this pallet is considered a last-minute, must-go-first pallet.
        /// </summary>
        public bool IsLastMinutePallet { get; set; }

        /// <summary>
        /// The unique, current, 8-digit pallet ID assigned to this pallet by the InSite WMS.
        /// Used by the VoicePick product integration services.
        /// </summary>
        public string VertiquePalletID { get; set; }

        #endregion
        #region Constructors & destructors

        /// <summary>
        /// Not callable from outside the class, so code elsewhere must build a header through a
        /// public constructor that supplies at least ID, warehouse, truck, employee and delivery
        /// date.
        /// </summary>
        private PalletHeader()
        {
        }

        /// <summary>
        /// Chains with no dispatch time, both flags false, no size or image, and an empty size
        /// description. An empty string is not null, so ToXElement still writes that attribute.
        /// </summary>
        public PalletHeader(string ID, int FromWhseNid, int? TrkNid, int? EmpNid, DateTime DeliveryDate)
            : this(ID, FromWhseNid, TrkNid, EmpNid, DeliveryDate, null, false, false, null, "", null, null) 
        {

        }

        /// <summary>
        /// StagingLocationNid, StagingLocationReverseDispatch, IsStacked, IsLastMinutePallet and
        /// VertiquePalletID are not set here. They stay null or false until assigned through their
        /// properties.
        /// </summary>
        public PalletHeader(string ID, int FromWhseNid, int? TrkNid, int? EmpNid, DateTime DeliveryDate,
            DateTime? DispatchTime, bool PriorityDispatch, bool ReadyToDispatch, int? PalletSizeNid, string VoicePickPalletSizeDescription,
            int? PalletImageNid)
        {
            this.ID = ID;
            this.FromWhseNid = FromWhseNid;
            this.TrkNid = TrkNid;
            this.EmpNid = EmpNid;
            this.DeliveryDate = DeliveryDate;

            this.DispatchTime = DispatchTime;
            this.PriorityDispatch = PriorityDispatch;

            this.PalletSizeNid = PalletSizeNid;
            this.VoicePickPalletSizeDescription = VoicePickPalletSizeDescription;
            this.PalletImageNid = PalletImageNid;

            this.ReadyToDispatch = ReadyToDispatch;
        }

        /// <summary>
        /// Repeats the assignments of the overload above instead of chaining to it, so a field
        /// added there must also be added here.
        /// </summary>
        public PalletHeader(string ID, int FromWhseNid, int? TrkNid, int? EmpNid, DateTime DeliveryDate,
           DateTime? DispatchTime, bool PriorityDispatch, bool ReadyToDispatch, int? PalletSizeNid, string VoicePickPalletSizeDescription,
           int? PalletImageNid, string VertiquePalletID)
        {
            this.ID = ID;
            this.FromWhseNid = FromWhseNid;
            this.TrkNid = TrkNid;
            this.EmpNid = EmpNid;
            this.DeliveryDate = DeliveryDate;

            this.DispatchTime = DispatchTime;
            this.PriorityDispatch = PriorityDispatch;

            this.PalletSizeNid = PalletSizeNid;
            this.VoicePickPalletSizeDescription = VoicePickPalletSizeDescription;
            this.PalletImageNid = PalletImageNid;

            this.ReadyToDispatch = ReadyToDispatch;

            this.VertiquePalletID = VertiquePalletID;
        }

        #endregion
        #region Public methods

        /// <summary>
        /// Hashes only ID, which Equals also compares, so equal headers always hash alike. ID must
        /// not be null here. No field that Equals compares should change while the header is in a
        /// hashed collection.
        /// </summary>
        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as PalletHeader);
        }

        /// <summary>
        /// Identity is ID, warehouse, truck, delivery date and employee, and two null trucks or
        /// employees match. All other fields are ignored. Moving a pallet to another truck or
        /// worker therefore gives an unequal header.
        /// </summary>
        public bool Equals(PalletHeader other)
        {
            return (other != null &&
                other.ID == this.ID &&
                other.FromWhseNid == this.FromWhseNid && 
                other.TrkNid == this.TrkNid && 
                other.DeliveryDate == this.DeliveryDate &&
                other.EmpNid == this.EmpNid);
        }

        public XElement ToXElement()
        {
            return this.ToXElement("PalletHeader");
        }

        public XElement ToXElement(string Name)
        {
            // These attributes are always written, and XAttribute throws on a null value, so ID
            // must be set. DeliveryDate is written in XmlConvert round-trip form and the flags as
            // true or false.
            XElement result = new XElement(Name,
                new XAttribute("ID", this.ID),
                new XAttribute("DeliveryDate", this.DeliveryDate),
                new XAttribute("PriorityDispatch", this.PriorityDispatch),
                new XAttribute("ReadyToDispatch", this.ReadyToDispatch),
                new XAttribute("FromWhseNid", this.FromWhseNid)
                );

            // Null optional values are left out because XAttribute rejects null, so a reader must
            // treat a missing attribute as null.
            if (this.TrkNid != null)
                result.Add(new XAttribute("TrkNid", this.TrkNid));

            if (this.EmpNid != null)
                result.Add(new XAttribute("EmpNid", this.EmpNid));

            if (this.DispatchTime != null)
                result.Add(new XAttribute("DispatchTime", this.DispatchTime));

            if (this.PalletSizeNid != null)
                result.Add(new XAttribute("PalletSizeNid", this.PalletSizeNid));

            if (this.PalletImageNid != null)
                result.Add(new XAttribute("PalletImageNid", this.PalletImageNid));

            if (this.VoicePickPalletSizeDescription != null)
                result.Add(new XAttribute("VoicePickPalletSizeDescription", VoicePickPalletSizeDescription));

            if (this.StagingLocationNid != null)
                result.Add(new XAttribute("StagingLocationNid", this.StagingLocationNid));

            // StagingLocationReverseDispatch, IsStacked, IsLastMinutePallet and VertiquePalletID
            // are never written and are lost through this element.
            return result;
        }

        #endregion
    }
}
