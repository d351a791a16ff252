/*
 * Declares part of the Order class: a three-step construction-state enum, a private struct that
 * groups the order's derived product, financial, per-unit, sold and returned figures as plain
 * fields, and a property that lists the bill-and-hold orders linked to this order. The struct
 * holds values only and does no computing itself. The property reads the order's bill-and-hold
 * numbers and transaction type to decide which links to report.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Resources;


namespace sollevik.PricingLogic
{
    public partial class Order : 
        INotifyPropertyChanged,
        IDrCrOrder
    {

        /// <summary>
        /// Members take the default underlying values 0, 1 and 2 in declared order, so a comparison
        /// such as "less than Constructed" covers both earlier stages.
        /// </summary>
        internal enum eStateOfConstruction
        {
            Constructing,
            InsideEndConstructor,
            Constructed
        }
        /// <summary>
        /// As a struct, assigning it copies every field at once. A fresh default instance holds
        /// false, zero, DateTime.MinValue and null strings until each field is filled.
        /// </summary>
        private struct ComputedFields
        {
            //	Product Info
            public bool HasAlcoholProduct;
            public bool HasNonAlcoholProduct;
            //	Financial
            public decimal EarlyPayDiscountAmtPossible;
            public decimal XSoldItemWeight;
            /// <summary>
            /// Stays DateTime.MinValue while unset, so readers cannot tell an unset date from a
            /// real one by null.
            /// </summary>
            public DateTime EarlyPayByDate;
            //	Misc.
            public string FullDescription;
            public decimal InvoiceTotal;
            public bool IsDelivered;
            public bool IsFromDistributor;
            public bool IsToDistributor;
            public bool IsNotPicked;
            public bool IsAlreadyPicked;
            public string OrderDescription;
            public bool ReceivableIsAdjusted;
            public string StatusMessage;
            public decimal TotalCharged;
            public decimal TotalChargedOrCredited;
            public decimal TotalCreditRemaining;
            public decimal TotalCredited;
            public decimal TotalReceivableRemaining;
            //	"Pass Thru" Unit Calculations (avoids rounding errors)
            public decimal XUnitPrice;
            public decimal XUnitDisc;
            public decimal XUnitPriceLessDisc;
            public decimal XUnitDeposit;
            public decimal XUnitCRV;
            public decimal XUnitFreight;
            public decimal XUnitDeliveryCharge;
            public decimal XUnitPricePlusDeposit;
            public decimal XUnitPriceLessDiscPlusDeposit;
            public decimal XUnitPriceLessDiscPlusDepositPlusSalesTax;
            public decimal XUnitCost;
            //Charges
            public decimal XUnitPriceCharged;
            public decimal XUnitDiscCharged;
            public decimal XUnitPriceLessDiscCharged;
            public decimal XUnitDepositCharged;
            public decimal XUnitCRVCharged;
            public decimal XUnitPricePlusDepositCharged;
            public decimal XUnitPriceLessDiscPlusDepositCharged;
            public decimal XUnitCostCharged;
            //Credits
            public decimal XUnitPriceCredited;
            public decimal XUnitDiscCredited;
            public decimal XUnitPriceLessDiscCredited;
            public decimal XUnitDepositCredited;
            public decimal XUnitCRVCredited;
            public decimal XUnitPricePlusDepositCredited;
            public decimal XUnitPriceLessDiscPlusDepositCredited;
            public decimal XUnitCostCredited;
            //	XSold Calculations
            public int XSoldCasesQty;
            public int XSoldKegsQty;
            public int XSoldOtherQty;
            public int XSoldTotalQty;
            public decimal XSoldCasesDollars;
            public decimal XSoldKegsDollars;
            public decimal XSoldOtherDollars;
            public decimal XSoldTotalDollars;
            public decimal XSoldCasesDeposit;
            public decimal XSoldKegsDeposit;
            public decimal XSoldOtherDeposit;
            //	XReturned Calculations
            public int XReturnedCasesQty;
            public int XReturnedKegsQty;
            public int XReturnedOtherQty;
            public int XReturnedTotalQty;
            public decimal XReturnedCasesDollars;
            public decimal XReturnedKegsDollars;
            public decimal XReturnedOtherDollars;
            public decimal XReturnedTotalDollars;
            public decimal XReturnedCasesDeposit;
            public decimal XReturnedKegsDeposit;
            public decimal XReturnedOtherDeposit;
        }


        /// <summary>
        /// An iterator, so the checks run anew on each enumeration and reflect the current field
        /// values. A zero order number means no link, and the result holds zero to two items.
        /// </summary>
        public IEnumerable<AssociatedOrder> AssociatedOrders
        {
            get
            {
                if (this.BillAndHoldOrderNumber != 0)
                {
                    yield return new AssociatedOrder { Description = "Bill and hold order", OrderNumber = this.BillAndHoldOrderNumber };
                }
                // A nonzero buddy number is reported only for the Stage and Deliver types; any
                // other type yields nothing for it. For example, with BillAndHoldOrderNumber 0,
                // buddy 57 and type BillAndHoldStage, the only item yielded is "Bill and hold
                // staging order" for order 57.
                if (this.BillAndHoldBuddyOrderNumber != 0)
                {
                    if (this.BillAndHoldTransactionType == eBillAndHoldTransactionType.BillAndHoldStage)
                    {
                        yield return new AssociatedOrder { Description = "Bill and hold staging order", OrderNumber = this.BillAndHoldBuddyOrderNumber };
                    }
                    else
                    {
                        if (this.BillAndHoldTransactionType == eBillAndHoldTransactionType.BillAndHoldDeliver)
                        {
                            yield return new AssociatedOrder { Description = "Bill and hold deliver order", OrderNumber = this.BillAndHoldBuddyOrderNumber };
                        }
                    }
                }
            }
        }
    }
}
