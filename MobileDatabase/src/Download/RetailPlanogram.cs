/*
 * Holds a retail planogram: its active and ready flags, who added it and when, its description,
 * its visual URL and its locations.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;
using MobileDatabase;
using System;

namespace MobileDatabase.Download
{
	public class RetailPlanogram : PlusOptionRecord
	{
        public bool ActiveFlag { get; set; }

        public int? AddedByEmpNid { get; set; }

        public DateTime? AddedTime { get; set; }

        public string Description { get; set; }

        public string RetailPlanogramVisualURL { get; set; }

        public bool ReadyToDeploy { get; set; }

        public List<RetailPlanogramLocation> RetailPlanogramLocations { get; set; }

        public RetailPlanogram()
            : base()
        {
            RetailPlanogramLocations = new List<RetailPlanogramLocation>();
        }

        internal RetailPlanogram(FieldScanner rr)
            : base(rr)
        {
            ActiveFlag = rr.FetchBool();
            AddedByEmpNid = rr.FetchNullableInt();
            AddedTime = rr.FetchNullableDateTime();
            Description = rr.FetchBigString();
            RetailPlanogramVisualURL = rr.FetchBigString();
            ReadyToDeploy = rr.FetchBool();
            // Fields are read in this fixed order. The last string is a blob that
            // RetailPlanogramLocationBlob turns into the location list, whereas the parameterless
            // constructor starts with an empty list.
            var retailPlanogramLocationBlob = rr.FetchBigString();
            RetailPlanogramLocations = RetailPlanogramLocationBlob.GetRetailPlanogramLocationsFromBlob(retailPlanogramLocationBlob).ToList();
        }
	}
}
