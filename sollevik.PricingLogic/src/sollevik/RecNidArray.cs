using System.Collections.Generic;

namespace sollevik
{
    /// <summary>
    /// A SparseArray of records indexed by RecNid (or by sequence number when it is filled from a
    /// sequence, which keeps the sequence's order when enumerated). A missing RecNid reads as
    /// default(T).
    /// </summary>
    public class RecNidArray<T> : SparseArray<T>
    {
        public RecNidArray()
        {
        }

        public RecNidArray(IEnumerable<T> records) : base(records)
        {
        }

        public bool Contains(int RecNid)
        {
            return !Equals(this[RecNid], default(T));
        }
    }
}
