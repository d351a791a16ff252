/*
 * Enumerations the spooler uses internally to pick which subtotal group and which subtotal column
 * it handles.
 */
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;


using MobileDatabase;
using System.Data.Common;
using sollevik;

namespace MobilePrinting
{
    public static partial class Spooler
    {

        private enum SubtotalsType
        {
            DeliveredAndFree,
            Delivered,
            Free,
            Returned
        }

        /// <summary>
        /// Values start at 1 and are set explicitly, so each field keeps its number.
        /// </summary>
        private enum SubtotalsField
        {
            Price = 1,
            Discount = 2,
            Net = 3,
            Amount = 4
        }
    }
}
