using System;
using System.Collections.Generic;
using System.Linq;

using sollevik;




namespace MobileDatabase.Download
{
    /// <summary>
    /// Holds lines of a tab separated text, each a menu nid followed by item nids.
    /// </summary>
    public class WBTGByMenu
    {
        public WBTGByMenu(string blob) 
        {
            wbtgByMenu = blob.Split('\n');
        }

        private string[] wbtgByMenu;

        private Dictionary<int, int> quickLocatorByMenuNid;    // used to speed up fetching of item nids
        /// <summary>
        /// Builds the menu-to-line index on first call and reuses it for later calls.
        /// </summary>
        public int[] GetItemNidsForMenuNid(int WBTGMenuNid)
        {
            // build up a dict of menu nid to row number in the blob so i don't have to iterate over all the lines
            // every time that this function gets called (will save heaps of time)
            if (quickLocatorByMenuNid == null) 
            {
                quickLocatorByMenuNid = new Dictionary<int, int>();
                if (wbtgByMenu != null)
                {
                    for (int i = 0; i < wbtgByMenu.Length; i++)
                    {
                        string row = wbtgByMenu[i];
                        var rowData = row.Split('\t');
                        // Lines with only a menu nid and no tab, including blank lines, are not
                        // indexed.
                        if (rowData.Length > 1)
                        {
                            int tempWBTGMenuNid = int.Parse(rowData[0], global::System.Globalization.CultureInfo.InvariantCulture);
                            // If a menu nid repeats, the later line wins.
                            quickLocatorByMenuNid[tempWBTGMenuNid] = i;
                            
                        }
                    }
                }
            }

            List<int> itemNids = new List<int>();
            // An unknown menu nid returns an empty array, not null.
            if (quickLocatorByMenuNid.ContainsKey(WBTGMenuNid))
            {
                var row = wbtgByMenu[quickLocatorByMenuNid[WBTGMenuNid]];
                var rowData = row.Split('\t');
                for (int itemCount = 1; itemCount < rowData.Length; itemCount++)    // start at one because the first element is teh menu nid
                {
                    string itemNidString = rowData[itemCount];
                    // Empty cells, such as from trailing tabs, are skipped.
                    if (!string.IsNullOrEmpty(itemNidString))
                    {
                        itemNids.Add(int.Parse(itemNidString, global::System.Globalization.CultureInfo.InvariantCulture));
                    }
                }
            }
            return itemNids.ToArray();
        }
    }
}
