/*
 * Holds one planogram import layout: the names of the columns carrying location, sequence, UPC,
 * name and par, whether the file has a header row, and a map from location text to a retailer list
 * type number. Identity rests on LayoutID alone. Clone gives a copy with its own map.
 */
using System;
using System.Collections.Generic;

namespace sollevik
{
    public class RetailPlanogramImportLayout : IEquatable<RetailPlanogramImportLayout>
    {
        public int LayoutID { get; set; }
        public string LayoutName { get; set; }

        public string LocationColumn { get; set; }
        public string SequenceColumn { get; set; }
        public string UPCColumn { get; set; }
        public string NameColumn { get; set; }
        public string ParColumn { get; set; }
        public bool UsesHeaders { get; set; }

        /// <summary>
        /// Keys use the dictionary's default string comparer, so "Aisle 1" and "aisle 1" are
        /// separate entries and a null key throws.
        /// </summary>
        Dictionary<string, int> _locationMappings = new Dictionary<string, int>();

        public IEnumerable<KeyValuePair<string, int>> GetAllLocationMappings()
        {
            return _locationMappings;
        }

        public bool IsLocationMapped(string locationCandidate)
        {
            return _locationMappings.ContainsKey(locationCandidate);
        }
        /// <summary>
        /// Returns null instead of throwing for an unmapped location; for example, "Cooler" gives
        /// null until it is set to 7, then gives 7.
        /// </summary>
        public int? GetMappedRetailerListTypeNid(string locationCandidate)
        {
            if (!IsLocationMapped(locationCandidate))
                return null;
            return _locationMappings[locationCandidate];
        }
        /// <summary>
        /// Setting a location that is already mapped overwrites its number rather than adding a
        /// second entry.
        /// </summary>
        public void SetRetailerListTypeNidMapping(string locationCandidate, int retailerListTypeNid)
        {
            _locationMappings[locationCandidate] = retailerListTypeNid;
        }

        public void RemoveRetailerListTypeNidMapping(string locationCandidate)
        {
            _locationMappings.Remove(locationCandidate);
        }

        public void ClearAllLocationMappings() { _locationMappings.Clear(); }

        public RetailPlanogramImportLayout()
        {
            LayoutID = 0;
            LayoutName = "";

            LocationColumn = "";
            SequenceColumn = "";
            UPCColumn = "";
            NameColumn = "";
            ParColumn = "";
            UsesHeaders = true;
        }

        public override bool Equals(object obj)
        {
            RetailPlanogramImportLayout other = obj as RetailPlanogramImportLayout;
            if (other == null)
            {
                return false;
            }
            return Equals(other);
        }

        /// <summary>
        /// Layouts with the same LayoutID are equal whatever their names, columns or mappings
        /// differ in; GetHashCode uses the same field, so hashed collections agree with this.
        /// </summary>
        public bool Equals(RetailPlanogramImportLayout other)
        {
            return other.LayoutID == LayoutID;
        }

        public override int GetHashCode()
        {
            return LayoutID.GetHashCode();
        }

        // Shallow clone
        public RetailPlanogramImportLayout Clone()
        {
            // MemberwiseClone copies the dictionary reference as well, so the copy gets a fresh
            // dictionary here before it is filled from this one's entries; without that, changes
            // to either layout's mappings would show up in both.
            var @this = (RetailPlanogramImportLayout)this.MemberwiseClone();
            @this._locationMappings = new Dictionary<string, int>();
            Accumulator.Accumulate(@this._locationMappings, _locationMappings);
            return @this;
        }
    }

}
