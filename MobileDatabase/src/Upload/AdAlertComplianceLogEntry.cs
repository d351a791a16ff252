/*
 * Records one ad-alert compliance check: the ad alert, customer, item and employee involved, when
 * it was entered, and whether price, POS and display were each compliant. The full constructor
 * sets every field at once. The parameterless one gives zero ids, DateTime.MinValue and all three
 * flags false. Every value can be changed afterwards through its property.
 */
using System;

namespace MobileDatabase.Upload
{
    public class AdAlertComplianceLogEntry
    {
        private int adAlertNid;
        private int cusNid;
        private int itemNid;
        private int empNid;
        private DateTime entryTime;
        private bool isPriceCompliant;
        private bool isPOSCompliant;
        private bool isDisplayCompliant;
        
        public int AdAlertNid
        {
            get { return adAlertNid; }
            set { adAlertNid = value; }
        }

        public int CusNid
        {
            get { return cusNid; }
            set { cusNid = value; }
        }

        public int ItemNid
        {
            get { return itemNid; }
            set { itemNid = value; }
        }

        public int EmpNid
        {
            get { return empNid; }
            set { empNid = value; }
        }

        public DateTime EntryTime
        {
            get { return entryTime; }
            set { entryTime = value; }
        }

        public bool IsPriceCompliant
        {
            get { return isPriceCompliant; }
            set { isPriceCompliant = value; }
        }

        public bool IsPOSCompliant
        {
            get { return isPOSCompliant; }
            set { isPOSCompliant = value; }
        }

        public bool IsDisplayCompliant
        {
            get { return isDisplayCompliant; }
            set { isDisplayCompliant = value; }
        }

        /// <summary>
        /// Arguments are stored exactly as passed, with no checks, so zero ids or a default entry
        /// time are accepted.
        /// </summary>
        public AdAlertComplianceLogEntry(int adAlertNid, int cusNid, int itemNid, int empNid,
                                         DateTime entryTime, bool isPriceCompliant, bool isPOSCompliant,
                                         bool isDisplayCompliant)
        {
            this.adAlertNid = adAlertNid;
            this.cusNid = cusNid;
            this.itemNid = itemNid;
            this.empNid = empNid;
            this.entryTime = entryTime;
            this.isPriceCompliant = isPriceCompliant;
            this.isPOSCompliant = isPOSCompliant;
            this.isDisplayCompliant = isDisplayCompliant;
        }

        /// <summary>
        /// Writes out the same values the fields would hold by default; DateTime.MinValue equals
        /// default(DateTime).
        /// </summary>
        public AdAlertComplianceLogEntry()
        {
            adAlertNid = 0;
            cusNid = 0;
            itemNid = 0;
            empNid = 0;
            entryTime = DateTime.MinValue;
            isPriceCompliant = false;
            isPOSCompliant = false;
            isDisplayCompliant = false;
        }
    }
}
