/*
 * Answers allocation questions for one customer and order by lazily loading that pair's
 * ItemAllocation rows from the database cache and filtering them in memory. The AllAllocations
 * property loads the rows on first read and then keeps the array. Changing CusNid or
 * CurrentOrderNumber to a different value clears the array, so the next query reloads for the new
 * pair. Callers should set both properties before querying, because a query made first loads rows
 * for whatever values are current, which are zero by default. A ship date matches an allocation
 * when it lies between AllocationDate and AllocationThruDate, with both ends inclusive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Schema;
using CommonTypes;

namespace sollevik.PricingLogic
{
    // Alternate version for the allocation logic - lazy loads the datatable
    internal class AllocationsCalculator
    {
        IDatabaseCache _databaseCache { get; set; }
        private ItemAllocation[] _AllAllocations = null;
        private int _CusNid = 0;
        private int _CurrentOrderNumber = 0;

        public AllocationsCalculator(IDatabaseCache databaseCache)
        {
            _databaseCache = databaseCache;
            ResetObject();
        }

        /// <summary>
        /// Clears only the cached array and keeps the customer and order numbers, so the next
        /// AllAllocations read reloads for them.
        /// </summary>
        private void ResetObject()
        {
            _AllAllocations = null;
        }


        private ItemAllocation[] AllAllocations
        {
            get
            {
                // Lazy load the data table - once we need the data, then we get it
                if (_AllAllocations == null) _AllAllocations = _databaseCache.GetItemAllocationsForCustomer(CusNid, CurrentOrderNumber);
                return _AllAllocations;
            }
        }

        public int CusNid
        {
            get { return _CusNid; }
            set
            {
                // Assigning the same value keeps the loaded rows; only a real change forces a
                // reload.
                if (_CusNid != value)
                {
                    _CusNid = value;
                    ResetObject();
                }
            }
        }

        public int CurrentOrderNumber
        {
            get { return _CurrentOrderNumber; }
            set
            {
                if (_CurrentOrderNumber != value)
                {
                    _CurrentOrderNumber = value;
                    ResetObject();
                }
            }
        }

        /// <summary>
        /// Returns the first allocation, in loaded order, whose item matches and whose date range
        /// covers the ship date, or null if none does; when ranges overlap for one item, the later
        /// rows are never reached.
        /// </summary>
        public ItemAllocation GetCustomerItemAllocation(int itemNid, ShortDate shipDate)
        {
            foreach (var allocation in AllAllocations)
            {
                if (allocation.ItemNid == itemNid && shipDate >= allocation.AllocationDate && shipDate <= allocation.AllocationThruDate)
                {
                    return allocation;
                }
            }

            return null;
        }

        public IEnumerable<ItemAllocation> GetCustomerAltPackFamilyAllocation(int altPackFamilyNid, ShortDate shipDate)
        {
            var allAltPacks = _databaseCache.GetAltPackNids(altPackFamilyNid);
            // The allocation array is fetched now, but the item and date filter runs only when the
            // caller enumerates the result.
            return AllAllocations.Where(x => allAltPacks.Contains(x.ItemNid) && shipDate >= x.AllocationDate && shipDate <= x.AllocationThruDate);
        }

        /// <summary>
        /// Ignores dates and returns the item's allocation with the greatest AllocationDate, or
        /// null if there is none; on equal dates the strict comparison keeps the first one found.
        /// </summary>
        public ItemAllocation GetUnsafeCustomerItemAllocation(int itemNid)
        {
            ItemAllocation LatestActiveAllocation = null;

            foreach (var allocation in AllAllocations)
            {
                if (allocation.ItemNid == itemNid)
                {
                    if (LatestActiveAllocation == null || allocation.AllocationDate > LatestActiveAllocation.AllocationDate)
                    {
                        LatestActiveAllocation = allocation;
                    }
                }
            }

            return LatestActiveAllocation;
        }

        public IEnumerable<ItemAllocation> GetAllocations(ShortDate shipDate)
        {
            var allocations = new List<ItemAllocation>();
            foreach (var allocation in AllAllocations)
            {
                if (shipDate >= allocation.AllocationDate && shipDate <= allocation.AllocationThruDate)
                {
                    allocations.Add(allocation);
                }
            }

            return allocations;
        }

        public IEnumerable<ItemAllocation> GetAllocations()
        {
            return AllAllocations;
        }

        public bool HasAllocation(ShortDate shipDate, int itemNid)
        {
            return GetCustomerItemAllocation(itemNid, shipDate) != null;
        }

        /// <summary>
        /// Null means no allocation covers the date, which a caller can tell apart from an
        /// allocation with zero quantity left.
        /// </summary>
        public int? GetRemainingAllocation(ShortDate shipDate, int itemNid)
        {
            var itemAllocation = GetCustomerItemAllocation(itemNid, shipDate);
            if (itemAllocation == null) return null;
            return itemAllocation.QtyAvailable;
        }
    }
}
