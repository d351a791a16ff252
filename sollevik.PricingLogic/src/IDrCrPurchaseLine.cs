/*
 * Declares a read-only view of one purchase line for posting. It covers the item with its ordered
 * and received quantities, the per-unit cost pieces as decimals, and a pair of int properties for
 * each piece, one in a debit group and one in a credit group. The interface declares no setters,
 * so callers can only read what an implementing line already holds.
 */
namespace sollevik.PricingLogic
{
    /// <summary>
    /// Interface specifics used to post transactions to PurchaseLines from PostingSlaves
    /// </summary>
    public interface IDrCrPurchaseLine
    {
        #region General Pieces

        int ItemNid { get; }
        /// <summary>
        /// Both quantities are int, so a line carries whole units only.
        /// </summary>
        int QtyOrdered { get; }
        int QtyReceived { get; }
        int AccruedPayableAccountNid { get; }
        int IntercompanyAccruedPayableAccountNid { get; }

        #endregion

        #region Unit Cost Pieces

        /// <summary>
        /// UnitCost sits beside its pieces, and nothing in this interface ties it to their sum.
        /// </summary>
        decimal UnitCost { get; }
        decimal UnitPurchasePrice { get; }
        decimal UnitDisc { get; }
        decimal UnitDeposit { get; }
        decimal UnitFreight { get; }
        decimal UnitExciseTax { get; }
        /// <summary>
        /// The ten cost components are numbered slots, and each has Dr_ and Cr_ properties below
        /// with the same number.
        /// </summary>
        decimal UnitCostComponent1 { get; }
        decimal UnitCostComponent2 { get; }
        decimal UnitCostComponent3 { get; }
        decimal UnitCostComponent4 { get; }
        decimal UnitCostComponent5 { get; }
        decimal UnitCostComponent6 { get; }
        decimal UnitCostComponent7 { get; }
        decimal UnitCostComponent8 { get; }
        decimal UnitCostComponent9 { get; }
        decimal UnitCostComponent10 { get; }

        #endregion

        #region Accounts that debitted
        /// <summary>
        /// Every unit piece above except UnitCost has a debit property here, with UnitDisc paired
        /// to Dr_Discount.
        /// </summary>
        int Dr_PurchasePrice { get; }
        int Dr_Discount { get; }
        int Dr_Deposit { get; }
        int Dr_Freight { get; }
        int Dr_CostComponent1 { get; }
        int Dr_CostComponent2 { get; }
        int Dr_CostComponent3 { get; }
        int Dr_CostComponent4 { get; }
        int Dr_CostComponent5 { get; }
        int Dr_CostComponent6 { get; }
        int Dr_CostComponent7 { get; }
        int Dr_CostComponent8 { get; }
        int Dr_CostComponent9 { get; }
        int Dr_CostComponent10 { get; }
        int Dr_ExciseTax { get; }
        /// <summary>
        /// The intercompany payable in and out properties have no unit amount above to pair with.
        /// </summary>
        int Dr_IntercompanyPayableIn { get; }
        int Dr_IntercompanyPayableOut { get; }
        #endregion

        #region Accounts that credited
        /// <summary>
        /// This group mirrors the debit group property for property, so a new piece needs a unit
        /// amount and a property in both groups.
        /// </summary>
        int Cr_PurchasePrice { get; }
        int Cr_Discount { get; }
        int Cr_Deposit { get; }
        int Cr_Freight { get; }
        int Cr_CostComponent1 { get; }
        int Cr_CostComponent2 { get; }
        int Cr_CostComponent3 { get; }
        int Cr_CostComponent4 { get; }
        int Cr_CostComponent5 { get; }
        int Cr_CostComponent6 { get; }
        int Cr_CostComponent7 { get; }
        int Cr_CostComponent8 { get; }
        int Cr_CostComponent9 { get; }
        int Cr_CostComponent10 { get; }
        int Cr_ExciseTax { get; }
        int Cr_IntercompanyPayableIn { get; }
        int Cr_IntercompanyPayableOut { get; }
        #endregion



    }



}
