/*
 * Yields the item ids of an order's lines in print order, keeping lines that share a package name
 * together. Groups are ordered by the lowest print sequence among their members, and lines within
 * a group by their own sequence. A group with no printable line is dropped entirely, but a group
 * with at least one printable line yields all its lines.
 */
namespace MobilePrinting
{
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;

	using CommonTypes;

	using sollevik.PricingLogic;
	using sollevik.VendLib;
	using MobileDatabase;

	/// <summary>
	/// The printing Spooler.
	/// </summary>
	public static partial class Spooler
	{

        #region Alternate Line
        public static IEnumerable<int> AlternateLinePrintSequence(PrintInfo pi, Order o)
        {
            // Each OrderLineIndex must be a valid index into o.OrderLines. For example, lines of
            // package A at sequences 1 and 3 and package B at 2 yield A(1), A(3), B(2).
            var groups = from opi in pi.OrderLinePrintSequence
                         group opi by pi.GetItemPackageName(o.OrderLines[opi.OrderLineIndex].ItemNid) into g
                         where g.Any(y => IsPrintable(o.OrderLines[y.OrderLineIndex]))
                         orderby g.Min(z => z.PrintSequence)
                         select g;

            foreach (var g in groups)
            {
                var olisIndex = (from opi in g orderby opi.PrintSequence select opi.OrderLineIndex).ToList();
                // Should contain groups  in an ordered set with the line 'Child Items' retaining their own sequence
                foreach (var i in olisIndex)
                {
                    yield return o.OrderLines[i].ItemNid;
                }
            }

            yield break;
        }

		#endregion
    }
}
