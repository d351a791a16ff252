/*
 * Recomputes an order's derived totals, descriptions and flags from its raw fields `f` and its
 * `orderLines`, and tracks which properties changed. Each recompute fills a fresh `ComputedFields`
 * snapshot `c`, then compares it with the previous snapshot and raises `PropertyChanged` only for
 * values that differ. `NotifyPropertyChanged` records each raised name in `changedFlags`, which
 * `IsChanged`, `ChangedProperties` and `HasChanges` read; assigning `HasChanges = false` clears
 * the record on the order and its lines. Notifications are dropped until
 * `BeginConstructor`/`EndConstructor` reach the `Constructed` state, and events are held back
 * while `BeginLoad`/`EndLoad` calls are nested. The outermost `EndLoad` either recomputes or
 * re-accumulates once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Globalization;

namespace sollevik.PricingLogic
{
    public partial class Order : INotifyPropertyChanged, IDrCrOrder
    {
        /// <summary>
        /// Builds a new `ComputedFields` from `f` and the order lines, then raises a change
        /// notification for each derived value that differs from the previous snapshot. Every sum
        /// starts from a new instance rather than the old totals, so calling this repeatedly does
        /// not double-count. Notifications only reach listeners once the order is `Constructed` and
        /// not inside `BeginLoad`.
        /// </summary>
        void AccumulateComputedFieldsCore()
        {
            // `SalesHistoryDate` is not part of `c`, so its old value is captured here for the
            // comparison near the end.
            var _0SalesHistoryDate = SalesHistoryDate;
            // The old snapshot is kept only for the before/after comparisons that drive
            // notifications.
            var before = c;
            c = new ComputedFields();

            // `MinValue` serves as the "no date" value here, as it does for the delivery and pick
            // dates below.
            if (f.TermDiscountDays == 0)
            {
                c.EarlyPayByDate = DateTime.MinValue;
            }
            else
            {
                // Example: shipped at 3pm on the 10th with 10 discount days gives midnight on the
                // 20th, because `.Date` drops the time of day first.
                c.EarlyPayByDate = f.ShippedDate.Date.AddDays(f.TermDiscountDays);
            }
            // The invariant culture keeps the number's formatting independent of the machine's
            // locale.
            c.FullDescription = "Order " + f.OrderNumber.ToString(CultureInfo.InvariantCulture);
            c.IsDelivered = f.DeliveredDate != DateTime.MinValue;
            c.IsFromDistributor = f.FromDistributorNid > 0;
            c.IsAlreadyPicked = f.GetIsAlreadyPicked();
            // True only when none of the three dates is set; this is computed separately from
            // `IsAlreadyPicked`, whose rule lives in `f.GetIsAlreadyPicked`.
            c.IsNotPicked = f.DeliveredDate == DateTime.MinValue && f.PickListDate == DateTime.MinValue && f.DeliveryDocumentDate == DateTime.MinValue;
            c.IsToDistributor = f.ToDistributorNid > 0;
            // The first matching flag wins, so the order of checks matters when several flags are
            // set. For example, `IsTelsell` and `IsPresell` both true gives "Tel-sell order".
            if (f.IsLegacyTicket)
            {
                c.OrderDescription = "Legacy order";
            }
            else if (f.IsTelsell)
            {
                c.OrderDescription = "Tel-sell order";
            }
            else if (f.IsPresell)
            {
                c.OrderDescription = "Pre-sell order";
            }
            else if (f.IsHotShot)
            {
                c.OrderDescription = "Hot shot order";
            }
            else if (f.IsOffTruck)
            {
                c.OrderDescription = "Off-truck order";
            }
            else if (f.IsOtc)
            {
                c.OrderDescription = "Over-counter order";
            }
            else if (f.IsCoop)
            {
                c.OrderDescription = "Co-op order";
            }
            else if (f.IsSkippedDelivery)
            {
                c.OrderDescription = "Skipped delivery";
            }
            else if (f.IsVendingReplenishment)
            {
                c.OrderDescription = "Vending replenishment";
            }
            else if (f.IsTruckReplenishment)
            {
                c.OrderDescription = "Truck replenishment";
            }
            else
            {
                c.OrderDescription = "order";
            }
            // Uses the same two gates as the first two `TotalChargedOrCredited` branches below:
            // not voided, and either no delivery confirmation is needed or a delivered date is
            // set.
            c.ReceivableIsAdjusted = (!f.NeedsDeliveryConfirmation || f.DeliveredDate != DateTime.MinValue) && !f.IsVoided;
            if (f.IsVoided)
            {
                c.StatusMessage = "Voided";
            }
            else
            {
                c.StatusMessage = DescribeStatus(f.WaitingForWhat);
            }

            // Both flags are reset explicitly so that an order with no qualifying product lines
            // ends with both false.
            c.HasAlcoholProduct = false;
            c.HasNonAlcoholProduct = false;
            foreach (OrderLine line in orderLines)
            {
                // Lines with `ItemNid` 0 are skipped entirely and add nothing to any flag, money
                // total or quantity.
                if (line.ItemNid != 0)
                {
                    // Billing codes, parts, tap handles, POS, empties and raw goods do not count
                    // as product for the alcohol flags, but they still feed the money totals
                    // below.
                    if (!line.IsBillingCode && !line.IsPart && !line.IsTapHandle && !line.IsPOS && !line.IsEmpty && !line.IsRawGoods)
                    {
                        if (line.IsAlcohol)
                        {
                            c.HasAlcoholProduct = true;
                        }
                        else
                        {
                            c.HasNonAlcoholProduct = true;
                        }
                    }
                    // A positive shipped quantity counts as a sale; zero or negative goes to the
                    // credited side. Credited sums subtract line values, so a return line of -12
                    // raises `XUnitPriceCredited` by 12 and credited totals stay positive.
                    if (line.QtyShipped > 0)
                    {
                        c.XUnitPriceCharged += line.XUnitPrice;
                        c.XUnitDiscCharged += line.XUnitDisc;
                        c.XUnitPriceLessDiscCharged += line.XUnitPriceLessDisc;
                        c.XUnitDepositCharged += line.XUnitDeposit;
                        c.XUnitCRVCharged += line.XUnitCRV;
                        c.XUnitPricePlusDepositCharged += line.XUnitPricePlusDeposit;
                        c.XUnitPriceLessDiscPlusDepositCharged += line.XUnitPriceLessDiscPlusDeposit;

                        c.XUnitCostCharged += line.XUnitCost;
                        // Each sold line falls into exactly one of cases, kegs or other and is
                        // also added to the total. Cases + kegs + other therefore always equals
                        // `XSoldTotalDollars`.
                        if (line.IsCaseItemForInvoices)
                        {
                            c.XSoldCasesDollars += line.XUnitPriceLessDiscPlusDeposit;
                            c.XSoldCasesDeposit += line.XUnitDeposit;
                        }
                        else if (line.IsKegItemForInvoices)
                        {
                            c.XSoldKegsDollars += line.XUnitPriceLessDiscPlusDeposit;
                            c.XSoldKegsDeposit += line.XUnitDeposit;
                        }
                        else
                        {
                            c.XSoldOtherDollars += line.XUnitPriceLessDiscPlusDeposit;
                            c.XSoldOtherDeposit += line.XUnitDeposit;
                        }
                        c.XSoldTotalDollars += line.XUnitPriceLessDiscPlusDeposit;
                    }
                    else
                    {
                        c.XUnitPriceCredited -= line.XUnitPrice;
                        c.XUnitDiscCredited -= line.XUnitDisc;
                        c.XUnitPriceLessDiscCredited -= line.XUnitPriceLessDisc;
                        c.XUnitDepositCredited -= line.XUnitDeposit;
                        c.XUnitCRVCredited -= line.XUnitCRV;
                        c.XUnitPricePlusDepositCredited -= line.XUnitPricePlusDeposit;
                        c.XUnitPriceLessDiscPlusDepositCredited -= line.XUnitPriceLessDiscPlusDeposit;

                        c.XUnitCostCredited -= line.XUnitCost;
                        // The returned side uses the same case/keg/other split as the sold side,
                        // negated so the returned amounts read as positive.
                        if (line.IsCaseItemForInvoices)
                        {
                            c.XReturnedCasesDollars -= line.XUnitPriceLessDiscPlusDeposit;
                            c.XReturnedCasesDeposit -= line.XUnitDeposit;
                        }
                        else if (line.IsKegItemForInvoices)
                        {
                            c.XReturnedKegsDollars -= line.XUnitPriceLessDiscPlusDeposit;
                            c.XReturnedKegsDeposit -= line.XUnitDeposit;
                        }
                        else
                        {
                            c.XReturnedOtherDollars -= line.XUnitPriceLessDiscPlusDeposit;
                            c.XReturnedOtherDeposit -= line.XUnitDeposit;
                        }
                        c.XReturnedTotalDollars -= line.XUnitPriceLessDiscPlusDeposit;
                    }
                    // Discount-only lines add money above but nothing to freight, delivery charge,
                    // weight or quantities. Freight and delivery charge are summed here whatever
                    // the sign of the quantity.
                    if (!line.IsDiscountOnlyLine)
                    {
                        c.XUnitFreight += line.XUnitFreight;
                        c.XUnitDeliveryCharge += line.XUnitDeliveryCharge;
                        if (line.QtyShipped > 0)
                        {
                            c.XSoldItemWeight += line.XItemWeight;
                            if (line.IsCaseItemForInvoices)
                            {
                                c.XSoldCasesQty += line.QtyShipped;
                            }
                            else if (line.IsKegItemForInvoices)
                            {
                                c.XSoldKegsQty += line.QtyShipped;
                            }
                            else
                            {
                                c.XSoldOtherQty += line.QtyShipped;
                            }
                            c.XSoldTotalQty += line.QtyShipped;
                        }
                        else
                        {
                            // Returned quantities are negated, so a line shipping -3 cases adds 3
                            // to `XReturnedCasesQty`.
                            if (line.IsCaseItemForInvoices)
                            {
                                c.XReturnedCasesQty -= line.QtyShipped;
                            }
                            else if (line.IsKegItemForInvoices)
                            {
                                c.XReturnedKegsQty -= line.QtyShipped;
                            }
                            else
                            {
                                c.XReturnedOtherQty -= line.QtyShipped;
                            }
                            c.XReturnedTotalQty -= line.QtyShipped;
                        }
                    }
                }
            }
            // Because credited sums hold negated values, charged minus credited equals the plain
            // sum over all counted lines. Example: a +100 line and a -30 line give charged 100,
            // credited 30, net 70.
            c.XUnitPrice = c.XUnitPriceCharged - c.XUnitPriceCredited;
            c.XUnitDisc = c.XUnitDiscCharged - c.XUnitDiscCredited;
            c.XUnitPriceLessDisc = c.XUnitPriceLessDiscCharged - c.XUnitPriceLessDiscCredited;
            c.XUnitDeposit = c.XUnitDepositCharged - c.XUnitDepositCredited;
            c.XUnitCRV = c.XUnitCRVCharged - c.XUnitCRVCredited;
            c.XUnitPricePlusDeposit = c.XUnitPricePlusDepositCharged - c.XUnitPricePlusDepositCredited;
            c.XUnitPriceLessDiscPlusDeposit = c.XUnitPriceLessDiscPlusDepositCharged - c.XUnitPriceLessDiscPlusDepositCredited;
            // Sales tax is taken from the order's field once, not summed from lines.
            c.XUnitPriceLessDiscPlusDepositPlusSalesTax = c.XUnitPriceLessDiscPlusDeposit + f.SalesTax;

            c.XUnitCost = c.XUnitCostCharged - c.XUnitCostCredited;

            // Example: net 70, sales tax 5, order discount 2, order freight 3, line delivery 1,
            // line freight 4 gives 70 + 5 - 2 + 3 + 1 + 4 = 81.
            c.InvoiceTotal = c.XUnitPriceLessDiscPlusDepositPlusSalesTax - f.DiscountAmt + f.TotalFreight + c.XUnitDeliveryCharge + c.XUnitFreight;
            {
                // TotalChargedOrCredited.
                if (f.NeedsDeliveryConfirmation && f.DeliveredDate == DateTime.MinValue)
                {
                    // Nothing is charged or credited until delivery is confirmed.
                }
                else if (f.IsVoided)
                {
                    // Nothing is charged or credited for a voided order.
                }
                else if (!f.IsCharge && f.FromDistributorNid > 0)
                {
                    // An order from a distributor that is not a charge is pinned to zero. The two
                    // empty branches above leave the fresh snapshot's value in place.
                    c.TotalChargedOrCredited = 0;
                }
                else if (f.LegacyBalance.HasValue)
                {
                    // A legacy balance, when present, replaces the invoice total as the amount
                    // charged or credited.
                    c.TotalChargedOrCredited = f.LegacyBalance.Value;
                }
                else
                {
                    c.TotalChargedOrCredited = c.InvoiceTotal;
                }
                // The signed amount is split so that at most one of `TotalCharged` and
                // `TotalCredited` is nonzero. Only one of the two "remaining" values is assigned;
                // the other keeps the fresh snapshot's value.
                if (c.TotalChargedOrCredited >= 0)
                {
                    c.TotalCredited = 0;
                    c.TotalCharged = c.TotalChargedOrCredited;
                    // Example: charged 81, credit used 0, paid off 100 gives r = -19, so the
                    // credit remaining is 19. When r is exactly 0, the credit remaining is set to
                    // 0.
                    decimal r = c.TotalCharged + f.TotalCreditUsed - f.TotalPaidOff;
                    if (r > 0)
                    {
                        c.TotalReceivableRemaining = r;
                    }
                    else
                    {
                        c.TotalCreditRemaining = -r;
                    }
                }
                else
                {
                    // Mirror case for a net credit. Example: -50 gives credited 50; with paid off
                    // 0 and credit used 20, r = 30 and the credit remaining is 30.
                    c.TotalCredited = -c.TotalChargedOrCredited;
                    c.TotalCharged = 0;
                    decimal r = c.TotalCredited + f.TotalPaidOff - f.TotalCreditUsed;
                    if (r > 0)
                    {
                        c.TotalCreditRemaining = r;
                    }
                    else
                    {
                        c.TotalReceivableRemaining = -r;
                    }
                }
            }
            // The discount applies to the invoice total excluding all freight and delivery
            // charges, as a percentage rounded by `Numbers.Round2`. Example: (81 - 8) * 2 / 100 =
            // 1.46. The result is written both to the snapshot and to the `EarlyPayDiscountAmt`
            // property.
            EarlyPayDiscountAmt = c.EarlyPayDiscountAmtPossible = Numbers.Round2((InvoiceTotal - TotalAllFreightAndDeliveryCharges) * TermDiscountPct / 100);
            // From here each derived value raises a notification only if it differs from the
            // previous snapshot. Through `NotifyPropertyChanged`, each one is also recorded as a
            // change in `changedFlags`.
            if (before.HasAlcoholProduct != c.HasAlcoholProduct)
            {
                NotifyPropertyChanged("HasAlcoholProduct");
            }
            if (before.HasNonAlcoholProduct != c.HasNonAlcoholProduct)
            {
                NotifyPropertyChanged("HasNonAlcoholProduct");
            }
            if (before.EarlyPayDiscountAmtPossible != c.EarlyPayDiscountAmtPossible)
            {
                NotifyPropertyChanged("EarlyPayDiscountAmtPossible");
            }
            if (before.XSoldItemWeight != c.XSoldItemWeight)
            {
                NotifyPropertyChanged("XSoldItemWeight");
            }
            if (before.XSoldCasesQty != c.XSoldCasesQty)
            {
                NotifyPropertyChanged("XSoldCasesQty");
            }
            if (before.XSoldKegsQty != c.XSoldKegsQty)
            {
                NotifyPropertyChanged("XSoldKegsQty");
            }
            if (before.XSoldOtherQty != c.XSoldOtherQty)
            {
                NotifyPropertyChanged("XSoldOtherQty");
            }
            if (before.XSoldTotalQty != c.XSoldTotalQty)
            {
                NotifyPropertyChanged("XSoldTotalQty");
            }
            if (before.XSoldCasesDollars != c.XSoldCasesDollars)
            {
                NotifyPropertyChanged("XSoldCasesDollars");
            }
            if (before.XSoldKegsDollars != c.XSoldKegsDollars)
            {
                NotifyPropertyChanged("XSoldKegsDollars");
            }
            if (before.XSoldOtherDollars != c.XSoldOtherDollars)
            {
                NotifyPropertyChanged("XSoldOtherDollars");
            }
            if (before.XSoldTotalDollars != c.XSoldTotalDollars)
            {
                NotifyPropertyChanged("XSoldTotalDollars");
            }
            if (before.XSoldCasesDeposit != c.XSoldCasesDeposit)
            {
                NotifyPropertyChanged("XSoldCasesDeposit");
            }
            if (before.XSoldKegsDeposit != c.XSoldKegsDeposit)
            {
                NotifyPropertyChanged("XSoldKegsDeposit");
            }
            if (before.XSoldOtherDeposit != c.XSoldOtherDeposit)
            {
                NotifyPropertyChanged("XSoldOtherDeposit");
            }
            if (before.XReturnedCasesQty != c.XReturnedCasesQty)
            {
                NotifyPropertyChanged("XReturnedCasesQty");
            }
            if (before.XReturnedKegsQty != c.XReturnedKegsQty)
            {
                NotifyPropertyChanged("XReturnedKegsQty");
            }
            if (before.XReturnedOtherQty != c.XReturnedOtherQty)
            {
                NotifyPropertyChanged("XReturnedOtherQty");
            }
            if (before.XReturnedTotalQty != c.XReturnedTotalQty)
            {
                NotifyPropertyChanged("XReturnedTotalQty");
            }
            if (before.XReturnedCasesDollars != c.XReturnedCasesDollars)
            {
                NotifyPropertyChanged("XReturnedCasesDollars");
            }
            if (before.XReturnedKegsDollars != c.XReturnedKegsDollars)
            {
                NotifyPropertyChanged("XReturnedKegsDollars");
            }
            if (before.XReturnedOtherDollars != c.XReturnedOtherDollars)
            {
                NotifyPropertyChanged("XReturnedOtherDollars");
            }
            if (before.XReturnedTotalDollars != c.XReturnedTotalDollars)
            {
                NotifyPropertyChanged("XReturnedTotalDollars");
            }
            if (before.XReturnedCasesDeposit != c.XReturnedCasesDeposit)
            {
                NotifyPropertyChanged("XReturnedCasesDeposit");
            }
            if (before.XReturnedKegsDeposit != c.XReturnedKegsDeposit)
            {
                NotifyPropertyChanged("XReturnedKegsDeposit");
            }
            if (before.XReturnedOtherDeposit != c.XReturnedOtherDeposit)
            {
                NotifyPropertyChanged("XReturnedOtherDeposit");
            }
            if (before.EarlyPayByDate != c.EarlyPayByDate)
            {
                NotifyPropertyChanged("EarlyPayByDate");
            }
            if (before.FullDescription != c.FullDescription)
            {
                NotifyPropertyChanged("FullDescription");
            }
            if (before.InvoiceTotal != c.InvoiceTotal)
            {
                NotifyPropertyChanged("InvoiceTotal");
            }
            if (before.IsAlreadyPicked != c.IsAlreadyPicked)
            {
                NotifyPropertyChanged("IsAlreadyPicked");
            }
            if (before.IsDelivered != c.IsDelivered)
            {
                NotifyPropertyChanged("IsDelivered");
            }
            if (before.IsFromDistributor != c.IsFromDistributor)
            {
                NotifyPropertyChanged("IsFromDistributor");
            }
            if (before.IsNotPicked != c.IsNotPicked)
            {
                NotifyPropertyChanged("IsNotPicked");
            }
            if (before.IsToDistributor != c.IsToDistributor)
            {
                NotifyPropertyChanged("IsToDistributor");
            }
            if (before.OrderDescription != c.OrderDescription)
            {
                NotifyPropertyChanged("OrderDescription");
            }
            if (before.ReceivableIsAdjusted != c.ReceivableIsAdjusted)
            {
                NotifyPropertyChanged("ReceivableIsAdjusted");
            }
            // Compared against the value captured at the start, because `SalesHistoryDate` is not
            // stored in `c`.
            if (_0SalesHistoryDate != SalesHistoryDate)
            {
                NotifyPropertyChanged("SalesHistoryDate");
            }
            if (before.StatusMessage != c.StatusMessage)
            {
                NotifyPropertyChanged("StatusMessage");
            }
            if (before.TotalChargedOrCredited != c.TotalChargedOrCredited)
            {
                NotifyPropertyChanged("TotalChargedOrCredited");
            }
            if (before.TotalCharged != c.TotalCharged)
            {
                NotifyPropertyChanged("TotalCharged");
            }
            if (before.TotalCreditRemaining != c.TotalCreditRemaining)
            {
                NotifyPropertyChanged("TotalCreditRemaining");
            }
            if (before.TotalCredited != c.TotalCredited)
            {
                NotifyPropertyChanged("TotalCredited");
            }
            if (before.TotalReceivableRemaining != c.TotalReceivableRemaining)
            {
                NotifyPropertyChanged("TotalReceivableRemaining");
            }
            if (before.XUnitPrice != c.XUnitPrice)
            {
                NotifyPropertyChanged("XUnitPrice");
            }
            if (before.XUnitDisc != c.XUnitDisc)
            {
                NotifyPropertyChanged("XUnitDisc");
            }
            if (before.XUnitPriceLessDisc != c.XUnitPriceLessDisc)
            {
                NotifyPropertyChanged("XUnitPriceLessDisc");
            }
            if (before.XUnitDeposit != c.XUnitDeposit)
            {
                NotifyPropertyChanged("XUnitDeposit");
            }
            if (before.XUnitCRV != c.XUnitCRV)
            {
                NotifyPropertyChanged("XUnitCRV");
            }
            // The combined freight-and-delivery value is raised without being recorded as a
            // change. It fires when either component moves.
            if (before.XUnitFreight != c.XUnitFreight || before.XUnitDeliveryCharge != c.XUnitDeliveryCharge)
            {
                NotifyPropertyChangedOnly("TotalAllFreightAndDeliveryCharges");
            }
            if (before.XUnitFreight != c.XUnitFreight)
            {
                NotifyPropertyChanged("XUnitFreight");
            }
            if (before.XUnitDeliveryCharge != c.XUnitDeliveryCharge)
            {
                NotifyPropertyChanged("XUnitDeliveryCharge");
            }
            if (before.XUnitPricePlusDeposit != c.XUnitPricePlusDeposit)
            {
                NotifyPropertyChanged("XUnitPricePlusDeposit");
            }
            if (before.XUnitPriceLessDiscPlusDeposit != c.XUnitPriceLessDiscPlusDeposit)
            {
                NotifyPropertyChanged("XUnitPriceLessDiscPlusDeposit");
            }
            if (before.XUnitPriceLessDiscPlusDepositPlusSalesTax != c.XUnitPriceLessDiscPlusDepositPlusSalesTax)
            {
                NotifyPropertyChanged("XUnitPriceLessDiscPlusDepositPlusSalesTax");
            }
            if (before.XUnitCost != c.XUnitCost)
            {
                NotifyPropertyChanged("XUnitCost");
            }
            if (before.XUnitPriceCharged != c.XUnitPriceCharged)
            {
                NotifyPropertyChanged("XUnitPriceCharged");
            }
            if (before.XUnitDiscCharged != c.XUnitDiscCharged)
            {
                NotifyPropertyChanged("XUnitDiscCharged");
            }
            if (before.XUnitPriceLessDiscCharged != c.XUnitPriceLessDiscCharged)
            {
                NotifyPropertyChanged("XUnitPriceLessDiscCharged");
            }
            if (before.XUnitDepositCharged != c.XUnitDepositCharged)
            {
                NotifyPropertyChanged("XUnitDepositCharged");
            }
            if (before.XUnitCRVCharged != c.XUnitCRVCharged)
            {
                NotifyPropertyChanged("XUnitCRVCharged");
            }
            if (before.XUnitPricePlusDepositCharged != c.XUnitPricePlusDepositCharged)
            {
                NotifyPropertyChanged("XUnitPricePlusDepositCharged");
            }
            if (before.XUnitPriceLessDiscPlusDepositCharged != c.XUnitPriceLessDiscPlusDepositCharged)
            {
                NotifyPropertyChanged("XUnitPriceLessDiscPlusDepositCharged");
            }
            if (before.XUnitCostCharged != c.XUnitCostCharged)
            {
                NotifyPropertyChanged("XUnitCostCharged");
            }
            if (before.XUnitPriceCredited != c.XUnitPriceCredited)
            {
                NotifyPropertyChanged("XUnitPriceCredited");
            }
            if (before.XUnitDiscCredited != c.XUnitDiscCredited)
            {
                NotifyPropertyChanged("XUnitDiscCredited");
            }
            if (before.XUnitPriceLessDiscCredited != c.XUnitPriceLessDiscCredited)
            {
                NotifyPropertyChanged("XUnitPriceLessDiscCredited");
            }
            if (before.XUnitDepositCredited != c.XUnitDepositCredited)
            {
                NotifyPropertyChanged("XUnitDepositCredited");
            }
            if (before.XUnitCRVCredited != c.XUnitCRVCredited)
            {
                NotifyPropertyChanged("XUnitCRVCredited");
            }
            if (before.XUnitPricePlusDepositCredited != c.XUnitPricePlusDepositCredited)
            {
                NotifyPropertyChanged("XUnitPricePlusDepositCredited");
            }
            if (before.XUnitPriceLessDiscPlusDepositCredited != c.XUnitPriceLessDiscPlusDepositCredited)
            {
                NotifyPropertyChanged("XUnitPriceLessDiscPlusDepositCredited");
            }
            if (before.XUnitCostCredited != c.XUnitCostCredited)
            {
                NotifyPropertyChanged("XUnitCostCredited");
            }
            // These aliases are raised from the same underlying comparisons as their source
            // values. A new alias needs its own check here to notify listeners.
            if (before.XUnitPriceCharged != c.XUnitPriceCharged)
            {
                NotifyPropertyChanged("TotalSale");
            }
            if (before.XUnitDiscCharged != c.XUnitDiscCharged)
            {
                NotifyPropertyChanged("TotalDisc");
            }
            if (before.XUnitDepositCharged != c.XUnitDepositCharged)
            {
                NotifyPropertyChanged("TotalCollectedDeposit");
            }
            if (before.XUnitDepositCredited != c.XUnitDepositCredited)
            {
                NotifyPropertyChanged("TotalCreditedDeposit");
            }
            if (before.XUnitPriceLessDiscCredited != c.XUnitPriceLessDiscCredited)
            {
                NotifyPropertyChanged("TotalRefunded");
            }
            if (before.XUnitPriceLessDiscPlusDeposit != c.XUnitPriceLessDiscPlusDeposit)
            {
                NotifyPropertyChanged("TotalNet");
            }
            if (before.XUnitPriceLessDiscCharged != c.XUnitPriceLessDiscCharged)
            {
                NotifyPropertyChanged("TotalSaleLessDisc");
            }
            if (before.XUnitCost != c.XUnitCost)
            {
                NotifyPropertyChanged("TotalCost");
            }
            // Raised on every call, whether or not anything changed, and never recorded in
            // `changedFlags`.
            NotifyPropertyChangedOnly("ReceivableDescription");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null `changedFlags` means nothing has been recorded since construction or the last
        /// clear, so every name reports false.
        /// </summary>
        public bool IsChanged(string propertyName)
        {
            if (changedFlags == null)
            {
                return false;
            }
            return changedFlags.ContainsKey(propertyName);
        }

        /// <summary>
        /// Raises the event without recording the name. It does nothing before the order is
        /// `Constructed` and stays silent while a `BeginLoad` is open.
        /// </summary>
        protected void NotifyPropertyChangedOnly(string propertyName)
        {
            if (stateOfConstruction != eStateOfConstruction.Constructed)
            {
                return;
            }
            if (!IsInsideBeginLoad && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Records the name even inside `BeginLoad`, since only the event is held back, so changes
        /// made during a load still show in `HasChanges`. Repeating a name just sets its entry to
        /// true again.
        /// </summary>
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (stateOfConstruction != eStateOfConstruction.Constructed)
            {
                return;
            }
            // The first recorded change creates the dictionary, which flips `HasChanges` from
            // false to true, so listeners are told about `HasChanges` itself first.
            if (changedFlags == null)
            {
                changedFlags = new Dictionary<string, bool>();
                if (!IsInsideBeginLoad && PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("HasChanges"));
                }
            }
            changedFlags[propertyName] = true;
            if (!IsInsideBeginLoad && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns the dictionary's own key collection rather than a copy, or an empty sequence
        /// when nothing is recorded.
        /// </summary>
        public IEnumerable<string> ChangedProperties
        {
            get
            {
                if (changedFlags != null)
                {
                    return changedFlags.Keys;
                }
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// True once any change has been recorded. Only false may be assigned, and only after
        /// construction. That clears this order's record and each line's, without raising a
        /// `HasChanges` notification.
        /// </summary>
        public bool HasChanges
        {
            get { return changedFlags != null; }
            set
            {
                if (value)
                {
                    throw new ApplicationException("You can only set HasChanges to 'false' to clear any changes recorded so far");
                }
                if (stateOfConstruction != eStateOfConstruction.Constructed)
                {
                    throw new ApplicationException("You can only set HasChanges to 'false' after the EndConstructor() call");
                }
                changedFlags = null;
                
                for (int line = 0; line < orderLines.Count; line++)
                {
                    orderLines[line].HasChanges = false;
                }
            }
        }
        /// <summary>
        /// Load depth is tracked in `ChangeNesting`, so any positive depth counts as inside a load.
        /// </summary>
        internal bool IsInsideBeginLoad { get { return ChangeNesting > 0; } }

        /// <summary>
        /// Puts the order into a state where all notifications and change recording are ignored
        /// until `EndConstructor` completes.
        /// </summary>
        public void BeginConstructor()
        {
            stateOfConstruction = eStateOfConstruction.Constructing;
        }

        /// <summary>
        /// Ignored unless the order is `Constructed`, and may nest. Only the outermost call resets
        /// `DoRecomputeAtEndLoad`, so a request to recompute made at any depth survives until the
        /// final `EndLoad`.
        /// </summary>
        public void BeginLoad()
        {
            if ((stateOfConstruction != eStateOfConstruction.Constructed))
            {
                return;
            }
            if (!IsInsideBeginLoad)
            {
                // Init to false 'cause we want to preserve it when OrderLines.Add during the EndLoad() call.
                DoRecomputeAtEndLoad = false;
            }
            ++ChangeNesting;

            // The calculator cache's keys are refreshed from the order's current fields at each
            // load start, so later lookups use the current warehouse, customer, salesperson and
            // ship date.
            orderCalculatorCache.ShipFromWhseNid = ShipFromWhseNidForFrontlinePrices;
            orderCalculatorCache.CusNid = f.ToCusNid;
            orderCalculatorCache.SlsEmpNid = f.SlsEmpNid;
            orderCalculatorCache.ShipDate = (ShortDate)(f.ShippedDate);

            // Each line enters its own load state, so line notifications are held back alongside
            // the order's.
            for (int line = 0; line < orderLines.Count; line++)
            {
                orderLines[line].BeginLoad();
            }
        }

        /// <summary>
        /// Ignored before construction and when no `BeginLoad` is open, so an unmatched `EndLoad`
        /// does nothing.
        /// </summary>
        public void EndLoad()
        {
            if ((stateOfConstruction != eStateOfConstruction.Constructed))
            {
                return;
            }
            if (!IsInsideBeginLoad)
            {
                return;
            }

            // Iterates a copy, so lines added while the lines end their loads do not disturb the
            // loop. Lines end before the depth is lowered, so the order still counts as inside a
            // load while they do.
            foreach (var line in orderLines.ToArray())
            {
                line.EndLoad();
            }
            --ChangeNesting;
            // Inner calls only lower the depth; the recompute or accumulate runs only at the
            // outermost `EndLoad`.
            if (ChangeNesting > 0)
            {
                return;
            }
            if (DoRecomputeAtEndLoad)
            {
                DoRecomputeAtEndLoad = false;
                Recompute();
            }
            else
            {
                AccumulateComputedFields();
            }
        }

        /// <summary>
        /// Finishes construction by resetting sequences, looking up payment terms if none are set
        /// on a non-legacy order, and computing totals. The state stays short of `Constructed`
        /// until the last line, so none of this raises events or records changes, and `HasChanges`
        /// is still false afterwards.
        /// </summary>
        public void EndConstructor(bool doRecompute)
        {
            // Good time to do this.
            ResetSequences();

            stateOfConstruction = eStateOfConstruction.InsideEndConstructor;
            if (PaymentTermsNid == 0 && !IsLegacyTicket)
            {
                LookupPaymentTerms();
            }
            if (doRecompute)
            {
                Recompute();
            }

            else
            {
                // Without a full recompute, the cache still needs the customer and promo date. The
                // promo date falls back to the shipped date when `PromoDate` is null.
                orderCalculatorCache.CusNid = f.ToCusNid;
                orderCalculatorCache.PromoDate = PromoDate ?? (ShortDate)f.ShippedDate;
                AccumulateComputedFields();
            }
            if (ForceRecomputeOfAutoCODPaymentTerms)
            {
                RecomputeAutoCODPaymentTerms();
            }

            // From here on notifications fire, change recording starts, and `BeginLoad`/`EndLoad`
            // take effect.
            stateOfConstruction = eStateOfConstruction.Constructed;
        }

        #region Helpers.
        /// <summary>
        /// Returns every line with the given item, in line order, or an empty array when there is
        /// none.
        /// </summary>
        public OrderLine[] FindLines(int itemNid)
        {
            List<OrderLine> lines = new List<OrderLine>();
            foreach (OrderLine line in orderLines)
            {
                if (line.ItemNid == itemNid)
                {
                    lines.Add(line);
                }
            }
            return lines.ToArray();
        }
        /// <summary>
        /// Returns the single line with the given item, or null when there is none. It throws as
        /// soon as a second matching line is found.
        /// </summary>
        public OrderLine FindLine(int itemNid)
        {
            OrderLine found = null;
            foreach (OrderLine line in orderLines)
            {
                if (line.ItemNid == itemNid)
                {
                    if (found == null)
                    {
                        found = line;
                    }
                    else
                    {
                        throw new ApplicationException(string.Format("ItemNid={0}: order unexpectedly returned {1} orderLines", itemNid, orderLines.Count));
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// A non-taxable order returns a new `UnitSalesTaxes` with only `ItemNid` set, without
        /// using the cache.
        /// </summary>
        public UnitSalesTaxes GetUnitSalesTaxes(OrderLine OrderLine)
        {
            if (!f.IsTaxable)
            {
                return new UnitSalesTaxes { ItemNid = OrderLine.ItemNid };
            }
            // The cache's customer and ship date are refreshed before delegating, so tax lookups
            // use the order's current values.
            orderCalculatorCache.CusNid = f.ToCusNid;
            orderCalculatorCache.ShipDate = (ShortDate)ShippedDate;
            return orderCalculatorCache.GetUnitSalesTaxes(OrderLine);
        }
        #endregion
    }
// Order
}
