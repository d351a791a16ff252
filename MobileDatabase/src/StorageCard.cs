/*
 * Describes one removable storage location by display name and folder path, and builds the list of
 * candidates by scanning the filesystem root. A card counts as usable only while it has a name
 * other than the placeholder constant and its folder exists.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MobileDatabase
{
    public class StorageCard
    {
        public string Name { get; set; }
        public string PhysicalPath { get; set; }
        public bool IsLegitAndAvailable
        {
            get
            {
                // Directory.Exists runs on every read, so a card whose folder disappears after
                // enumeration stops being usable without a rescan.
                return (!String.IsNullOrEmpty(Name)
                    && Name != NonLegitCardName
                    && Directory.Exists(PhysicalPath));
            }
        }

        /// <summary>
        /// IsLegitAndAvailable rejects this name, so a list can show a no-device entry that is
        /// never treated as usable.
        /// </summary>
        public const string NonLegitCardName = "NO BACKUP DEVICE";

        // representing itself as text
        public override string ToString()
        {
            return Name;
        }

        // also, a static factory for enumerating storage media on the device
        public static StorageCard[] GetStorageCards()
        {
            List<StorageCard> storageCardList = new List<StorageCard>();
            DirectoryInfo di = new DirectoryInfo(@"\");
            foreach (DirectoryInfo subfolder in di.GetDirectories())
            {
                // Only root folders whose attributes include Temporary become cards. Other folders
                // are skipped, and the result is an empty array if none match.
                if ((subfolder.Attributes & FileAttributes.Temporary) == FileAttributes.Temporary)
                {
                    StorageCard storageCard = new StorageCard();
                    storageCard.Name = subfolder.Name;
                    storageCard.PhysicalPath = subfolder.FullName;
                    storageCardList.Add(storageCard);
                }
            }
            return storageCardList.ToArray();
        }
    }
}
