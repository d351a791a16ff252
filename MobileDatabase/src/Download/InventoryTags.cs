/*
 * Splits a newline-separated tag blob into lines and finds the line that matches a tag id.
 */
using System;

namespace MobileDatabase.Download
{
    public class InventoryTags
    {
        String[] tags;

        public InventoryTags(string inventoryTagsBlob)
        {
            tags = inventoryTagsBlob.Split('\n');
        }

        /// <summary>
        /// Returns null for an empty id or when no line matches; otherwise builds a tag from the
        /// first matching line only.
        /// </summary>
        public InventoryTag GetInventoryTag(string cTagId)
        {
            if (tags == null || String.IsNullOrEmpty(cTagId) || tags.Length == 0)
            {
                return null;
            }
            foreach (string tag in tags)
            {
                if (InventoryTag.DoesBlobMatchTag(tag, cTagId))
                {
                    return new InventoryTag(tag);
                }
            }
            return null;
        }
    }
}
