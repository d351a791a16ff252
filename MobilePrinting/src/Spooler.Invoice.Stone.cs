/*
 * A plain property bag of invoice totals with no logic of its own. It holds whole-number
 * quantities sold and returned, and decimal price, deposit and amount sums, each split four ways
 * into kegs, cases, merch and misc, plus overall sales and credits.
 */
using System.Drawing.Printing;

using sollevik;

using MobileDatabase;
using MobilePrinting.Common;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        partial class InvoiceSpoolerStoneFormat
        {
            internal sealed class StoneTotals
            {
                /// <summary>
                /// Counts are int while every money figure below is decimal; all start at zero and
                /// change only through the public setters.
                /// </summary>
                public int TotalKegsSold { get; set; }
                public int TotalCasesSold { get; set; }
                public int TotalMerchSold { get; set; }
                public int TotalMiscSold { get; set; }

                public int TotalKegsReturned { get; set; }
                public int TotalCasesReturned { get; set; }
                public int TotalMerchReturned { get; set; }
                public int TotalMiscReturned { get; set; }

                public decimal TotalKegPrice { get; set; }
                public decimal TotalCasePrice { get; set; }
                public decimal TotalMerchPrice { get; set; }
                public decimal TotalMiscPrice { get; set; }

                public decimal TotalKegDeposit { get; set; }
                public decimal TotalCaseDeposit { get; set; }
                public decimal TotalMerchDeposit { get; set; }
                public decimal TotalMiscDeposit { get; set; }

                public decimal TotalKegAmount { get; set; }
                public decimal TotalCaseAmount { get; set; }
                public decimal TotalMerchAmount { get; set; }
                public decimal TotalMiscAmount { get; set; }

                /// <summary>
                /// Grand totals kept apart from the per-category sums; nothing in this type ties
                /// them together.
                /// </summary>
                public decimal TotalSales { get; set; }
                public decimal TotalCredits { get; set; }
            }
        }
    }
}
