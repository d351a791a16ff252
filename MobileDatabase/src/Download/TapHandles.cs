/*
 * Builds a lookup from tap handle location ids to the handles at each location, parsed from a text
 * blob of tab-separated lines, and exposes read helpers that return an empty result when a
 * location is absent. TapHandleAtLocation holds one parsed handle; TapHandle is a record whose
 * brand id is read from a FieldScanner after its base record fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommonTypes;

namespace MobileDatabase.Download
{
    public class TapHandles
    {
        /// <summary>
        /// Filled only by the constructor; a location id that appears on more than one line keeps
        /// the list from its last line.
        /// </summary>
        public Dictionary<int, List<TapHandleAtLocation>> TapHandlesByLocation = new Dictionary<int, List<TapHandleAtLocation>>();

        /// <summary>
        /// Each line is "location\thandle\thandle...\t", where each handle is "nid" or "nid:flag";
        /// lines with fewer than two tab fields are skipped, and a non-numeric id makes int.Parse
        /// throw.
        /// </summary>
        public TapHandles(string tapHandlesBlob)
        {
            var locationLines = tapHandlesBlob.Split("\n".ToCharArray());
            foreach (var l in locationLines)
            {
                var splits = l.Split(new char[] {'\t'});
                if (splits.Length > 1)
                {
                    var tapHandleLocationNid = int.Parse(splits[0], CultureInfo.InvariantCulture);
                    var tapHandlesAtLocation = new List<TapHandleAtLocation>();
                    // The last tab field is never read, so "5\t12:0\t13\t" splits into four fields
                    // and yields only handles 12 and 13.
                    for (var i = 1; i < splits.Length - 1; i++)
                    {
                        var data = splits[i].Split(":".ToCharArray());
                        var nid = int.Parse(data[0], CultureInfo.InvariantCulture);
                        // Only an explicit "0" flag marks a handle as not permanent; "13" and
                        // "13:1" are both permanent.
                        var isPermanent = (data.Length > 1 && data[1] == "0") ? false : true;
                        tapHandlesAtLocation.Add(new TapHandleAtLocation(nid, isPermanent));
                    }
                    this.TapHandlesByLocation[tapHandleLocationNid] = new List<TapHandleAtLocation>(tapHandlesAtLocation);
                    tapHandlesAtLocation.Clear();
                }
            }
        }

        public int[] GetTapBrandNidsForTapHandleLocationNid(int TapHandleLocationNid)
        {
            if (TapHandlesByLocation.ContainsKey(TapHandleLocationNid))
            {
                return TapHandlesByLocation[TapHandleLocationNid].Select(x=>x.TapHandleItemNid).ToArray();
            }
            else
            {
                return new int[] {};
            }
        }

        public List<TapHandleAtLocation> GetTapHandlesAtLocation(int TapHandleLocationNid)
        {
            if (TapHandlesByLocation.ContainsKey(TapHandleLocationNid))
            {
                // Returns the stored list itself, so changes made by the caller show up in later
                // lookups.
                return TapHandlesByLocation[TapHandleLocationNid];
            }
            else
            {
                return new List<TapHandleAtLocation>();
            }
        }
    }

    public class TapHandleAtLocation
    {
        public int TapHandleItemNid {get;set;}
        public bool IsPermanent { get; set; }
        public TapHandleAtLocation(int TapHandleItemNid, bool IsPermanent)
        {
            this.TapHandleItemNid = TapHandleItemNid;
            this.IsPermanent = IsPermanent;
        }
    }

    public class TapHandle : PlusOptionRecord
    {
        public int? BrandNid { get; private set; }
        public bool IsCompetitorBrand { get { return !BrandNid.HasValue; } }

        #region Constructors
        public TapHandle() : base() { }
        /// <summary>
        /// base(rr) runs first, so the brand id is the next field after the base record's fields;
        /// when it has no value, IsCompetitorBrand is true.
        /// </summary>
        internal TapHandle(FieldScanner rr) : base(rr) { BrandNid = rr.FetchInt().NullIfZero();}
        #endregion
    }
}
