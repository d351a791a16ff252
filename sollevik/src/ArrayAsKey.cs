/*
 * Wraps a set of integers as a value-type key: the constructors sort the numbers so input order
 * does not matter, empty input is stored as null, and Equals and GetHashCode compare the sorted
 * contents.
 */
using System.Linq;

namespace sollevik
{
    public struct ArrayAsKey
    {
        private readonly int[] _recNids;

        public int[] RecNids
        {
            get
            {
                // Empty keys hold null internally, so callers get the static empty array instead.
                return _recNids ?? _zeroRecNids;
            }
        }

        public ArrayAsKey(System.Collections.Generic.IEnumerable<int> recNids)
        {
            _recNids = recNids.OrderBy(x => x).ToArray();
            if (_recNids.Length == 0)
                _recNids = null;
        }

        /// <summary>
        /// A single element keeps the caller's own array with no copy; longer input is sorted into
        /// a new array.
        /// </summary>
        public ArrayAsKey(params int[] recNids)
        {
            if (recNids.Length == 0)
            {
                _recNids = null;
                return;
            }
            if (recNids.Length == 1)
            {
                _recNids = recNids;
                return;
            }
            _recNids = recNids.OrderBy(x => x).ToArray();
        }

        private static int[] _zeroRecNids = new int[0];

        public override int GetHashCode()
        {
            if(_recNids == null)
                return 0;
            // The array is sorted, so the first element is the smallest: {7, 3} gives -3 * 1024 +
            // 2 = -3070.
            return -_recNids.First() * 1024 + _recNids.Length;
        }

        private bool HasNoRecNids
        {
            get { return _recNids == null || _recNids.Length == 0; }
        }

        public override bool Equals(object obj)
        {
            var other = (ArrayAsKey) obj;
            // default(ArrayAsKey) also holds null, so it equals a key built from no numbers.
            if (_recNids == null || other._recNids == null)
                return _recNids == other._recNids;
            if (_recNids.Length != other._recNids.Length)
                return false;
            for (int ndx = 0; ndx < _recNids.Length; ndx++)
            {
                if (_recNids[ndx] != other._recNids[ndx])
                    return false;
            }
            return true;
        }
    }
}
