/*
 * Collects truck inventory levels into per-item-category lists as the accumulator is built. The
 * constructor passes each level to Accumulate, which files it under its ItemCategory in
 * levelsByItemCategory and then calls SubtotalCategory for that level. The public totals start at
 * zero and the per-category dictionaries start empty, for the report code to read once
 * construction finishes.
 */
using System;
using System.Collections.Generic;

using sollevik;
using sollevik.PricingLogic;

using MobileDatabase;
using MobileDatabase.Download;

namespace MobilePrinting
{
  public static partial class Spooler
  {
    partial class InventoryAccumulator
    {
      /// <summary>
      /// Levels are taken in array order, so each category's list keeps its levels in the order
      /// they appear in the input. A null array throws when the loop starts.
      /// </summary>
      internal InventoryAccumulator(TruckLevels.Level[] levels)
      {
        foreach (var level in levels)
        {
          Accumulate(level);
        }
      }

      /// <summary>
      /// Field initializers run before the constructor body, so levelsByItemCategory already exists
      /// on the first call.
      /// </summary>
      void Accumulate(TruckLevels.Level level)
      {
        List<TruckLevels.Level> levelList;

        // The first level of a category creates and stores its list. Later levels of that category
        // reuse it, so each category key maps to exactly one list.
        if (!levelsByItemCategory.TryGetValue(level.ItemCategory, out levelList))
        {
          levelList = new List<TruckLevels.Level>();
          levelsByItemCategory[level.ItemCategory] = levelList;
        }

        levelList.Add(level);

        // Runs after the level is filed, once for every level passed in.
        SubtotalCategory(level);
      }

      public CaseQty TotalExp = 0;
      public CaseQty TotalAct = 0;
      public CaseQty TotalOS = 0;

      public CaseQty TotalBeg = 0;
      public CaseQty TotalAdd = 0;
      public CaseQty TotalCut = 0;
      public CaseQty TotalOff = 0;
      public CaseQty TotalUse = 0;
      public CaseQty TotalRet = 0;
      public CaseQty TotalNsr = 0;
      public CaseQty TotalLOT = 0;

      public Dictionary<String, CaseQty> ExpByCategory = new Dictionary<string, CaseQty>();
      public Dictionary<String, CaseQty> ActByCategory = new Dictionary<string, CaseQty>();
      public Dictionary<String, CaseQty> OSByCategory = new Dictionary<string, CaseQty>();

      public Dictionary<String, CaseQty> BegByCategory = new Dictionary<string, CaseQty>();
      public Dictionary<String, CaseQty> AddByCategory = new Dictionary<string, CaseQty>();
      public Dictionary<String, CaseQty> CutByCategory = new Dictionary<string, CaseQty>();
      public Dictionary<String, CaseQty> OffByCategory = new Dictionary<string, CaseQty>();
      public Dictionary<String, CaseQty> UseByCategory = new Dictionary<string, CaseQty>();
      public Dictionary<String, CaseQty> RetByCategory = new Dictionary<string, CaseQty>();
      public Dictionary<String, CaseQty> NsrByCategory = new Dictionary<string, CaseQty>();
      public Dictionary<String, CaseQty> LOTByCategory = new Dictionary<string, CaseQty>();

      /// <summary>
      /// Keyed by the level's ItemCategory. Each list holds every level of that category in input
      /// order.
      /// </summary>
      public Dictionary<string, List<TruckLevels.Level>> levelsByItemCategory = new Dictionary<string, List<TruckLevels.Level>>();
    }
  }
}
