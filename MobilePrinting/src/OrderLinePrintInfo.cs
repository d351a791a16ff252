using System;


namespace MobilePrinting
{
    /// <summary>
    /// Print decision for one order line: where it goes on the document and in what sequence.
    /// </summary>
    public class OrderLinePrintInfo : IComparable<OrderLinePrintInfo>
    {
        /// <summary>
        /// If you've changed how these values work or added new ones then you MUST
        /// update the method CollectItemPrintStatus in MPrintOrder.cs
        /// </summary>
        public enum Affinity
        {
            /// <summary>
            /// The very first value gets to be the default value
            /// </summary>
            DontPrintMe,

            FreeGood,
            Delivery,
            Pickup
        }


        public int OrderLineIndex { get; set; }
        public int PrintSequence { get; set; }
        public Affinity Disposition { get; set; }
        public bool IsNoteLine { get; set; }

        public int CompareTo(OrderLinePrintInfo other)
        {
            // Always throws, so sorting a list of these with the default comparer fails.
            throw new NotImplementedException("PrintInfo.OrderLineInfo CompareTo is not implemented.  Did not expect a comparison of orderlines");
        }
    }
}
