/*
 * Builds a company group from a download record, decoding its member company nids from a blob
 * field.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase.Download
{
    public class CompanyGroup : PlusOptionRecord
    {
        public sollevik.HashSet<int> CompanyNidsInGroup { get; private set; }
        public CompanyGroup()
            : base()
        {
            CompanyNidsInGroup = new sollevik.HashSet<int>();
        }
        /// <summary>
        /// base(rr) consumes the inherited fields first. The next field is the nullable string that
        /// holds the group's table name and member blob, which is decoded against allCompanyNids.
        /// </summary>
        internal CompanyGroup(FieldScanner rr, IEnumerable<int> allCompanyNids)
            : base(rr)
        {
            var tableNameAndBlob = rr.FetchNullableString();
            var groupTableName = sollevik.RecNidSet.GetRecNidSetTableNameFromBlob(tableNameAndBlob);
            CompanyNidsInGroup = sollevik.IEnumerableExtensions.ToHashSet(sollevik.RecNidSet.GetRecNidSetItemsFromBlob(tableNameAndBlob, allCompanyNids));
        }
    }
}
