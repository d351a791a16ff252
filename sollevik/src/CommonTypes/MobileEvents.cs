/*
 * Keeps an ordered list of mobile worker events and converts each event to and from a one-line
 * text blob. A multi-line blob is split on newlines, each line is trimmed and empty lines are
 * dropped. Each remaining line goes to MobileEvent.GetFromBlob, which reads the time, employee
 * number and one-character type token before '=' and hands the body after it to the subclass for
 * that type; lines it cannot read are skipped. Going the other way, each subclass's GetBlob writes
 * the shared prefix from GetBlobPrefix followed by its own body. Events keep insertion order, and
 * the reverse-order view reads that order backwards without looking at times.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using sollevik;

namespace CommonTypes
{
    public class MobileEvents
    {
        /// <summary>
        /// Events in the order they were added; GetMobileEvents hands out this list itself, so an
        /// Add while a caller is enumerating it makes List throw InvalidOperationException.
        /// </summary>
        private readonly List<MobileEvent> _mobileEvents = new List<MobileEvent>();

        /// <summary>
        /// Only exact empty strings are dropped here; any other line that MobileEvent.GetFromBlob
        /// cannot read comes back null and is skipped, so unreadable lines are discarded without an
        /// error.
        /// </summary>
        public MobileEvents(IEnumerable<string> blobs)
        {
            foreach (MobileEvent mobileEvent in
                blobs
                    .Where(x => x != "")
                        .Select(x => MobileEvent.GetFromBlob(x)))

            {
                if (mobileEvent != null)
                    Add(mobileEvent);
            }
        }

        public MobileEvents()
        {
        }

        /// <summary>
        /// Trim removes the '\r' left by CRLF line endings as well as spaces, so "A\r\n\r\nB"
        /// becomes "A", "" and "B", and the constructor then filters out the empty middle line.
        /// </summary>
        public static MobileEvents GetFromBlob(string blob)
        {
            string[] lines = blob.Split('\n');
            string[] cleanLines = lines.Select(x => x.Trim()).ToArray();
            MobileEvents events = new MobileEvents(cleanLines);
            return events;
        }

        public IEnumerable<MobileEvent> GetMobileEvents()
        {
            return _mobileEvents;
        }

        public void Add(MobileEvent mobileEvent)
        {
            _mobileEvents.Add(mobileEvent);
        }

        /// <summary>
        /// Appends the other collection's events in their order; passing this same instance adds to
        /// the list being enumerated, and List throws InvalidOperationException.
        /// </summary>
        public void Add(MobileEvents mobileEvents)
        {
            foreach (var mobileEvent in mobileEvents._mobileEvents)
                Add(mobileEvent);
        }

        public bool Any()
        {
            return _mobileEvents.Any();
        }

        /// <summary>
        /// Walks the list by index from the end, so the most recently added event comes first; this
        /// matches time order only when events were added in time order.
        /// </summary>
        public IEnumerable<MobileEvent> GetAllMobileEventsInReverseTimeOrder()
        {
            for (int ndx = _mobileEvents.Count - 1; ndx >= 0; ndx--)
                yield return _mobileEvents[ndx];
        }

        /// <summary>
        /// The numeric values are what MobileEventTypeAndCusNid.GetBlob writes; MobileEvent blobs
        /// use the one-character tokens from GetServiceTypeToken instead.
        /// </summary>
        public enum eServiceType
        {
            BadServiceType =        0,      // Where all messed up dates go to - prevents total crash
            MobileLocation =        1,      // Where are you?
            MobileMessage =         2,      // Message to carrier -- dependent on subclass
            FinishedDeliveryStop =  3,      // Finished delivery stop
            FinishedMerchandising = 4,      // Finished a merchandising stop
            StartedMerchandising =  5,      // Started a merchandising stop
            PausedWork =            6,      // Carrier pausing
            ResumedWork =           7,      // Carrier restarting work
            ClockIn =               8,      // Carrier clocking in (odometer = time card number)
            ClockOut =              9,      // Carrier clocking out (odometer = time card number)
            StartedDriving =        10,     // Mobile phone began driving
            StoppedDriving =        11,     // Mobile phone stopped driving
        };

        /// <summary>
        /// Pairs a customer number with an event type in a comma-separated text of two integers,
        /// e.g. CusNid 42 with StartedMerchandising gives "42,5".
        /// </summary>
        public class MobileEventTypeAndCusNid
        {
            public readonly int CusNid;
            public readonly eServiceType ServiceType;

            public bool IsStartedOrFinishedMerchandising
            {
                get
                {
                    return ServiceType == eServiceType.StartedMerchandising
                        || ServiceType == eServiceType.FinishedMerchandising;
                }
            }

            public MobileEventTypeAndCusNid(int cusNid, eServiceType serviceType)
            {
                this.CusNid = cusNid;
                this.ServiceType = serviceType;
            }

            public string GetBlob()
            {
                return string.Format("{0},{1}", CusNid, (int)ServiceType);
            }

            /// <summary>
            /// Reverses GetBlob; a missing comma or a non-number throws, and the enum cast accepts
            /// any integer, so "42,99" yields a ServiceType with no named value.
            /// </summary>
            public MobileEventTypeAndCusNid(string blob)
            {
                var parts = blob.Split(',');
                this.CusNid = int.Parse(parts[0]);
                this.ServiceType = (eServiceType)int.Parse(parts[1]);
            }
        };

        /// <summary>
        /// Base event holding time, employee number and type; subclasses add a body to the blob,
        /// and GetFromBlob chooses which one to build.
        /// </summary>
        public class MobileEvent
        {
            public readonly DateTime EventTime;
            public readonly int EmpNid;
            public readonly eServiceType ServiceType;

            /// <summary>
            /// Must stay the inverse of GetServiceTypeFromToken; tokens are case-sensitive, so 'm'
            /// and 'M', and 'v' and 'V', are different types. A value outside the enum throws
            /// ArgumentException, which makes GetBlobPrefix throw.
            /// </summary>
            private static char GetServiceTypeToken(eServiceType serviceType)
            {
                switch (serviceType)
                {
                    case eServiceType.BadServiceType: return 'X';
                    case eServiceType.MobileLocation: return 'L';
                    case eServiceType.MobileMessage: return 'm';
                    case eServiceType.FinishedDeliveryStop: return 'D';
                    case eServiceType.FinishedMerchandising: return 'M';
                    case eServiceType.StartedMerchandising: return 'S';
                    case eServiceType.PausedWork: return 'P';
                    case eServiceType.ResumedWork: return 'R';
                    case eServiceType.ClockIn: return 'I';
                    case eServiceType.ClockOut: return 'O';
                    case eServiceType.StartedDriving: return 'v';
                    case eServiceType.StoppedDriving: return 'V';
                    default: throw new ArgumentException(serviceType.ToString());
                }
            }

            public override string ToString()
            {
                return string.Format("{0:g} {1}", EventTime, ServiceType);
            }

            /// <summary>
            /// Unknown characters become BadServiceType instead of throwing; GetFromBlob's switch
            /// has no case for that type, so such a line parses to null.
            /// </summary>
            private static eServiceType GetServiceTypeFromToken(char serviceTypeToken)
            {
                switch (serviceTypeToken)
                {
                    case 'X': return eServiceType.BadServiceType;
                    case 'L': return eServiceType.MobileLocation;
                    case 'm': return eServiceType.MobileMessage;
                    case 'D': return eServiceType.FinishedDeliveryStop;
                    case 'M': return eServiceType.FinishedMerchandising;
                    case 'S': return eServiceType.StartedMerchandising;
                    case 'P': return eServiceType.PausedWork;
                    case 'R': return eServiceType.ResumedWork;
                    case 'I': return eServiceType.ClockIn;
                    case 'O': return eServiceType.ClockOut;
                    case 'v': return eServiceType.StartedDriving;
                    case 'V': return eServiceType.StoppedDriving;
                    default: return eServiceType.BadServiceType;
                }
            }

            public MobileEvent(DateTime eventTime, int empNid, eServiceType serviceType)
            {
                EventTime = eventTime;
                EmpNid = empNid;
                ServiceType = serviceType;
            }

            /// <summary>
            /// Writes the time to the minute, 'E', the employee number, the type token and '='; for
            /// employee 17 clocking in, the 13-character time is followed by "E17I=". Seconds are
            /// not written, so a parsed event's time is cut to the minute.
            /// </summary>
            protected string GetBlobPrefix()
            {
                return string.Format("{0:yyyyMMdd:HHmm}E{1}{2}=", EventTime, EmpNid, GetServiceTypeToken(ServiceType));
            }

            /// <summary>
            /// Events of the base type have no body; the subclasses override this to return
            /// GetBlobPrefix plus their body.
            /// </summary>
            public virtual string GetBlob()
            {
                return "";
            }

            /// <summary>
            /// Returns null for a line it cannot read; parse errors thrown inside the try are
            /// turned into null rather than passed on.
            /// </summary>
            public static MobileEvent GetFromBlob(string blob)
            {
                var eventTime = DateTime.MinValue;
                int empNid = 0;
                // The first '=' ends the prefix, so a body may itself contain '='.
                var equalSignIndex = blob.IndexOf('=');
                if (equalSignIndex < 0)
                    return null;
                // The character just before '=' is the type token, so the time-and-employee part
                // stops one short of it. For "<time>E17O=4521" the token is 'O', nidAndTime is
                // "<time>E17" and the body is "4521", which becomes an odometer reading of 4521.
                string nidAndTime = blob.Substring(0, equalSignIndex - 1);
                char serviceTypeTokenChar = blob[equalSignIndex - 1];
                string bodyString = blob.Substring(equalSignIndex + 1);
                try
                {
                    // Parse the NID and Time.
                    int empSeparatorIndex = nidAndTime.IndexOf('E');
                    // The time part holds only digits and ':', so the first 'E' is the separator
                    // between time and employee number.
                    if (empSeparatorIndex < 0)
                        return null;
                    string timeString = nidAndTime.Substring(0, empSeparatorIndex);
                    string nidString = nidAndTime.Substring(empSeparatorIndex + 1);
                    // yyyyMMdd:HHmm is 13 characters with ':' at index 8; these checks reject a
                    // wrong shape before ParseExact is tried.
                    if (timeString.Length != 13)
                        return null;
                    if (timeString[8] != ':')
                        return null;
                    eventTime = DateTime.ParseExact(timeString, "yyyyMMdd:HHmm", null);
                    empNid = int.Parse(nidString);

                    // Parse the service type and construct the appropriate object.
                    var serviceType = GetServiceTypeFromToken(serviceTypeTokenChar);
                    // Chooses the subclass by type; pause, resume and driving events carry no
                    // body, so the text after '=' is ignored for them, and BadServiceType falls
                    // through to the null at the end.
                    switch (serviceType)
                    {
                        case eServiceType.MobileLocation:
                            return new MobileLocation(eventTime, empNid, bodyString);
                        case eServiceType.PausedWork:
                        case eServiceType.ResumedWork:
                        case eServiceType.StartedDriving:
                        case eServiceType.StoppedDriving:
                            return new MobileEvent(eventTime, empNid, serviceType);
                        case eServiceType.MobileMessage:
                            // The flag selects the constructor that undoes GetProtectedString's
                            // escaping.
                            return new MobileMessage(eventTime, empNid, bodyString, true);
                        case eServiceType.ClockIn:
                        case eServiceType.ClockOut:
                            return new MobileOdometer(eventTime, empNid, serviceType, bodyString);
                        case eServiceType.FinishedDeliveryStop:
                        case eServiceType.FinishedMerchandising:
                        case eServiceType.StartedMerchandising:
                            return new MobileService(eventTime, empNid, serviceType, bodyString);
                    }
                }
                catch
                {
                    return null;
                }
                return null;
            }
        };

        /// <summary>
        /// Location event whose body is latitude and longitude separated by a comma.
        /// </summary>
        public class MobileLocation : MobileEvent
        {

            public readonly double Latitude;
            public readonly double Longitude;

            /// <summary>
            /// Takes the type as a parameter, so a location can be recorded under another event
            /// type; the shorter overload passes MobileLocation.
            /// </summary>
            public MobileLocation(DateTime eventTime, int empNid, double latitude, double longitude, eServiceType serviceType)
                : base(eventTime, empNid, serviceType)
            {
                this.Latitude = latitude;
                this.Longitude = longitude;
            }

            public MobileLocation(DateTime eventTime, int empNid, double latitude, double longitude)
                : this(eventTime, empNid, latitude, longitude, eServiceType.MobileLocation)
            {
            }

            public MobileLocation(DateTime eventTime, int empNid, eServiceType serviceType, string blob)
                : base(eventTime, empNid, serviceType)
            {
                // Only the first two comma parts are read; fewer than two throws
                // IndexOutOfRangeException, which GetFromBlob turns into null.
                var parts = blob.Split(',');
                var latitude = parts[0];
                var longitude = parts[1];
                // Parses with the invariant culture, and GetBlob also formats with it, so the
                // decimal mark is always '.' and never collides with the comma split.
                this.Latitude = double.Parse(latitude, CultureInfo.InvariantCulture);
                this.Longitude = double.Parse(longitude, CultureInfo.InvariantCulture);
            }

            public MobileLocation(DateTime eventTime, int empNid, string blob)
                : this (eventTime, empNid, eServiceType.MobileLocation, blob)
            {
            }

            public override string GetBlob()
            {
                // Rounds to at most five decimals and drops trailing zeros: 59.913868 is written
                // as 59.91387 and 10.5 stays 10.5.
                return GetBlobPrefix()
                       + string.Format(CultureInfo.InvariantCulture, "{0:#.#####},{1:#.#####}", Latitude, Longitude);
            }
        };

        /// <summary>
        /// Clock-in and clock-out event whose body is a single decimal integer.
        /// </summary>
        public class MobileOdometer : MobileEvent
        {
            public readonly int OdometerReading;

            public MobileOdometer(DateTime eventTime, int empNid, eServiceType serviceType, int odometerReading)
                : base(eventTime, empNid, serviceType)
            {
                this.OdometerReading = odometerReading;
            }

            public MobileOdometer(DateTime eventTime, int empNid, eServiceType serviceType, string blob)
                :this( eventTime, empNid, serviceType, int.Parse(blob))
            {
            }

            public override string GetBlob()
            {
                return GetBlobPrefix() + this.OdometerReading;
            }
        };

        public class MobileService : MobileEvent
        {
            public readonly int CusNid;

            /// <summary>
            /// This overload takes the customer number before the type, while the blob overload
            /// takes the type before the body.
            /// </summary>
            public MobileService(DateTime eventTime, int empNid, int cusNid, eServiceType serviceType)
                : base(eventTime,empNid,serviceType)
            {
                this.CusNid = cusNid;
            }

            public MobileService(DateTime eventTime, int empNid, eServiceType serviceType, string blob)
                : base(eventTime, empNid, serviceType)
            {
                // The body is the customer number alone, as GetBlob writes it, so a body of "305"
                // gives CusNid 305.
                this.CusNid = int.Parse(blob);
            }

            public override string GetBlob()
            {
                return GetBlobPrefix() + this.CusNid.ToString();
            }
        }

        /// <summary>
        /// Holds text that could not be handled, along with its error; both pass through
        /// StringHelper.Truncate with a limit of 500, and empty input is stored as null.
        /// </summary>
        public class MobileBadEvent : MobileEvent
        {
            public readonly string BadBlob;
            public readonly string Error;

            public MobileBadEvent(DateTime eventTime, int empNid, string badBlob, string error)
                : base(eventTime, empNid, eServiceType.BadServiceType)
            {
                this.BadBlob = string.IsNullOrEmpty(badBlob) ? null : StringHelper.Truncate(badBlob, 500);
                this.Error = string.IsNullOrEmpty(error) ? null : StringHelper.Truncate(error, 500);
            }

            /// <summary>
            /// Writes the stored text itself with no prefix, or null when none was given.
            /// </summary>
            public override string GetBlob()
            {
                return BadBlob;
            }
        };

        /// <summary>
        /// Message event whose body is the text with backslash escapes, so a message never breaks
        /// the one-event-per-line layout.
        /// </summary>
        public class MobileMessage : MobileEvent
        {
            public readonly string Message;

            public MobileMessage(DateTime eventTime, int empNid, string message)
                : base(eventTime, empNid, eServiceType.MobileMessage)
            {
                // Empty messages are stored as null; the blob constructor below applies neither
                // this nor the 500 limit, so a parsed empty body stays an empty string.
                this.Message = string.IsNullOrEmpty(message) ? null : StringHelper.Truncate(message, 500);
            }

            public MobileMessage(DateTime eventTime, int empNid, string blob, bool isFromBlob )
                : base(eventTime, empNid, eServiceType.MobileMessage)
            {
                this.Message = GetOriginalString(blob);
            }

            public override string GetBlob()
            {
                // Message is null when the message was constructed empty; that writes an empty body.
                var protectedString = GetProtectedString(Message ?? "");
                // Spaces are not escaped, so leading or trailing spaces of a message are lost when
                // MobileEvents.GetFromBlob trims the line.
                return GetBlobPrefix() + protectedString;
            }

            /// <summary>
            /// Backslash, newline, carriage return, tab and NUL each become a backslash plus a
            /// letter or digit: the text hi, newline, a\b is written as hi\na\\b, with no raw
            /// newline left to split on.
            /// </summary>
            private static string GetProtectedString(string message)
            {
                StringBuilder sb = new StringBuilder();
                foreach (char chr in message)
                {
                    var encodedCharacter = GetEncodedCharacter(chr);
                    if (encodedCharacter == null)
                    {
                        sb.Append(chr);  // Regular characters stay as-is
                    }
                    else
                    {
                        sb.Append('\\'); // Special characters get replaced with an encoded character.
                        sb.Append(encodedCharacter);
                    }
                }
                return sb.ToString();
            }

            /// <summary>
            /// Reads a backslash and the character after it as one unit, and unknown escapes such
            /// as \q give q. A lone backslash at the end moves the index past the string and throws
            /// IndexOutOfRangeException, which GetFromBlob turns into null.
            /// </summary>
            private static string GetOriginalString(string protectedString)
            {
                StringBuilder sb = new StringBuilder();
                for (int ndx = 0; ndx < protectedString.Length; ndx++)
                {
                    if (protectedString[ndx] == '\\')
                    {
                        ndx++;
                        sb.Append(GetDecodedCharacter(protectedString[ndx]));
                    }
                    else
                    {
                        sb.Append(protectedString[ndx]);
                    }
                }
                return sb.ToString();
            }

            /// <summary>
            /// Maps an escape letter back to its character; GetEncodedCharacter must remain its
            /// exact inverse.
            /// </summary>
            private static char GetDecodedCharacter(char chr)
            {
                if (chr == '\\') return chr;
                if (chr == 'n') return '\n';
                if (chr == 'r') return '\r';
                if (chr == 't') return '\t';
                if (chr == '0') return '\0';
                return chr;
            }

            /// <summary>
            /// Null means the character is written unchanged.
            /// </summary>
            private static char? GetEncodedCharacter(char chr)
            {
                if (chr == '\\') return chr;
                if (chr == '\n') return 'n';
                if (chr == '\r') return 'r';
                if (chr == '\t') return 't';
                if (chr == '\0') return '0';
                return null;
            }
        };



        /// <summary>
        /// These static helpers only call the matching constructor; GetMobileWorkEvent builds a
        /// base MobileEvent, whose GetBlob returns an empty string.
        /// </summary>
        public static MobileLocation GetMobileLocation(DateTime eventTime, int empNid, double latitude, double longitude)
        {
            var mobileLocation = new MobileLocation(eventTime, empNid, latitude, longitude);
            return mobileLocation;
        }

        public static MobileOdometer GetOdometerReadingEvent(DateTime eventTime, int empNid, eServiceType serviceType, int odometerReading)
        {
            MobileOdometer odometerReadingEvent = new MobileOdometer(eventTime, empNid, serviceType, odometerReading);
            return odometerReadingEvent;
        }

        public static MobileEvent GetMobileWorkEvent(DateTime eventTime, int empNid, eServiceType serviceType)
        {
            MobileEvent mobileEvent = new MobileEvent(eventTime, empNid, serviceType);
            return mobileEvent;
        }

        public static MobileService GetServiceEventForCustomer(DateTime eventTime, int empNid, int cusNid, eServiceType serviceType)
        {
            MobileService mobileService = new MobileService(eventTime, empNid, cusNid, serviceType);
            return mobileService;
        }

        public static MobileMessage GetMobileMessage(DateTime eventTime, int empNid, string message)
        {
            MobileMessage mobileMessage = new MobileMessage(eventTime, empNid, message);
            return mobileMessage;
        }
    }
}
