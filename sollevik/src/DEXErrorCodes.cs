/*
 * Looks up text for numeric error codes from a DEX communication and parsing library, and
 * classifies codes as communication failures or as a failed port. The table is built once by the
 * static constructor before any member is first used. The two predicates work on the number alone
 * and never consult the table, so a code can be classified even when it has no text. Callers read
 * descriptions from the public dictionary by code number.
 */
using System.Collections.Generic;

namespace sollevik
{
    /// <summary>
    /// All members are static, so there is one shared table per application domain.
    /// </summary>
    public static class DEXErrorCodes
    {
        /// <summary>
        /// Public and writable, so any caller can replace the dictionary or change its entries for
        /// every other caller. The indexer throws KeyNotFoundException for a code that has no
        /// entry, such as 8722 or 8728, while TryGetValue returns false for it instead.
        /// </summary>
        public static Dictionary<int, string> ErrorCodes;

        /// <summary>
        /// True for 8704 through 8727 inclusive and for 8735: 8714 and 8735 give true, while 8728
        /// and 8736 give false. The range is tested numerically, so a code inside it that has no
        /// table entry, such as 8722, also counts as a communication error.
        /// </summary>
        public static bool ErrorIsCommError(int errorCodeNumber)
        {
            return errorCodeNumber == 8735 || (errorCodeNumber >= 8704 && errorCodeNumber <= 8727);
        }

        /// <summary>
        /// Only 8714, the code whose text says the port could not be opened. ErrorIsCommError also
        /// returns true for 8714, so a caller that wants to tell a port failure apart from other
        /// communication errors has to test this one first.
        /// </summary>
        public static bool ErrorCodeIsBadSerialPort(int errorCodeNumber)
        {
            return errorCodeNumber == 8714;
        }

        /// <summary>
        /// The runtime runs this once, before the first access to ErrorCodes or the first call to
        /// either method, and holds a lock while doing so, so concurrent first callers all see one
        /// finished table. If it threw, every later use of the class would throw
        /// TypeInitializationException.
        /// </summary>
        static DEXErrorCodes()
        {
            // The collection initializer calls Add for each pair, and Add throws ArgumentException
            // on a repeated key, so listing a code twice would make the static constructor fail.
            // Keys are not contiguous: 8722, 8728 to 8734 and 8746 to 8751 are among the gaps. By
            // their texts the blocks are session, port and transfer failures from 8704 to 8735,
            // malformed segments, elements, dates, times and counts from 8736 to 8754, library
            // setup at 8768 and 8769, write and length errors from 8784 to 8802, format-table,
            // order and loop structure from 8816 to 8836, short files, integrity codes, version
            // and control-number mismatches and a missing header from 8848 to 8880, and library
            // file problems from 8896 to 8898. 8716 and 8735 carry nearly the same text under
            // different numbers.
            ErrorCodes = new Dictionary<int, string>()
                             {
                                 {
                                     8704,
                                     "As the local system was waiting for the remote system to initiate the communication session an operator aborted the session."
                                 },
                                 {8705, "A file could not be opened."},
                                 {8706, "A file could not be read."},
                                 {8707, "A file could not be written."},
                                 {
                                     8708,
                                     "The local system timed out waiting for communication from the remote system."
                                 },
                                 {
                                     8709,
                                     "The local system received an excessive number of NAKs in response to data which was sent."
                                 },
                                 {8710, "A block with an incorrect CRC was received."},
                                 {8711, "A received block was too large."},
                                 {8712, "An unexpected control character was received."},
                                 {8713, "The remote system aborted a transfer."},
                                 {8714, "The communications port used for communications could not be opened."},
                                 {8715, "The memory buffer used for communications could not be allocated."},
                                 {8716, "Communications failed for an unknown reason."},
                                 {
                                     8717,
                                     "The remote system sent a response indicating that it does not recognize the local system's communication ID."
                                 },
                                 {
                                     8718,
                                     "The remote system sent a response indicating that it does not support any of the same protocol versions the local system supports."
                                 },
                                 {
                                     8719,
                                     "The remote system and the local system were either both trying to transmit or trying to receive data blocks."
                                 },
                                 {
                                     8720,
                                     "The remote system sent a response indicating that it was not ready for a communication session."
                                 },
                                 {8721, "The remote system sent a response which is undefined."},
                                 {
                                     8723,
                                     "The remote system's communication ID did not match the specified value."
                                 },
                                 {
                                     8724,
                                     "The received handshake block was not formatted correctly."
                                 },
                                 {
                                     8725,
                                     "The local system did not support any of the DEX protocol versions specified by the remote system. Supported protocol versions are contained in DEXCOM.DAT."
                                 },
                                 {
                                     8726,
                                     "The DEX protocol version file DEXCOM.DAT could not be accessed."
                                 },
                                 {
                                     8727,
                                     "The communication work file could not be accessed."
                                 },
                                 {8735, "Communication failed for an unknown reason."},
                                 {
                                     8736,
                                     "Current segment did not terminate correctly. A linefeed character (hex:0x0A) did not follow the carriage-return character (hex:0x0D)."
                                 },
                                 {
                                     8737,
                                     "Transaction set ID element (ST01) was formatted incorrectly."
                                 },
                                 {
                                     8738,
                                     "Element contained an invalid date (example: February 30th)."
                                 },
                                 {
                                     8739,
                                     "Element contained an invalid time (example 25 o'clock)."
                                 },
                                 {
                                     8740,
                                     "Element should contain a real number, but it was not a value real number value."
                                 },
                                 {
                                     8741,
                                     "Element should contain an implied decimal, but it was not a valid implied decimal value."
                                 },
                                 {8742, "Date element was incorrectly formatted."},
                                 {8743, "Time element was incorrectly formatted."},
                                 {
                                     8744,
                                     "Element should contain an identifier, but it was incorrectly formatted."
                                 },
                                 {
                                     8745,
                                     "Element should contain an alphanumeric value, but it was incorrectly formatted."
                                 },
                                 {
                                     8752,
                                     "Received segment count (element SE01) did not match the number of received segments."
                                 },
                                 {
                                     8753,
                                     "Received set count (element DXE02) did not match the number of received sets."
                                 },
                                 {
                                     8754,
                                     "Element was present which cannot be present if any other elements from its group are present."
                                 },
                                 {
                                     8768,
                                     "DEXCOM.DLL has not yet been initialized (Initialize has not been successfully called)."
                                 },
                                 {
                                     8769,
                                     "Initialization of the DEX code library failed because memory could not be allocated."
                                 },
                                 {8784, "An error occurred writing to a file."},
                                 {8800, "Length of the segment's ID was invalid."},
                                 {8801, "Length of an element was invalid."},
                                 {8802, "Too many elements in the segment."},
                                 {
                                     8816,
                                     "DEX tables should prevent this error. If it happens, there's something wrong with the DEX table files."
                                 },
                                 {8817, "Segment is not in the correct order."},
                                 {
                                     8818,
                                     "Data envelope header segment (DXS) was expected."
                                 },
                                 {8819, "DEX format table file was missing."},
                                 {8820, "Required element was missing."},
                                 {
                                     8821,
                                     "Element and its paired element were not both present. If either is present, both must be."
                                 },
                                 {
                                     8822,
                                     "At least one element from the group was not present."
                                 },
                                 {8823, "All elements from the group were not present."},
                                 {
                                     8824,
                                     "No other elements from the element's group were present. When the element is present, at least one other element from the group must also be present."
                                 },
                                 {8832, "Segment was repeated too many times in a row."},
                                 {8833, "Loop with no segments within loop."},
                                 {
                                     8834,
                                     "Loop trailer (LE) segment without corresponding loop header (LS) segment."
                                 },
                                 {8835, "Segment sequence within a loop was repeated too many times."},
                                 {
                                     8836,
                                     "For the DEX version specified in the envelope header (DXS03), the DEX format tables being used did not support the transaction set ID (ST01)."
                                 },
                                 {8848, "File being read was not large enough."},
                                 {
                                     8864,
                                     "Integrity check code (G8501) did not match the calculated value."
                                 },
                                 {
                                     8865,
                                     "One or more of the DEX format table files were formatted incorrectly."
                                 },
                                 {
                                     8866,
                                     "Version of DEXCOM.DLL being used did not support this version of DEX format tables."
                                 },
                                 {
                                     8867,
                                     "DEX format tables don't support the version specified in the envelope header (DXS03)."
                                 },
                                 {
                                     8868,
                                     "For the DEX version specified in the envelope header (DXS03), the transaction set ID (ST01) was not associated with the functional group (DXS02) in the DEX format tables being used."
                                 },
                                 {8869, "Loop ID element (LS01) did not contain a valid value."},
                                 {
                                     8870,
                                     "Set control number in the header (ST02) did not match the number in the trailer (SE02)."
                                 },
                                 {
                                     8871,
                                     "Transmission control number in the envelope header (DXS04) does not match the number in the trailer (DXE01)."
                                 },
                                 {8880, "Transaction set header segment (ST) was missing."},
                                 {
                                     8896,
                                     "An unknown error has occurred. You will need to call Intermec Developer Support."
                                 },
                                 {
                                     8897,
                                     "Required ITCDEX.DLL file is missing or corrupt."
                                 },
                                 {
                                     8898,
                                     "Required ITCDEX.DLL file is out of date. Replace with current toolkit version."
                                 },
                             };
        }
    }
}
