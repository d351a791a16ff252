/*
 * Describes a price sheet's columns and lazily loads per-item prices for just the columns marked
 * as needed. Set NumberOfAdditionalColumns first, then mark levels with NeedPriceLevel or
 * NeedAllAutoPriceLevels. Then call LoadPriceSheetItems to attach the cache and discard loaded
 * items. The first GetPrice or IsTriggerItem afterwards queries the cache once and keeps the
 * result in items until LoadPriceSheetItems clears it again.
 */
using System.Collections.Generic;
using System.Linq;

namespace sollevik.PricingLogic
{
    public class PriceSheetHeader
    {
        private int numberOfAdditionalColumns = 0;
        private PriceLevelInfo[] levels;
        private Dictionary<int, int[]> items;

        private IDatabaseCache _databaseCache { get; set; }

        public bool IsMixAndMatch { get; set; }
        public int PriceSheetNid { get; set; }

        /// <summary>
        /// Setting this reallocates every column, which discards earlier IsNeeded, IsAutoColumn and
        /// Minimum settings.
        /// </summary>
        public int NumberOfAdditionalColumns { get { return numberOfAdditionalColumns; } set { numberOfAdditionalColumns = value; AllocateLevels(); } }
        public int NumberOfColumns { get { return numberOfAdditionalColumns + 1; } }

        public PriceLevelInfo[] Column { get { return levels; } }

        public PriceSheetHeader()
        {
            AllocateLevels();
        }

        private void AllocateLevels()
        { 
            // Column 0 is the base price; additional columns follow it, so 2 additional columns
            // give levels 0–2.
            levels = new PriceLevelInfo[NumberOfColumns];
            for (int c = 0; c < NumberOfColumns; c++)
                levels[c] = new PriceLevelInfo(c);
        }
        public class PriceLevelInfo
        {
            public int PriceLevel { get; private set; }
            public bool IsLoaded { get; set; }
            public bool IsNeeded { get; set; }



            public bool IsAutoColumn { get; set; }

            public int Minimum { get; set; }
            public bool IsMinimumBasedOnWeight { get; set; }

            public PriceLevelInfo(int priceLevel)
            {
                PriceLevel = priceLevel;
            }
        }

        public void NeedPriceLevel(int priceLevel)
        {
            // Levels above the last column are silently ignored.
            if (priceLevel <= numberOfAdditionalColumns)
                levels[priceLevel].IsNeeded = true;
        }

        public void NeedAllAutoPriceLevels()
        {
            for (int c = 0; c <= numberOfAdditionalColumns; c++)
                if (levels[c].IsAutoColumn)
                    levels[c].IsNeeded = true;
        }

        public decimal? GetPrice(int itemNid, int priceLevel)
        {
            if (priceLevel > numberOfAdditionalColumns)
                return null;

            LoadItemsIfNeeded();

            int[] pl;

            if (!items.TryGetValue(itemNid, out pl))
                return null;

            // int.MinValue marks a missing price. Stored values are in ten-thousandths, so 12345
            // returns 1.2345.
            if (pl[priceLevel] != int.MinValue)
                return ((decimal)pl[priceLevel]) / 10000;
            else
                return null;
        }

        public bool IsTriggerItem(int itemNid)
        {
            LoadItemsIfNeeded();
            return items.ContainsKey(itemNid);
        }

        private void LoadItemsIfNeeded()
        {
            // A non-null dictionary counts as loaded, even when empty.
            if (items != null)
                return;

            items = new Dictionary<int, int[]>();

            // Without a cache the dictionary stays empty and no level is marked loaded. A later
            // LoadPriceSheetItems call will therefore still trigger a load.
            if (_databaseCache == null)
                return;

            // This sizing supports levels 0 through 10 only.
            bool[] needed = new bool[11];
            for (int pl = 0; pl <= numberOfAdditionalColumns; pl++)
                if (levels[pl].IsNeeded)
                {
                    levels[pl].IsLoaded = true;
                    needed[pl] = true;
                }

            foreach (var pli in _databaseCache.GetPriceLines(PriceSheetNid, needed))
                items[pli.ItemNid] = pli.Prices.Take(1 + numberOfAdditionalColumns).Select(x => x ?? int.MinValue).ToArray();
        }

        public void LoadPriceSheetItems(IDatabaseCache databaseCache)
        {
            // A reload is scheduled only when some needed level is not yet loaded. The reload then
            // queries every needed level, including those already loaded.
            bool needLoad = false;
            for (int pl = 0; pl <= numberOfAdditionalColumns; pl++)
                if (levels[pl].IsNeeded && !levels[pl].IsLoaded)
                {
                    needLoad = true;
                    break;
                }
            
            if (!needLoad)
                return;

            _databaseCache = databaseCache;
            items = null;
        }
    }
}
