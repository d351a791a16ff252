/*
 * Wraps each display location of a mobile upload as an unfinished-item entry, and flags as work in
 * process those whose display location type nid is still 0. The entry's title is the customer name
 * from the cache, and its subtitle is a fixed translated message about setting the type.
 */
using System.Collections.Generic;

namespace MobileDatabase
{
    class DisplayLocationUploadability : UploadabilityInfo.UnfinishedItem
    {
        public global::sollevik.DisplayLocation DisplayLocation
        {
            get;
            private set;
        }

        public bool IsWorkInProcess { get; private set; }

        /// <summary>
        /// Lazily yields one entry for every location, including locations whose type is already
        /// set, so IsWorkInProcess is what tells them apart.
        /// </summary>
        public static IEnumerable<DisplayLocationUploadability> GetUploadabilityEntries(MobileUpload mobileUpload)
        {
            foreach (var displayLocation in mobileUpload.DisplayLocations)
            {
                var uploadBlocker = new DisplayLocationUploadability();
                uploadBlocker.DisplayLocation = displayLocation;
                uploadBlocker.IsWorkInProcess = CheckIfWorkInProcess(displayLocation);
                yield return uploadBlocker;
            }
        }

        public override string GetTitle(MobileCache cache)
        {
            return cache.GetCusRecName(DisplayLocation.CusNid);
        }

        public override string GetSubtitle(MobileCache cache)
        {
            return global::sollevik.eoLocale.Translated("Display location type must be set");
        }
        private static bool CheckIfWorkInProcess(global::sollevik.DisplayLocation displayLocation)
        {
            if(displayLocation.DisplayLocationTypeNid == 0)
            {
                return true;
            }
            return false;
        }
    }
}
