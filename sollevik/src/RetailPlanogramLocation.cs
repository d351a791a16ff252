/*
 * Describes one planogram location by list type, visual URL and display sequence, and owns the
 * planogram items placed there; GetClone copies the location together with its own item list.
 */
using System.Linq;
using System.Collections.Generic;

namespace sollevik
{
    public class RetailPlanogramLocation
    {
        #region Properties
        public int RetailerListTypeNid
        {
            get;
            set;
        }
        public string LocationVisualURL
        {
            get;
            set;
        }
        public int DisplaySequence
        {
            get;
            set;
        }

        public List<RetailPlanogramItem> RetailPlanogramItems
        {
            get;
            set;
        }

        #endregion

        #region Constructor
        public RetailPlanogramLocation()
        {
            RetailPlanogramItems = new List<RetailPlanogramItem>();
        }
        #endregion

        /// <summary>
        /// MemberwiseClone alone would leave the clone sharing the item list, so the list is
        /// rebuilt from each item's GetClone; a null item list stays null in the clone.
        /// </summary>
        public RetailPlanogramLocation GetClone()
        {
            var ret = (RetailPlanogramLocation)this.MemberwiseClone();
            if (RetailPlanogramItems != null)
            {
                ret.RetailPlanogramItems = RetailPlanogramItems
                    .Select(x => x.GetClone())
                    .ToList();
            }

            return ret;
        }
    }
}
