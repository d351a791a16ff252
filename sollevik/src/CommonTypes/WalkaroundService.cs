using System;
using System.Collections.Generic;
using System.Linq;

namespace CommonTypes
{
    /// <summary>
    /// Abstraction agent for managing a <see cref="Walkaround"/>.
    /// </summary>
    public class WalkaroundService
    {
        readonly sollevik.Walkaround _walkaround;

        /// <summary>
        /// Constructs a new agent using the sepecified <paramref name="walkaround"/>.
        /// </summary>
        public WalkaroundService(sollevik.Walkaround walkaround)
        {
            if (walkaround == null)
                throw new ArgumentNullException("walkaround");
            _walkaround = walkaround;
        }

        /// <summary>
        /// Gets the Walkaround.
        /// </summary>
        public sollevik.Walkaround Walkaround { get { return _walkaround; } }

        /// <summary>
        /// Calculates the quantity needed to bring the location of <paramref name="retailerListItem"/> up to its par.
        /// </summary>
        /// <param name="retailerListItem">A RetailerListItem object associated with the Walkaround.</param>
        /// <param name="allowFractionals">Whether fractional quantities are allowed.</param>        
        public decimal? CalculateQtyNeededForOneLocation(sollevik.RetailerListItem retailerListItem, bool allowFractionals)
        {
            if (retailerListItem == null)
                throw new ArgumentNullException("retailerListItem");
            var parQty = retailerListItem.LocationPar;
            return CalculateQtyNeededForOneLocation(retailerListItem.RetailerListTypeNid,retailerListItem.ItemNid, parQty, allowFractionals);
        }

        /// <summary>
        /// An implementation of the same logic used by the AddItemOrBackstock web page.
        /// </summary>        
        public decimal? CalculateQtyNeededForOneLocation(int retailerListTypeNid, int countItemNid, sollevik.Decimal2? parQty, bool allowFractionals)
        {
            sollevik.Decimal2? countQty = _walkaround.GetQtyCounted(retailerListTypeNid,countItemNid);
            return CalculateQtyNeededForOneLocation(countQty, parQty, allowFractionals);
        }

        /// <summary>
        /// An implementation of the same logic used by the AddItemOrBackstock web page.
        /// </summary>        
        public static decimal? CalculateQtyNeededForOneLocation(sollevik.Decimal2? countQty, sollevik.Decimal2? parQty, bool allowFractionals)
        {

            // If either the count or the par is missing, there is no answer, and the result is
            // null instead of 0.
            if (!countQty.HasValue || !parQty.HasValue)
                return null;

            // The count is made positive before flooring. When fractions are not allowed, a count
            // of 2.5 becomes 2.
            double val = (double)Math.Abs((decimal)countQty.Value);
            if (!allowFractionals)
                val = Math.Floor(val);

            decimal result = (decimal)val;
            // A negative count returns its magnitude directly and never consults par.
            if (countQty < 0)
            {
                return result;
            }

            // The result is par minus count, clamped at 0. For example, par 6 with count 2.5 and
            // no fractionals gives 6 - 2 = 4, and a count above par gives 0.
            result = parQty.Value - result;
            if (result < 0)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Returns a sequence of <see cref="RetailerCount"/> objects associated with the Walkaround.
        /// </summary>
        public IEnumerable<sollevik.RetailerCount> GetWalkaroundCounts()
        {
            return _walkaround.Counts;
        }

        public sollevik.Decimal2? GetNeededRestockQty(sollevik.RetailerListItem retailerListItem)
        {
            if (retailerListItem == null)
                throw new ArgumentNullException("retailerListItem");
            sollevik.Decimal2? neededQty = _walkaround.GetQtyNeeded(retailerListItem);
            // A zero need on an item with no location par becomes null, so
            // RestockNeededQtyFromBackstock records nothing for it.
            if (neededQty == 0 && retailerListItem.LocationPar == null)
            {
                return null;
            }
            return neededQty;
        }

        /// <param name="retailerListItem">The needed item.</param>
        public void RestockNeededQtyFromBackstock(sollevik.RetailerListItem retailerListItem, int backstockLocationRetailerListTypeNid, DateTime entryTime)
        {
            if (retailerListItem == null)
                throw new ArgumentNullException("retailerListItem");
            sollevik.Decimal2? neededQty = GetNeededRestockQty(retailerListItem);
            if (neededQty == null)
            {
                return;
            }
            // when doing the auto-restock, use this signature, which doesn't specify a user, so it will go back onto the same walkaround/list that it came from - 
            // not onto the whatever walkaround is active (this is used to allow stocking for one route, while doing counts for another)
            _walkaround.SetQtyRestocked(backstockLocationRetailerListTypeNid, retailerListItem.RetailerListTypeNid, retailerListItem.ItemNid, neededQty, entryTime);
        }
    }
}
