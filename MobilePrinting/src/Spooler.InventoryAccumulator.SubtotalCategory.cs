/*
 * Folds one truck inventory level into running sums of eleven quantities, both per item category
 * and as grand totals over every level passed in. The per-category dictionaries and the total
 * fields are state shared across calls on the same accumulator, so the sums grow with each call.
 */
using sollevik;

using MobileDatabase;

namespace MobilePrinting
{
 public static partial class Spooler
  {
   private partial class InventoryAccumulator
    {
     private void SubtotalCategory(MobileDatabase.TruckLevels.Level v)
      {
       string c = v.ItemCategory;
       // Only the expected-quantity dictionary is checked, because this method always writes all
       // eleven dictionaries together, so a key in one stands for a key in all of them.
       if (!this.ExpByCategory.ContainsKey(c))
        {
         // The first level seen for a category seeds each dictionary with its own values; indexer
         // assignment is used rather than adding to a missing key, which would throw.
         this.ExpByCategory[c] = v.Exp;
         this.ActByCategory[c] = v.Actual;
         this.OSByCategory[c] = v.OS;
         this.BegByCategory[c] = v.Beg;
         this.AddByCategory[c] = v.Add;
         this.CutByCategory[c] = v.Cut;
         this.OffByCategory[c] = v.Woff;
         this.UseByCategory[c] = v.Used;
         this.RetByCategory[c] = v.Ret;
         this.NsrByCategory[c] = v.NonSellable;
         this.LOTByCategory[c] = v.Pushed_LOT;
        }
       else
        {
         // Later levels in the same category add to the stored sum; for example, two levels with
         // Exp 5 and 3 leave ExpByCategory at 8.
         this.ExpByCategory[c] = this.ExpByCategory[c] + v.Exp;
         this.ActByCategory[c] = this.ActByCategory[c] + v.Actual;
         this.OSByCategory[c] = this.OSByCategory[c] + v.OS;
         this.BegByCategory[c] = this.BegByCategory[c] + v.Beg;
         this.AddByCategory[c] = this.AddByCategory[c] + v.Add;
         this.CutByCategory[c] = this.CutByCategory[c] + v.Cut;
         this.OffByCategory[c] = this.OffByCategory[c] + v.Woff;
         this.UseByCategory[c] = this.UseByCategory[c] + v.Used;
         this.RetByCategory[c] = this.RetByCategory[c] + v.Ret;
         this.NsrByCategory[c] = this.NsrByCategory[c] + v.NonSellable;
         this.LOTByCategory[c] = this.LOTByCategory[c] + v.Pushed_LOT;
        }
       // The grand totals are updated for every level, whichever branch ran above.
       this.TotalExp = this.TotalExp + v.Exp;
       this.TotalAct = this.TotalAct + v.Actual;
       this.TotalOS = this.TotalOS + v.OS;
       this.TotalBeg = this.TotalBeg + v.Beg;
       this.TotalAdd = this.TotalAdd + v.Add;
       this.TotalCut = this.TotalCut + v.Cut;
       this.TotalOff = this.TotalOff + v.Woff;
       this.TotalUse = this.TotalUse + v.Used;
       this.TotalRet = this.TotalRet + v.Ret;
       this.TotalNsr = this.TotalNsr + v.NonSellable;
       this.TotalLOT = this.TotalLOT + v.Pushed_LOT;
      }
    }
  }	// eof class Spooler
}
