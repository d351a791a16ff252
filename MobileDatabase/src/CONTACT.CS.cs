/*
 * Presents one downloaded contact as an editable object whose edits are recorded as change entries
 * instead of being written into the downloaded record. Editable text and flag properties read
 * through MobileCache.GetMobileChangeValue, passing a change kind, the contact's RecNid and the
 * downloaded value. Their setters make the same lookup first and call
 * MobileCache.MobileUpload.AddMobileChangeValue, tagged with MobileCache.RouteEmpNid, only when
 * the new value differs. The remaining properties read the downloaded record directly and have no
 * setter. Nothing in this class modifies the downloaded record.
 */
using MobileDatabase.Upload;

namespace MobileDatabase
{
    /// <summary>
    /// Each instance is bound to one cache and one downloaded record, held in private properties
    /// that only the constructor assigns.
    /// </summary>
    public class UpdatableContactRecord
    {
        /// <summary>
        /// Neither argument is checked here, so a null cache or record surfaces only when a
        /// property is first read or written.
        /// </summary>
        public UpdatableContactRecord(MobileCache MobileCache, MobileDatabase.Download.ContactRecord DownloadedContactRecord)
        {
            this.MobileCache = MobileCache;
            this.DownloadedContactRecord = DownloadedContactRecord;
        }

        private MobileDatabase.MobileCache MobileCache { get; set; }
        private MobileDatabase.Download.ContactRecord DownloadedContactRecord { get; set; }

        /// <summary>
        /// These identifiers come straight from the downloaded record; RecNid is also the key that
        /// every change lookup and upload entry in this class uses.
        /// </summary>
        public int ContactRecordNid { get { return DownloadedContactRecord.RecNid; } }
        public int CusNid { get { return DownloadedContactRecord.CusNid; } }

        public string ContactName
        {
            get
            {
                // The downloaded name is passed as the third argument, so the result is whatever
                // the cache returns for this change kind and RecNid given that value, not
                // necessarily the raw downloaded field.
                return MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactName,
                                                        DownloadedContactRecord.RecNid,
                                                        DownloadedContactRecord.ContactName);
            }

            set
            {
                // Comparing against the current effective value first means that assigning the
                // value already shown adds no upload entry. String != is ordinal value equality,
                // so a change of case, or from null to empty, still counts as a change.
                if (MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactName,
                                                     DownloadedContactRecord.RecNid,
                                                     DownloadedContactRecord.ContactName) != value)
                {
                    // The entry carries the route employee's id from the cache rather than
                    // anything from the contact, with RecNid identifying which contact changed.
                    MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.ContactName,
                                                                  DownloadedContactRecord.RecNid,
                                                                  value,
                                                                  MobileCache.RouteEmpNid);
                }
            }
        }

        /// <summary>
        /// ContactTitle, ContactNote, PhoneNumber, PhoneNumber2 and Email follow the same
        /// read-through and compare-then-queue pattern as ContactName, each with its own change
        /// kind.
        /// </summary>
        public string ContactTitle
        {
            get
            {
                return MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactTitle,
                                                        DownloadedContactRecord.RecNid,
                                                        DownloadedContactRecord.ContactTitle);
            }

            set
            {
                if (MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactTitle,
                                                     DownloadedContactRecord.RecNid,
                                                     DownloadedContactRecord.ContactTitle) != value)
                {
                    MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.ContactTitle,
                                                                  DownloadedContactRecord.RecNid,
                                                                  value,
                                                                  MobileCache.RouteEmpNid);
                }
            }
        }

        public string ContactNote
        {
            get
            {
                return MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactNote,
                                                        DownloadedContactRecord.RecNid,
                                                        DownloadedContactRecord.ContactNote);
            }

            set
            {
                if (MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactNote,
                                                     DownloadedContactRecord.RecNid,
                                                     DownloadedContactRecord.ContactNote) != value)
                {
                    MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.ContactNote,
                                                                  DownloadedContactRecord.RecNid,
                                                                  value,
                                                                  MobileCache.RouteEmpNid);
                }
            }
        }

        public string PhoneNumber
        {
            get
            {
                // The change kind here is ContactPhoneNumber; a new editable field must pair its
                // own eChange value with its own downloaded field in both the getter and the
                // setter, or reads and writes will address different entries.
                return MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactPhoneNumber,
                                                        DownloadedContactRecord.RecNid,
                                                        DownloadedContactRecord.PhoneNumber);
            }

            set
            {
                if (MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactPhoneNumber,
                                                     DownloadedContactRecord.RecNid,
                                                     DownloadedContactRecord.PhoneNumber) != value)
                {
                    MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.ContactPhoneNumber,
                                                                  DownloadedContactRecord.RecNid,
                                                                  value,
                                                                  MobileCache.RouteEmpNid);
                }
            }
        }

        public string PhoneNumber2
        {
            get
            {
                return MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactPhoneNumber2,
                                                        DownloadedContactRecord.RecNid,
                                                        DownloadedContactRecord.PhoneNumber2);
            }

            set
            {
                if (MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactPhoneNumber2,
                                                     DownloadedContactRecord.RecNid,
                                                     DownloadedContactRecord.PhoneNumber2) != value)
                {
                    MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.ContactPhoneNumber2,
                                                                  DownloadedContactRecord.RecNid,
                                                                  value,
                                                                  MobileCache.RouteEmpNid);
                }
            }
        }

        /// <summary>
        /// Phone types bypass the cache and have no setter, so they always show the downloaded
        /// values.
        /// </summary>
        public int PhoneType { get { return DownloadedContactRecord.PhoneType; } }
        public int PhoneType2 { get { return DownloadedContactRecord.PhoneType2; } }

        public string Email
        {
            get
            {
                return MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactEmail,
                                                        DownloadedContactRecord.RecNid,
                                                        DownloadedContactRecord.Email);
            }

            set
            {
                if (MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactEmail,
                                                     DownloadedContactRecord.RecNid,
                                                     DownloadedContactRecord.Email) != value)
                {
                    MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.ContactEmail,
                                                                  DownloadedContactRecord.RecNid,
                                                                  value,
                                                                  MobileCache.RouteEmpNid);
                }
            }
        }

        /// <summary>
        /// Email type is likewise read-only and comes from the downloaded record alone.
        /// </summary>
        public int EmailType { get { return DownloadedContactRecord.EmailType; } }

        /// <summary>
        /// Flags pass through the string-based change layer as text: bool.ToString gives "True" or
        /// "False", which bool.Parse reads back case-insensitively. Any other text returned by the
        /// cache makes bool.Parse throw FormatException.
        /// </summary>
        public bool OrdersFlag
        {
            get
            {
                return bool.Parse(MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactOrdersFlag,
                                                                   DownloadedContactRecord.RecNid,
                                                                   DownloadedContactRecord.OrdersFlag.ToString()));
            }

            set
            {
                // The comparison is on parsed booleans, so a stored "true" and an assigned true
                // are equal and no entry is added.
                if (bool.Parse(
                        MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactOrdersFlag,
                                                         DownloadedContactRecord.RecNid,
                                                         DownloadedContactRecord.OrdersFlag.ToString())) != value)
                {
                    // value.ToString() stores "True" or "False", keeping the entry in a form the
                    // getter above can parse.
                    MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.ContactOrdersFlag,
                                                                  DownloadedContactRecord.RecNid,
                                                                  value.ToString(),
                                                                  MobileCache.RouteEmpNid);
                }
            }
        }

        /// <summary>
        /// Payments, service, auto-fax and auto-email flags read only the downloaded record and
        /// cannot be changed through this class.
        /// </summary>
        public bool PaymentsFlag { get { return DownloadedContactRecord.PaymentsFlag; } }
        public bool ServiceFlag { get { return DownloadedContactRecord.ServiceFlag; } }

        public bool AutoFaxFlag
        {
            get { return DownloadedContactRecord.AutoFaxFlag; }
        }

        public bool AutoEmailFlag
        {
            get { return DownloadedContactRecord.AutoEmailFlag; }
        }

        /// <summary>
        /// Same string round trip as OrdersFlag, under the ContactDecisionMakerFlag change kind.
        /// </summary>
        public bool DecisionMakerFlag
        {
            get
            {
                return bool.Parse(MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactDecisionMakerFlag,
                                                                   DownloadedContactRecord.RecNid,
                                                                   DownloadedContactRecord.DecisionMakerFlag.ToString()));
            }

            set
            {
                if (bool.Parse(
                        MobileCache.GetMobileChangeValue(MobileChange.eChange.ContactDecisionMakerFlag,
                                                         DownloadedContactRecord.RecNid,
                                                         DownloadedContactRecord.DecisionMakerFlag.ToString())) != value)
                {
                    // As with the other setters, the entry is added only after the parsed current
                    // value was found to differ.
                    MobileCache.MobileUpload.AddMobileChangeValue(MobileChange.eChange.ContactDecisionMakerFlag,
                                                                  DownloadedContactRecord.RecNid,
                                                                  value.ToString(),
                                                                  MobileCache.RouteEmpNid);
                }
            }
        }
    }
}
