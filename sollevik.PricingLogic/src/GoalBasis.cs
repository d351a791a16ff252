/*
 * Defines a fixed set of eight goal measures, split into sales and distribution types. Each
 * measure carries a display name, a numeric format string and currency/percentage flags. The
 * static constructor creates every instance once. Callers get the list through GetAllGoalBases,
 * which hides the Red Bull measure unless its plugin is installed. Serialize and Deserialize
 * round-trip a measure through its UniqueID string.
 */
using System.Linq;
using System;

namespace sollevik.PricingLogic
{
    public class GoalBasis
    {
        public GoalType GoalType { get; private set; }
        public string UniqueID { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>
        /// For example, "C" renders a currency amount and "p" multiplies by 100 and adds a percent
        /// sign.
        /// </summary>
        public string ValueFormat { get; private set; } // string pass to f.ToString() in C# code
        public bool IsCurrency { get; private set; }
        public bool IsPercentage { get; private set; }

        /// <summary>
        /// When installed, this returns the shared array itself. Otherwise it returns a new array
        /// holding the other seven measures.
        /// </summary>
        public static GoalBasis[] GetAllGoalBases(bool isRedBullPluginInstalled)
        {
            if (isRedBullPluginInstalled)
                return AllGoalBases;

            return AllGoalBases.Where(x => x.UniqueID != RedBullServingUnits.UniqueID).ToArray();
        }

        private static GoalBasis[] AllGoalBases { get; set; }

        public static GoalBasis Cases { get; private set; }
        public static GoalBasis CaseEquivs { get; private set; }
        public static GoalBasis RedBullServingUnits { get; private set; }
        public static GoalBasis NetSales { get; private set; }
        public static GoalBasis Margin { get; private set; }
        public static GoalBasis DistPct { get; private set; }
        public static GoalBasis DistCusts { get; private set; }
        public static GoalBasis DistPoints { get; private set; }
        /// <summary>
        /// The instances must be assigned before AllGoalBases is built, or the array would hold
        /// nulls.
        /// </summary>
        static GoalBasis()
        {
            Cases               = new GoalBasis(GoalType.Sales,        "Cases",                "Cases",             "f2",    false, false);
            CaseEquivs          = new GoalBasis(GoalType.Sales,        "CECases",              "Case equivs",       "f2",    false, false);
            RedBullServingUnits = new GoalBasis(GoalType.Sales,        "RedBullServingUnits",  "Red Bull SU",       "f2",    false, false);
            NetSales            = new GoalBasis(GoalType.Sales,        "NetSales",             "Net sales",         "C",     true,  false);
            Margin              = new GoalBasis(GoalType.Sales,        "Margin",               "Margin",            "C",     true,  false);
            DistPct             = new GoalBasis(GoalType.Distribution, "DistPct",              "Dist. percent",     "p",     false, true );
            DistCusts           = new GoalBasis(GoalType.Distribution, "DistCusts",            "Dist. customers",   "f0",    false, false);
            DistPoints          = new GoalBasis(GoalType.Distribution, "DistPoints",           "Effective dist.",   "f0",    false, false);

            AllGoalBases = new[]
                {
                    Cases,
                    CaseEquivs,
                    RedBullServingUnits,
                    NetSales,
                    Margin,
                    DistPct,
                    DistCusts,
                    DistPoints,
                };
        }

        /// <summary>
        /// Private, so only the static constructor creates instances. Deserialize therefore always
        /// returns one of these shared objects.
        /// </summary>
        private GoalBasis(GoalType Type, string UniqueID, string DisplayName, string ValueFormat, bool IsCurrency, bool IsPercentage)
        {
            this.GoalType = Type;
            this.UniqueID = UniqueID;
            this.DisplayName = DisplayName;
            this.ValueFormat = ValueFormat;
            this.IsCurrency = IsCurrency;
            this.IsPercentage = IsPercentage;
        }

        public override string ToString() { return DisplayName; }

        public string Serialize()
        {
            return UniqueID;
        }

        /// <summary>
        /// Rebuilds the lookup on each call. An unknown ID throws, and a null Value makes
        /// ContainsKey throw ArgumentNullException.
        /// </summary>
        public static GoalBasis Deserialize(string Value)
        {
            var dict = AllGoalBases.ToDictionary(x => x.UniqueID);
            if (dict.ContainsKey(Value))
                return dict[Value];

            throw new Exception("Unrecognized goal type: " + Value);
        }
    }
}
