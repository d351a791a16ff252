/*
 * Decodes a byte blob of per-item, per-weekday build-to levels into BuildToLevel objects keyed by
 * item number. The CusBuildToLevels constructor scans the blob once, building a number from digits
 * until a letter ends it. A 'q' stores that number as the next weekday value, and an 'i' closes an
 * item record using the current seven values. Callers then query the dictionary, and each
 * BuildToLevel exposes its per-day values through its DayOfWeek indexer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase.Download
{
    class CusBuildToLevels
    {
        /// <summary>
        /// Keyed by item number and filled only by the constructor, so it stays empty for a null
        /// blob or a blob with no 'i' terminator.
        /// </summary>
        Dictionary<System.Int32, BuildToLevel> AllBuildToLevels = new Dictionary<int, BuildToLevel>();

        public System.Collections.Generic.IEnumerable<BuildToLevel> GetAllBuildToLevels()
        {
            return AllBuildToLevels.Values;
        }

        /// <summary>
        /// Returns null rather than throwing when the item has no entry.
        /// </summary>
        public BuildToLevel GetBuildToLevel(int ItemNid)
        {
            BuildToLevel buildToLevel;
            if (!AllBuildToLevels.TryGetValue(ItemNid, out buildToLevel))
            {
                return null;
            }

            return buildToLevel;
        }

        public bool HasBuildToLevels
        {
            get
            {
                return AllBuildToLevels.Count > 0;
            }
        }

        /// <summary>
        /// Parses tokens of the form digits-then-letter. Example: "3q4q12i" sets Sunday to 3 and
        /// Monday to 4, then adds item 12 with those values and zeros for the other days.
        /// </summary>
        public CusBuildToLevels(IEnumerable<System.Byte> BuildToLevelsBlob)
        {
            if (BuildToLevelsBlob == null)
            {
                return;
            }

            var buildToLevelsArray = BuildToLevelsBlob.ToArray();

            // These persist across items and are not reset at 'i', so an item whose record sets
            // fewer than seven 'q' values keeps the later days from the previous item; after
            // "3q4q12i", "9q15i" gives item 15 Sunday 9 and Monday 4.
            int Sun=0, Mon=0, Tue=0, Wed=0, Thu=0, Fri=0, Sat=0;

            int i=0;
            int fieldIndex=0;
            while(i<buildToLevelsArray.Length)
            {
            // Digits are ASCII bytes; a token with no digits yields 0.
            int n=0;
                while(buildToLevelsArray[i]>='0' && buildToLevelsArray[i]<='9') n=n*10+buildToLevelsArray[i++]-'0';
                // The letter ends the token; a letter other than 'i' or 'q' discards the number.
                char ch = (char)buildToLevelsArray[i++];
                switch(ch)
                {
                    case 'i':
                    {
                        int itemNid = n;
                        // Resetting here makes the next item's first 'q' value land on Sunday
                        // again.
                        fieldIndex=0;
                        var newBuildToLevel = new BuildToLevel(itemNid, Sun, Mon, Tue, Wed, Thu, Fri, Sat);
                        // If an item number repeats, the first record wins and later ones are
                        // dropped.
                        if (!AllBuildToLevels.ContainsKey(newBuildToLevel.ItemNid))
                        {
                            AllBuildToLevels[newBuildToLevel.ItemNid] = newBuildToLevel;
                        }
                    }
                    break;
                    
                    case 'q':
                    // fieldIndex 0 through 6 maps to Sunday through Saturday; an eighth or later
                    // 'q' before the next 'i' is ignored.
                    switch(fieldIndex)
                    {
                        case 0: Sun=n; break;
                        case 1: Mon=n; break;
                        case 2: Tue=n; break;
                        case 3: Wed=n; break;
                        case 4: Thu=n; break;
                        case 5: Fri=n; break;
                        case 6: Sat=n; break;
                    }
                    fieldIndex++;
                    break;
                }
            }
        }
    }

    public class BuildToLevel
    {
        int itemNid;

        public int ItemNid
        {
            get { return this.itemNid; }
        } 
        int sundayBuildToLevel;

        int SundayBuildToLevel
        {
            get { return this.sundayBuildToLevel; }
        } 
        int mondayBuildToLevel;

        int MondayBuildToLevel
        {
            get { return this.mondayBuildToLevel; }
        } 
        int tuesdayBuildToLevel;

        int TuesdayBuildToLevel
        {
            get { return this.tuesdayBuildToLevel; }
        } 
        int wednesdayBuildToLevel;

        int WednesdayBuildToLevel
        {
            get { return this.wednesdayBuildToLevel; }
        } 
        int thursdayBuildToLevel;

        int ThursdayBuildToLevel
        {
            get { return this.thursdayBuildToLevel; }
        } 
        int fridayBuildToLevel;

        int FridayBuildToLevel
        {
            get { return this.fridayBuildToLevel; }
        } 
        int saturdayBuildToLevel;

        int SaturdayBuildToLevel
        {
            get { return this.saturdayBuildToLevel; }
        }  

        /// <summary>
        /// This is the only way to read the per-day values, since the day properties are private; a
        /// DayOfWeek outside Sunday..Saturday, such as a cast integer, throws.
        /// </summary>
        public int this[DayOfWeek DayOfWeek]
        {
            get
            {
                switch (DayOfWeek)
                {
                    case DayOfWeek.Sunday:
                        return this.SundayBuildToLevel;
                    case DayOfWeek.Monday:
                        return this.MondayBuildToLevel;
                    case DayOfWeek.Tuesday:
                        return this.TuesdayBuildToLevel;
                    case DayOfWeek.Wednesday:
                        return this.WednesdayBuildToLevel;
                    case DayOfWeek.Thursday:
                        return this.ThursdayBuildToLevel;
                    case DayOfWeek.Friday:
                        return this.FridayBuildToLevel;
                    case DayOfWeek.Saturday:
                        return this.SaturdayBuildToLevel;
                    default:
                        throw new Exception();
                }
            }
        }

        public BuildToLevel(int itemNid, int sundayBuildToLevel, int mondayBuildToLevel, int tuesdayBuildToLevel, int wednesdayBuildToLevel, int thursdayBuildToLevel, int fridayBuildToLevel, int saturdayBuildToLevel)
        {
            this.itemNid = itemNid;
            this.sundayBuildToLevel = sundayBuildToLevel;
            this.mondayBuildToLevel = mondayBuildToLevel;
            this.tuesdayBuildToLevel = tuesdayBuildToLevel;
            this.wednesdayBuildToLevel = wednesdayBuildToLevel;
            this.thursdayBuildToLevel = thursdayBuildToLevel;
            this.fridayBuildToLevel = fridayBuildToLevel;
            this.saturdayBuildToLevel = saturdayBuildToLevel;
        }
    }
}
