/*
 * Pairs a record number with its name, and compares, equates, hashes and prints the pair by
 * RecName alone, so RecNid plays no part in any of these. The choice-list properties are settable
 * after construction and also take no part in equality or order.
 */
using System;

namespace sollevik
{
    [Serializable]
    public class RecNidAndRecName : IComparable, IComparable<RecNidAndRecName>, IEquatable<RecNidAndRecName>, IRecNid, IExcelAutoFormat
    {
        public int RecNid { get; private set; }
        public string RecName { get; private set; }

        // Set for a choice list (IDatabaseCache.GetUxSurveyRecordChoices): the text shown, whether
        // the record is chosen, and whether it is offered as a check box.
        public string RecLabel { get; set; }
        public bool IsSelected { get; set; }
        public bool IsCheck { get; set; }

        /// <summary>
        /// A null name is stored as an empty string, so RecName is never null afterwards and
        /// Equals, GetHashCode and CompareTo can call into it.
        /// </summary>
        public RecNidAndRecName(int RecNid, string RecName)
        {
            this.RecNid = RecNid;
            this.RecName = RecName ?? "";
        }

        public override string ToString()
        {
            return RecName;
        }

        public override int GetHashCode()
        {
            return RecName.GetHashCode();
        }

        /// <summary>
        /// A null or a value of another type returns 1, ranking this record after it; otherwise
        /// names are ordered by String.Compare, so "Apple" sorts before "Banana".
        /// </summary>
        public int CompareTo(object obj)
        {
            var other = obj as RecNidAndRecName;
            if (other == null)
            {
                return 1;
            }
            return String.Compare(RecName, other.RecName);
        }

        public int CompareTo(RecNidAndRecName other)
        {
            if (other == null)
            {
                return 1;
            }
            return String.Compare(RecName, other.RecName);
        }

        int IComparable<RecNidAndRecName>.CompareTo(RecNidAndRecName other)
        {
            if (other == null)
            {
                return 1;
            }
            return String.Compare(RecName, other.RecName);
        }

        /// <summary>
        /// Records with the same name but different numbers, such as (1, "A") and (2, "A"), count
        /// as equal, in line with GetHashCode hashing only the name.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as RecNidAndRecName;
            if (other == null)
            {
                return false;
            }
            return RecName.Equals(other.RecName);
        }

        public bool Equals(RecNidAndRecName other)
        {
            if (other == null)
            {
                return false;
            }
            return RecName.Equals(other.RecName);
        }

        public object GetExcelAutoFormattedValue()
        {
            return this.ToString();
        }
    }
}
