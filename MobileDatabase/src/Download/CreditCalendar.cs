/*
 * Reads a credit calendar record: the base PlusOptionRecord fields, then an optional due-date blob
 * turned into DueDateEntries.
 */
using System.Linq;
using sollevik;

namespace MobileDatabase.Download
{
    public class CreditCalendar : PlusOptionRecord
    {
        public CreditCalendar()
        {
            
        }
        public CreditCalendarDueDateEntry[] DueDateEntries { get; private set; }
        internal CreditCalendar(FieldScanner rr)
            : base(rr)
        {
            var dueDates = rr.FetchNullableString();
            // A null or empty blob leaves DueDateEntries null, not an empty array.
            if (!string.IsNullOrEmpty(dueDates))
            {
                DueDateEntries = CreditCalendarDueDateEntry.GetFromDueDateBlob(dueDates).ToArray();
            }
        }
    }
}
