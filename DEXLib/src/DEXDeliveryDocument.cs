/*
 * Builds a DEX delivery or return invoice from an order and the lines that belong to it.
 * Line.GetFromOrderLine converts one order line: it makes quantities positive, gives discounts and
 * fees their signs, can move fees into the price, and can convert case amounts to per-pack
 * amounts. The public GetFromOrder keeps only the lines whose order number matches the order, then
 * fills in header tax, discount, freight and numbering. The G84 helpers add line totals and header
 * amounts into document totals. Errors build up lazily through AddError, and Validate appends
 * whatever DEXValidate.GetErrors yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace DEXLib
{
    /// <summary>
    /// Represents a DEX Invoice or Return
    /// </summary>
    public class DEXDeliveryDocument
    {
        /// <summary>
        /// Stays null until the first AddError call, and HasErrors and Errors both treat null as
        /// meaning no errors.
        /// </summary>
        List<string> _Errors;

        /// <summary>
        /// Set only by the constructor, together with CusNid and IsDelivery.
        /// </summary>
        public int WhseNid { get; private set; }
        public int CusNid { get; private set; }

        /// <summary>
        /// Delivered invoice goes from distributor to retailer, IsDelivery is false when invoice going to retailer relates to a return.
        /// </summary>
        public bool IsDelivery { get; private set; }

        /// <summary>
        /// This is based off of the receiving customer location number!
        /// </summary>
        public string DistributorLocationNumber { get; set; }
        public string DistributorDUNSNumber { get; set; }
        public int OrderNumber { get; set; }

        public string OrderNumberString { get; set; }
        public string PONumber { get; set; }
        public decimal SalesTax { get; set; }
        public decimal DeliveryCharge { get; set; }
        public decimal FreightCharge { get; set; }
        /// <summary>
        /// GetFromOrder stores the negated order discount, so an order discount of 5.00 is held
        /// here as -5.00 and lowers the charged total when it is added.
        /// </summary>
        public decimal OffInvoiceDiscount { get; set; }

        /// <summary>
        /// The G84 helpers enumerate this array without a null check, so it must be assigned before
        /// they are called.
        /// </summary>
        public Line[] Lines { get; set; }

        public bool IsReturnInvoice { get { return !IsDelivery; } }
        /// <summary>
        /// Adds quantity times unit deposit and quantity times unit CRV over all lines. For
        /// example, a line with QtyShipped 10, UnitDeposit 0.05 and UnitCRV 0.10 adds 0.50 + 1.00 =
        /// 1.50.
        /// </summary>
        public decimal GetTotalDepositForG84() { return Lines.Sum(x => x.TotalDeposit) + Lines.Sum(x => x.TotalCRV); }
        /// <summary>
        /// Header amounts are added as stored, so a discount or a credit only reduces the total
        /// because it is already held as a negative number.
        /// </summary>
        public decimal GetTotalChargedOrCreditedForG84() { return Lines.Sum(x => x.TotalChargedOrCredited) + this.SalesTax + OffInvoiceDiscount + this.FreightCharge + this.DeliveryCharge; }
        /// <summary>
        /// Discount-only lines are left out of the shipped count, but their amounts still appear in
        /// the two money totals above.
        /// </summary>
        public int GetQtyShippedForG84() { return Lines.Where(x => !x.IsDiscountOnlyLine).Sum(x => x.QtyShipped); }

        /// <summary>
        /// A quantity paired with a per-unit discount; GetFromOrderLine only ever creates an empty
        /// list of these.
        /// </summary>
        public class AddOnDisc
        {
            public int Qty { get; set; }
            public decimal UnitDisc { get; set; }
        }

        /// <summary>
        /// One invoice line; after an EA conversion in GetFromOrderLine, its unit amounts and
        /// quantities are per pack instead of per case.
        /// </summary>
        public class Line
        {
            public int ItemNid { get; set; }
            public int OrderIndex { get; set; }
            public int OrderLineIndex { get; set; }
            public int OrderNumber { get; set; }
            public string OrderNumberString { get; set; }
            public bool IsDiscountOnlyLine { get; set; }
            public bool IsDeliveryLine { get; set; }
            public int QtyShipped { get; set; }
            /// <summary>
            /// The quantity that TotalChargedOrCredited multiplies by UnitDiscount and UnitFee,
            /// kept apart from QtyShipped, which multiplies all other unit amounts.
            /// </summary>
            public int QtyWithUnitDiscountOrFee { get; set; }
            public string ItemRecNameTruncated { get; set; }
            public string DEXPackName { get; set; }
            public int PacksPerCase { get; set; }
            public int UnitsPerPack { get; set; }
            public List<AddOnDisc> AddOn { get; set; }
            public UPC CaseUPC { get; set; }
            public UPC RetailUPC { get; set; }
            public decimal RetailPrice { get; set; }
            public decimal UnitPrice { get; set; }
            public decimal UnitDeposit { get; set; }
            public decimal UnitDeliveryCharge { get; set; }
            public decimal UnitFreight { get; set; }
            public decimal UnitCRV { get; set; }
            public decimal UnitTax { get; set; }

            /// <summary>
            /// positive number, is amount off line total
            /// </summary>
            public decimal UnitDiscount { get; set; }

            /// <summary>
            /// positive number, is amount on top of line total
            /// </summary>
            public decimal UnitFee { get; set; }

            /// <summary>
            /// GetFromOrderLine stores the negated sum of three optional order-line amounts here,
            /// and it is charged once per shipped unit.
            /// </summary>
            public decimal CokeDiscounts { get; set; }
            /// <summary>
            /// Unit values are not rounded here, so the total carries whatever precision
            /// UnitDeposit has after any pack conversion.
            /// </summary>
            public decimal TotalDeposit { get { return (decimal)QtyShipped * UnitDeposit; } }
            public decimal TotalCRV { get { return (decimal)QtyShipped * UnitCRV; } }
            /// <summary>
            /// For example, QtyShipped 10 at UnitPrice 2.00 and UnitDeposit 0.10 gives 21.00; with
            /// QtyWithUnitDiscountOrFee 10 and UnitDiscount -0.25, a further -2.50 is added, for
            /// 18.50.
            /// </summary>
            public decimal TotalChargedOrCredited
            {
                get
                {
                    return (decimal)QtyShipped * (UnitPrice + UnitDeposit + UnitDeliveryCharge + UnitFreight + UnitTax + UnitCRV + CokeDiscounts) +
                        (decimal)QtyWithUnitDiscountOrFee * (UnitDiscount + UnitFee);
                }
            }

            /// <summary>
            /// Returns shallow copy
            /// </summary>
            /// <returns></returns>
            public Line GetClone()
            {
                // Members of reference type, such as the AddOn list, are shared between the clone
                // and the original, so adding to one clone's AddOn list changes both.
                return (Line)MemberwiseClone();
            }

            /// <summary>
            /// Item data such as UPCs, names and pack counts come from DEXCommInfo lookups keyed by
            /// ItemNid. Quantities are made positive, and direction survives only in
            /// IsDeliveryLine, where a zero quantity counts as a delivery. OrderNumberString is
            /// left null.
            /// </summary>
            internal static Line GetFromOrderLine(IDEXCommInfo DEXCommInfo, OrderLine x, int OrderIndex, int OrderLineIndex, int OrderNumber)
            {
                // UnitDisc is split by sign: 0.25 becomes UnitDiscount -0.25 with UnitFee 0, and
                // -0.10 becomes UnitDiscount 0 with UnitFee 0.10. A negative UnitDiscount
                // therefore lowers TotalChargedOrCredited.
                Line ret = new Line
                {
                    ItemNid = x.ItemNid,
                    OrderIndex = OrderIndex,
                    OrderLineIndex = OrderLineIndex,
                    OrderNumber = OrderNumber,
                    ItemRecNameTruncated = DEXCommInfo.GetItemRecNameTruncated(x.ItemNid),
                    IsDiscountOnlyLine = (x.IsDiscountOnlyLine),
                    CaseUPC = DEXCommInfo.GetCaseUPC(x.ItemNid),
                    RetailUPC = DEXCommInfo.GetRetailUPC(x.ItemNid),
                    UnitsPerPack = DEXCommInfo.GetUnitsPerPack(x.ItemNid),
                    PacksPerCase = DEXCommInfo.GetPacksPerCase(x.ItemNid),
                    QtyShipped = Math.Abs(x.QtyShipped),
                    QtyWithUnitDiscountOrFee = Math.Abs(x.QtyDiscounted),
                    UnitPrice = x.UnitPrice,
                    RetailPrice = x.RetailPrice,
                    UnitDiscount = x.UnitDisc > 0 ? -x.UnitDisc : 0,
                    UnitFee = x.UnitDisc < 0 ? -x.UnitDisc : 0,
                    CokeDiscounts = -(x.CCFOnAmt.GetValueOrDefault() + x.CMAOnAmt.GetValueOrDefault() + x.CTMOnAmt.GetValueOrDefault()),
                    UnitDeliveryCharge = x.UnitDeliveryCharge,
                    UnitDeposit = x.UnitDeposit,
                    UnitTax = x.UnitExciseTax + x.CityExciseTax,
                    UnitFreight = x.UnitFreight,
                    UnitCRV = x.UnitCRV,
                    DEXPackName = DEXCommInfo.GetDexPackNameOrNull(x.ItemNid),
                    AddOn = new List<AddOnDisc>(),
                    IsDeliveryLine = x.QtyShipped >= 0
                };

                // After the fee is moved, it is multiplied by QtyShipped as part of the price
                // instead of by QtyWithUnitDiscountOrFee. For example, UnitPrice 10.00 with
                // UnitFee 0.50 becomes UnitPrice 10.50 with UnitFee 0. This happens before the
                // pack conversion below, so the combined price is the amount that gets divided.
                if (DEXCommInfo.RollAdditionalFeesIntoPrice)
                {
                    // move fees into the unit price
                    ret.UnitPrice += ret.UnitFee;
                    // set the unit fee to 0
                    ret.UnitFee = 0;
                }

                // Convert case prices and quantities to packs for EA DEX
                if (ret.DEXPackName == "EA" && DEXCommInfo.ConvertCasesToPacksForEADex && DEXCommInfo.GetIsPrimaryPack(x.ItemNid))
                {
                    // The rounding precision follows the global money setting: two decimals in
                    // two-decimal mode, otherwise four.
                    int Decimals = MoneyX.Decimals == MoneyX.eDecimals.two ? 2 : 4;
                    // PacksPerCase must be nonzero here, because decimal division by zero throws.
                    // For example, a case price of 24.00 with 24 packs per case becomes 1.00. A
                    // price of 10.00 with 3 packs becomes 3.33 at two decimals, so the per-pack
                    // totals can differ from the case totals by cents.
                    ret.UnitPrice = Numbers.Round(ret.UnitPrice / ret.PacksPerCase, Decimals);
                    ret.UnitDiscount = Numbers.Round(ret.UnitDiscount / ret.PacksPerCase, Decimals);
                    ret.UnitFee = Numbers.Round(ret.UnitFee / ret.PacksPerCase, Decimals);
                    ret.UnitCRV = Numbers.Round(ret.UnitCRV / ret.PacksPerCase, Decimals);
                    ret.UnitDeliveryCharge = Numbers.Round(ret.UnitDeliveryCharge / ret.PacksPerCase, Decimals);
                    ret.UnitDeposit = Numbers.Round(ret.UnitDeposit / ret.PacksPerCase, Decimals);
                    ret.UnitFreight = Numbers.Round(ret.UnitFreight / ret.PacksPerCase, Decimals);
                    ret.UnitTax = Numbers.Round(ret.UnitTax / ret.PacksPerCase, Decimals);
                    ret.CokeDiscounts = Numbers.Round(ret.CokeDiscounts / ret.PacksPerCase, Decimals);
                    // Quantities are scaled up after the prices are divided: 3 cases of 24 packs
                    // become 72, which keeps quantity times price close to the case total.
                    ret.QtyShipped = ret.QtyShipped * ret.PacksPerCase;
                    ret.QtyWithUnitDiscountOrFee = ret.QtyWithUnitDiscountOrFee * ret.PacksPerCase;
                }

                return ret;
            }
        }




        /// <summary>
        /// Returns a new array each time, so callers cannot change the internal list; with no
        /// errors, it returns an empty array rather than null.
        /// </summary>
        public IEnumerable<string> Errors
        {
            get
            {
                if (_Errors == null) return new string[0];
                return _Errors.ToArray();
            }
        }

        /// <summary>
        /// Becomes true on the first AddError call, whatever string is passed.
        /// </summary>
        public bool HasErrors { get { return _Errors != null; } }

        /// <summary>
        /// Sets only the identity fields; callers fill the remaining properties with object
        /// initializers, as the GetFromOrder methods do.
        /// </summary>
        public DEXDeliveryDocument(int WhseNid, int CusNid, bool IsDelivery)
        {
            this.WhseNid = WhseNid;
            this.CusNid = CusNid;
            this.IsDelivery = IsDelivery;
        }

        public void AddError(string Error)
        {
            if (_Errors == null) _Errors = new List<string>();
            _Errors.Add(Error);
        }

        /// <summary>
        /// Nothing is cleared first, so calling this twice adds every reported error a second time.
        /// </summary>
        public void Validate()
        {
            foreach (string Error in DEXValidate.GetErrors(this))
            {
                AddError(Error);
            }
        }

        /// <summary>
        /// Filtering by OrderNumber lets one line sequence, built for several orders, be passed for
        /// each order in turn. The order's freight goes to FreightCharge or DeliveryCharge, never
        /// both, depending on the plugin flag. SalesTax sums the five order tax parts. With
        /// NeedsDotOne, order 1234 becomes "1234.1".
        /// </summary>
        public static DEXDeliveryDocument GetFromOrder(IDEXCommInfo DEXCommInfo, Order Order, IEnumerable<Line> Lines, bool IsDelivery, int SigKey, bool NeedsDotOne)
        {
            DEXDeliveryDocument ret = new DEXDeliveryDocument(Order.HostWhseNid, Order.ToCusNid, IsDelivery)
            {

                PONumber = Order.PoNumber,
                OrderNumber = Order.OrderNumber,
                DistributorLocationNumber = DEXCommInfo.GetDistributorLocationNumber(Order),
                DistributorDUNSNumber =  DEXCommInfo.GetDistributorDUNSNumber(Order),
                Lines = Lines.Where(x => x.OrderNumber == Order.OrderNumber).ToArray(),

                OffInvoiceDiscount = -Order.DiscountAmt,
                SalesTax = Order.SalesTaxCity + Order.SalesTaxCounty + Order.SalesTaxLocal + Order.SalesTaxState + Order.SalesTaxWholesale,

                FreightCharge = DEXCommInfo.IsDeliveryChargePluginInstalled ? 0 : Order.TotalFreight,
                DeliveryCharge = DEXCommInfo.IsDeliveryChargePluginInstalled ? Order.TotalFreight : 0,

                OrderNumberString = NeedsDotOne ? Order.OrderNumber + ".1" : Order.OrderNumber.ToString()
            };

            return ret;
        }

        /// <summary>
        /// This is private because it doesn't have a call to DEXCommInfo.GetDistributorLocationNumber() because 
        /// you normally cant call that function until you already have lines.  Lines have to be built first.. and that
        /// method needs the DistributorLocationNumber for return invoices.
        /// </summary>
        /// <returns></returns>
        private static DEXDeliveryDocument GetFromOrder(IDEXCommInfo DEXCommInfo, Order Order, Line[] Lines, bool IsDelivery, int SigKey, bool NeedsDotOne)
        {
            // Unlike the public overload, this one uses the array exactly as passed, without
            // filtering by order number, and leaves DistributorLocationNumber and
            // DistributorDUNSNumber null.
            DEXDeliveryDocument ret = new DEXDeliveryDocument(Order.HostWhseNid, Order.ToCusNid, IsDelivery)
            {
                PONumber = Order.PoNumber,
                OrderNumber = Order.OrderNumber,
                Lines = Lines,

                OffInvoiceDiscount = -Order.DiscountAmt,
                SalesTax = Order.SalesTaxCity + Order.SalesTaxCounty + Order.SalesTaxLocal + Order.SalesTaxState + Order.SalesTaxWholesale,

                FreightCharge = DEXCommInfo.IsDeliveryChargePluginInstalled ? 0 : Order.TotalFreight,
                DeliveryCharge = DEXCommInfo.IsDeliveryChargePluginInstalled ? Order.TotalFreight : 0,
                OrderNumberString = NeedsDotOne ? Order.OrderNumber + ".1" : Order.OrderNumber.ToString()
            };

            return ret;
        }
    }
}
