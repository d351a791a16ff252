using sollevik;
using System.Collections.Generic;

namespace MobileDatabase
{
    /// <summary>
    /// Parent class that holds all three kinds of profit calculators.
    /// One might think that this is unnecessary, but stuffing them all in one rowset
    /// table breaks the rowset mechs.
    /// </summary>
    public class ProfitCalculators
    {
        /// <summary>
        /// Each calculator kind is kept in its own list, so one kind can be saved and read back as
        /// a separate set of records.
        /// </summary>
        public List<OptionsProfitCalculator> OptionsProfitCalculator
        {
            get { return _OptionsProfitCalculator; }
        }

        public List<DisplayProfitCalculator> DisplayProfitCalculator
        {
            get { return _DisplayProfitCalculator; }
        }

        public List<DraftProfitCalculator> DraftProfitCalculator
        {
            get { return _DraftProfitCalculator; }
        }

        /// <summary>
        /// The lists are created here and never replaced, so the getters never return null. Callers
        /// add to and remove from these same instances.
        /// </summary>
        private List<OptionsProfitCalculator> _OptionsProfitCalculator = new List<OptionsProfitCalculator>();
        private List<DisplayProfitCalculator> _DisplayProfitCalculator = new List<DisplayProfitCalculator>();
        private List<DraftProfitCalculator> _DraftProfitCalculator = new List<DraftProfitCalculator>();
    }
}
