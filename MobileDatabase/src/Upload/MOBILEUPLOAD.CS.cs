/*
 * Holds plain data for barcodes and item locations entered on the device, with no logic beyond
 * storing values. LearnedBarcodes groups many LearnedBarcode entries under one entering user and
 * time, while each LearnedLocation carries its own user, warehouse and time alongside old and new
 * location and backstock values.
 */
using System;
using System.Collections.Generic;

namespace MobileDatabase.Upload
{
    /// <summary>
    /// Contains all the barcodes learned in an entering session
    /// </summary>
    public class LearnedBarcodes
    {
        public LearnedBarcodes()
        {
        }

        public int EnteredByNid { get; set; }  

        public DateTime EnteredTime { get; set; }
        /// <summary>
        /// Count and Barcodes share the one private list, so items added through Barcodes are
        /// counted at once; the list starts empty and has no setter.
        /// </summary>
        public int Count { get { return barcodes.Count; } }

        public List<LearnedBarcode> Barcodes { get { return barcodes; } }

        private List<LearnedBarcode> barcodes = new List<LearnedBarcode>();
    }   // Class LearnedBarcodes

    /// <summary>
    /// Individual barcode to be learned
    /// </summary>
    public class LearnedBarcode
    {
        /// <summary>
        /// Status is stored as given, with no range check.
        /// </summary>
        public LearnedBarcode(int itemNid, string barcode, int status)
        {
            ItemNid = itemNid;
            Barcode = barcode;
            Status = status;
        }

        public int ItemNid { get; set; }
        public string Barcode { get; set; }
        public int Status { get; set; }
    }   // Class LearnedBarcode

    /// <summary>
    /// Individual location to be learned
    /// </summary>
    public class LearnedLocation
    {
        /// <summary>
        /// Parameters take each old value before its new one, while the assignments below run in a
        /// different order; callers must follow the parameter order, not the property order.
        /// </summary>
        public LearnedLocation(int itemNid, 
                               string oldLocation, 
                               string location, 
                               string oldBackstock, 
                               string backstock, 
                               int status,
                               int enteredByNid, 
                               int whseNid,
                               DateTime enteredTime)
        {
            ItemNid = itemNid;
            Location = location;
            OldLocation = oldLocation;
            Backstock = backstock;
            OldBackstock = oldBackstock;
            Status = status;
            EnteredByNid = enteredByNid;
            WhseNid = whseNid;
            EnteredTime = enteredTime;
        }

        public int ItemNid { get; set; }
        public string Location { get; set; }
        public string OldLocation { get; set; }
        public string Backstock { get; set; }
        public string OldBackstock { get; set; }
        public int Status { get; set; }
        public int EnteredByNid { get; set; }
        public int WhseNid { get; set; }
        public DateTime EnteredTime { get; set; }
    }   // Class LearnedLocation
}
