using System;
using System.ComponentModel;

namespace sollevik.PricingLogic
{
    /// <summary>
    /// A count of what is on a truck, one TruckCountLine an item. Lifecycle as for ItemTransfer:
    /// construct, set the fields, add the lines with AddLine, then call EndConstructor.
    /// </summary>
    public class TruckCount
    {
        OrderCalculatorCache orderCalculatorCache;
        public OrderCalculatorCache OrderCalculatorCache { get { return orderCalculatorCache; } }

        private bool isConstructed;

        private BindingList<TruckCountLine> lines = new BindingList<TruckCountLine>();
        /// <summary>
        /// WARNING: to add lines, use the AddLine method...
        /// </summary>
        public BindingList<TruckCountLine> Lines { get { return lines; } }

        public TruckCount(OrderCalculatorCache orderCalculatorCache)
        {
            this.orderCalculatorCache = orderCalculatorCache;
        }

        public int TrkNid { get; set; }
        public int EnteredByNid { get; set; }
        public DateTime EnteredDateTime { get; set; }

        /// <summary>
        /// A count is complete once it is constructed and holds at least one line; an empty
        /// count is never saved to an upload.
        /// </summary>
        public bool Completed { get { return this.isConstructed && this.lines.Count > 0; } }

        /// <summary>
        /// Use this method instead of lines.Add... The line's item fields are computed once it is
        /// in the list.
        /// </summary>
        public TruckCountLine AddLine(TruckCountLine newLine)
        {
            this.lines.Add(newLine);
            newLine.EndConstructor();
            return newLine;
        }

        /// <summary>
        /// Ends construction. With recompute true every line's item fields are computed again.
        /// </summary>
        public void EndConstructor(bool recompute)
        {
            this.isConstructed = true;
            if (recompute)
            {
                foreach (var line in this.lines)
                    line.Compute();
            }
        }

        public override string ToString()
        {
            return String.Format("Truck count {0} {1:MM/dd/yy HH:mm}", this.TrkNid, this.EnteredDateTime);
        }
    }
}
