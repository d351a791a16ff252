/*
 * Parses a customer's events blob into CusEvent objects, one per event record. Each record is a
 * task letter, then an employee nid of four or five digits depending on the customer, then option
 * codes. Reading of a record stops at the first byte that is not an option code. That byte is left
 * unread, so it becomes the next record's task letter.
 */
using System.Collections.Generic;
using System.Linq;

using sollevik;

namespace MobileDatabase.Download {
    public class CusEvents {
        public List<CusEvent> CustomerEvents { get { return events; } }
        List<CusEvent> events = new List<CusEvent>();

        public CusEvents(MobileDownload mobileDownload, Customer customer, IEnumerable<byte> EventsBlob) {
            // A null blob leaves the list empty.
            if (EventsBlob == null)
                return;
            var b = EventsBlob.ToArray();
            int i = 0;
            while (i < b.Length) {
                // Task letters map from 'A' upward, so 'A' is 0 and 'C' is 2.
                var e = (eTask)(b[i++] - (byte)'A');
                bool hasPostReset = false;
                bool hasDexOrderCalc = false;
                bool hasOrderEntry = false;
                bool hasPostOrder = false;
                bool hasGetCustomer = false;
                bool hasPostReport = false;
                bool hasLiveVendSetup = false;
                // These defaults apply when a record has no 'c' code.
                int repeatEveryNthDay = 1;
                int afterNDays = 1;
                int? afterEmpNid = null;
                bool error = false;
                int empNid = 0;
                // The nid has a fixed width, so the option digits that follow cannot run into it;
                // "0123" reads as 123.
                if (!customer.IsFiveDigitEmpNids) {
                    // 4 digit empNids
                    empNid = (b[i] - '0') * 1000 + (b[i + 1] - '0') * 100 + (b[i + 2] - '0') * 10 + (b[i + 3] - '0');
                    i += 4;
                }
                else {
                    // 5 digit empNids
                    empNid = (b[i] - '0') * 10000 + (b[i + 1] - '0') * 1000 + (b[i + 2] - '0') * 100 + (b[i + 3] - '0') * 10 + (b[i + 4] - '0');
                    i += 5;
                }
                while (i < b.Length && !error) {

                    switch ((char)b[i]) {
                        case '0':
                            hasLiveVendSetup = true;
                            ++i;
                            break;
                        case '1':
                            hasPostReset = true;
                            ++i;
                            break;
                        case '2':
                            hasDexOrderCalc = true;
                            ++i;
                            break;
                        case '3':
                            hasOrderEntry = true;
                            ++i;
                            break;
                        case '4':
                            hasPostOrder = true;
                            ++i;
                            break;
                        case '5':
                            hasGetCustomer = true;
                            ++i;
                            break;
                        case '6':
                            hasPostReport = true;
                            ++i;
                            break;
                        // 'c' takes two letter-coded values with 'A' meaning 0, so "cDB" gives
                        // repeatEveryNthDay 3 and afterNDays 1.
                        case 'c':
                            repeatEveryNthDay = b[i + 1] - 'A';
                            afterNDays = b[i + 2] - 'A';
                            i += 3;
                            break;

                        // Skips a section enclosed in '~' characters without reading it; a missing
                        // closing '~' runs past the end of the array.
                        case '~':
                            ++i; // punt until
                            while (b[i] != '~')
                                ++i;
                            ++i;
                            break;

                        // Reads the decimal digits up to the closing '!' as afterEmpNid, so "!42!"
                        // gives 42.
                        case '!':
                            ++i; // punt until
                            afterEmpNid = b[i] - '0';
                            ++i;
                            while (b[i] != '!') {
                                afterEmpNid = afterEmpNid * 10 + b[i] - '0';
                                ++i;
                            }
                            ++i;
                            break;

                        default:
                            error = true;
                            break;
                    }
                }
                // A record is added even when it has no option codes, with all its flags false.
                events.Add(new CusEvent(mobileDownload, customer, e, hasPostReset, hasDexOrderCalc, hasOrderEntry, hasPostOrder, hasGetCustomer, hasPostReport, hasLiveVendSetup, repeatEveryNthDay, afterNDays, empNid, afterEmpNid));
            } // while

        }
    }
}
