/*
 * Mutable holder for a shelf sequence: customer and employee numbers, an entry time and an ordered
 * list of item numbers. Each property wraps its own backing field, and ItemNids starts as an empty
 * list.
 */
using System;
using System.Collections.Generic;
using sollevik;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public class MobileShelfSequence
    {
        private int cusNid;
        public int CusNid
        {
            get { return cusNid; }
            set { cusNid = value; }
        }

        private int empNid;
        public int EmpNid
        {
            get { return empNid; }
            set { empNid = value; }
        }

        private DateTime entryTime;
        public DateTime EntryTime
        {
            get { return entryTime; }
            set { entryTime = value; }
        }

        private List<int> itemNids = new List<int>();
        public List<int> ItemNids
        {
            get { return itemNids; }
            set { itemNids = value; }
        }
    }
}
