/*
 * Indexes keg conversions by their source and by their target item numbers, dropping
 * self-conversions, and answers which conversions lead into a set of item numbers from items
 * outside that set. Both lookups are built once in the constructor and only read afterwards.
 */
namespace sollevik.PricingLogic
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class KegConversions
    {
        ILookup<int, KegConversion> ConversionsToItemNid;
        ILookup<int, KegConversion> ConversionsFromItemNid;

        /// <summary>
        /// True if at least one number is the source of some non-identity conversion; false for an
        /// empty input.
        /// </summary>
        public Boolean HasConversionsFromAnyOfTheseItemNids(IEnumerable<int> ItemNids)
        {
            return ItemNids.Any(x => (ConversionsFromItemNid.Contains(x)));
        }

        public Boolean HasConversionsToAnyOfTheseItemNids(IEnumerable<int> ItemNids)
        {
            return ItemNids.Any(x => (ConversionsToItemNid.Contains(x)));
        }

        public KegConversions(IEnumerable<KegConversion> Conversions)
        {
            // identity conversions are discarded
            var TmpConversions = Conversions.Where(x => x.FromItemNid != x.ToItemNid).ToArray();

            ConversionsToItemNid = TmpConversions.ToLookup(x => x.ToItemNid);
            ConversionsFromItemNid = TmpConversions.ToLookup(x => x.FromItemNid);
        }

        public IEnumerable<KegConversion> GetKegConversions(IEnumerable<int> ItemNids)
        {
            // Duplicate input numbers collapse here, so each target is visited once and each
            // conversion is yielded at most once; the set also drives the source filter below.
            HashSet<int> ItemNidFlags = new HashSet<int>(ItemNids);
            // lookups do not return null when there are no matches
            foreach (int i in ItemNidFlags)
            {
                // exclude source items that appear on the target list
                var matches = ConversionsToItemNid[i].Where(x => !ItemNidFlags.Contains(x.FromItemNid));
                foreach (KegConversion kc in matches)
                {
                    yield return kc;
                }
            }
            yield break;
        }
    }
}
