/*
 * Defines the pieces used to split an order. An OrderPartition carries shared header fields plus a
 * list of PartitionLines. PartitionLineGroup clusters lines so that dependent lines travel with
 * the line that leads them. A new partition can be built from an existing one, copying its header
 * and extending its description, so a split produces several partitions with the same customer,
 * warehouse and dates. Grouping walks the lines in their given order, lets a predicate pick which
 * lines start a group, and each group enumerates as its lead line followed by its attached lines.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Schema;
using CommonTypes;

namespace sollevik.PricingLogic
{
    public class OrderPartition
    {
        public int? CusNid { get; set; }
        public int? WhseNid { get; set; }
        public int? DriverNid { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public ShortDate? PromoDate { get; set; }
        public bool? IsOffScheduleDelivery { get; set; }
        public bool IsBillAndHold { get; set; }
        public int PaymentTermsNid { get; set; }
        public int CompanyNid { get; set; }
        public IList<PartitionLine> Lines { get; private set; }
        /// <summary>
        /// Useful for Order Descriptions if we have different sections to the order (ie: Sales vs. Returns)
        /// </summary>
        public string Description { get; private set; }

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// Joins the two with "; " only when both are non-empty, so an existing "Order" and a new
        /// "Sales" give "Order; Sales". When either side is missing or empty, the result is the
        /// other side unchanged.
        /// </summary>
        private static string MergeDescriptions(OrderPartition ExistingPartition, string NewDescription)
        {
            if (ExistingPartition == null) return NewDescription;
            if (String.IsNullOrEmpty(ExistingPartition.Description)) return NewDescription;
            if (String.IsNullOrEmpty(NewDescription)) return ExistingPartition.Description;
            return String.Format("{0}; {1}", ExistingPartition.Description, NewDescription);
        }

        /// <summary>
        /// With no existing partition, the header fields keep their defaults (nulls, false and
        /// zero) and the description stays null.
        /// </summary>
        public OrderPartition(IEnumerable<PartitionLine> Lines) : this(Lines, null, null) { }

        public OrderPartition(IEnumerable<PartitionLine> Lines, string Description, OrderPartition ExistingPartition, int NewCompanyNid)
            : this(Lines, Description, ExistingPartition)
        {
            // Runs after the chained constructor, so this value replaces the CompanyNid copied
            // from the existing partition.
            CompanyNid = NewCompanyNid;
        }

        public OrderPartition(IEnumerable<PartitionLine> Lines, string Description, OrderPartition ExistingPartition)
        {
            if (ExistingPartition != null)
            {
                CusNid = ExistingPartition.CusNid;
                WhseNid = ExistingPartition.WhseNid;
                DriverNid = ExistingPartition.DriverNid;
                DeliveryDate = ExistingPartition.DeliveryDate;
                PromoDate = ExistingPartition.PromoDate;
                IsOffScheduleDelivery = ExistingPartition.IsOffScheduleDelivery;
                IsBillAndHold = ExistingPartition.IsBillAndHold;
                PaymentTermsNid = ExistingPartition.PaymentTermsNid;
                CompanyNid = ExistingPartition.CompanyNid;
            }

            this.Description = MergeDescriptions(ExistingPartition, Description);
            // The lines are copied into a new list, so later changes to the source sequence do not
            // alter this partition.
            this.Lines = Lines.ToList();
        }

    }

    public class PartitionLine
    {
        public int ItemNid { get; private set; }
        public int Quantity { get; private set; }
        public OrderLine OrderLine { get; private set; }

        public PartitionLine(OrderLine OrderLine)
        {
            ItemNid = OrderLine.ItemNid;
            // Quantity is read from QtyShipped once, here, and is not refreshed if the order line
            // changes later.
            Quantity = OrderLine.QtyShipped;
            this.OrderLine = OrderLine;
        }

        /// <summary>
        /// Lines built this way have a null OrderLine, so code that reads OrderLine must handle
        /// that case.
        /// </summary>
        public PartitionLine(int ItemNid, int Quantity)
        {
            this.ItemNid = ItemNid;
            this.Quantity = Quantity;
        }
    }

    public class PartitionLineGroup : IEnumerable<PartitionLine>
    {
        private PartitionLineGroup() : this(null) { }
        private PartitionLineGroup(PartitionLine BaseLine)
        {
            this.BaseLine = BaseLine;
            AttachedLines = new List<PartitionLine>();
        }

        public PartitionLine BaseLine { get; private set; }
        public IList<PartitionLine> AttachedLines { get; private set; }
        public IEnumerable<PartitionLine> AllLines
        {
            get
            {
                if (BaseLine == null) return AttachedLines;
                return new[] { BaseLine }.Concat(AttachedLines);
            }
        }

        /// <summary>
        /// False only for the group formed by lines that came before any lead line.
        /// </summary>
        public bool HasRealItems { get { return BaseLine != null; } }

        /// <summary>
        /// Gathers items together by some set of logic
        /// </summary>
        private static IEnumerable<PartitionLineGroup> GroupLinesCore(IDatabaseCache databaseCache, IEnumerable<PartitionLine> PartitionLines, Func<PartitionLine, bool> ShouldBeginNewGroup)
        {
            // A lead line closes the current group and opens a new one; any other line joins the
            // current group. Lines seen before any lead form one group with no BaseLine, so at
            // most one such group appears, and it always comes first. For example, quantities 0,
            // 5, 0, 0, -2 under the nonzero rule give {none: 0}, {5: 0, 0}, {-2}. As an iterator,
            // it reruns the grouping and builds new group objects each time its result is
            // enumerated.
            PartitionLineGroup PartitionGroup = null;

            foreach (var PartitionLine in PartitionLines)
            {
                bool shouldBeginNewGroup = ShouldBeginNewGroup(PartitionLine);

                if (shouldBeginNewGroup)
                {
                    // Pot is coincidentally full, return it
                    if (PartitionGroup != null) yield return PartitionGroup;

                    PartitionGroup = new PartitionLineGroup(PartitionLine);
                }
                else
                {
                    if (PartitionGroup == null) PartitionGroup = new PartitionLineGroup();
                    PartitionGroup.AttachedLines.Add(PartitionLine);
                }
            }

            // Add any remaining items
            if (PartitionGroup != null) yield return PartitionGroup;
        }

        public static IEnumerable<PartitionLineGroup> GroupZeroLinesWithParents(IDatabaseCache databaseCache, IEnumerable<PartitionLine> PartitionLines)
        {
            return GroupLinesCore(databaseCache, PartitionLines, l => l.Quantity != 0); // pick parents
        }

        public static IEnumerable<PartitionLineGroup> GroupNonProductsWithProducts(IDatabaseCache databaseCache, IEnumerable<PartitionLine> PartitionLines, bool GroupByCompany)
        {
            // Lines whose item passes ItemAffectsPartitionRequirements lead a group; every other
            // line attaches to the nearest such line before it.
            return GroupLinesCore(databaseCache, PartitionLines, l => OrderPartitioner.ItemAffectsPartitionRequirements(databaseCache, l.ItemNid, GroupByCompany)); // pick parents
        }

        #region Enumerator Overloads

        /// <summary>
        /// Yields the base line first and then the attached lines in order, so a SelectMany over
        /// groups flattens them back into lines.
        /// </summary>
        public IEnumerator<PartitionLine> GetEnumerator()
        {
            return this.AllLines.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.AllLines.GetEnumerator();
        }

        #endregion

    }
}
