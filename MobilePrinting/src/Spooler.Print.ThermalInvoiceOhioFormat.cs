/*
 * Prints an invoice in a fixed section layout. The shared invoice header lines are spooled first.
 * The order's lines are then sorted by print sequence and sorted into delivery, free-good and
 * pickup sections, plus delivered and returned subtotal sections. The formatted header, each
 * section in turn and the footer are printed last. Generate is the entry point: it builds an
 * instance holding the print info, order and payments, then calls Print, which does all the
 * bucketing and output.
 */
using System.Collections.Generic;
using sollevik.PricingLogic;
using MobileDatabase;
using System.Linq;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        private partial class ThermalInvoiceOhioFormat
        {
            private readonly Order _order;
            private readonly PrintInfo _printInfo;
            private readonly List<MobilePayment> _mobilePayments;
            private readonly FormattedHeaderContent _header;

            /// <summary>
            /// Spools the common header lines before any instance exists, so those lines always
            /// come ahead of everything Print writes, including the formatted header.
            /// </summary>
            static internal void Generate(PrintReport report, PrintInfo printInfo, Order order, List<MobilePayment> mobilePayments)
            {
                Spooler.SpoolInvoiceHeaderLines(printInfo, report, order.CompanyNid, order.ToCusNid);

                var formattedOrder = new ThermalInvoiceOhioFormat(printInfo, order, mobilePayments);
                formattedOrder.Print(report);
            }

            ThermalInvoiceOhioFormat(PrintInfo printInfo, Order order, List<MobilePayment> mobilePayments)
            {
                _printInfo = printInfo;
                _order = order;
                _mobilePayments = mobilePayments;
                // The formatted header is built once, from the same print info and order the
                // sections use, and is printed later by Print.
                _header = new FormattedHeaderContent(_printInfo, _order);
            }

            void Print(PrintReport report)
            {
                IInvoiceSection deliveryLines = new InvoiceBodySection(_printInfo, OrderLinePrintInfo.Affinity.Delivery);
                IInvoiceSection freeGoodLines = new InvoiceBodySection(_printInfo, OrderLinePrintInfo.Affinity.FreeGood);
                IInvoiceSection deliveredSubtotalLines = new SubtotalOfGoods(_order, _printInfo, SubtotalOfGoods.eDisposition.Delivered);
                IInvoiceSection pickupLines = new InvoiceBodySection(_printInfo, OrderLinePrintInfo.Affinity.Pickup);
                IInvoiceSection returnSubtotalLines = new SubtotalOfGoods(_order, _printInfo, SubtotalOfGoods.eDisposition.Returned);

                // Entries are walked in ascending PrintSequence, and OrderLineIndex indexes
                // straight into _order.OrderLines, so every entry must point at an existing line.
                // The sort order only decides the order of lines within each section.
                foreach (var info in _printInfo.OrderLinePrintSequence.OrderBy(x => x.PrintSequence))
                {
                    var line = _order.OrderLines[info.OrderLineIndex];
                    // Lines whose ItemNid is 0 are skipped, so they reach no section and no
                    // subtotal.
                    if (line.ItemNid == 0)
                    {
                        continue;
                    }
                    switch (info.Disposition)
                    {
                        case OrderLinePrintInfo.Affinity.Delivery:
                            deliveryLines.Add(line);
                            // Delivered and free-good lines both feed the delivered subtotal, and
                            // pickups feed the returned subtotal. Any other disposition is dropped
                            // by the default case.
                            deliveredSubtotalLines.Add(line);
                            continue;
                        case OrderLinePrintInfo.Affinity.FreeGood:
                            freeGoodLines.Add(line);
                            deliveredSubtotalLines.Add(line);
                            continue;
                        case OrderLinePrintInfo.Affinity.Pickup:
                            pickupLines.Add(line);
                            returnSubtotalLines.Add(line);
                            continue;
                        default:
                            continue;
                    }
                }

                // Output starts only after every line has been collected, and the section order is
                // fixed. For example, a pickup with sequence 1 still prints after all deliveries.
                _header.Print(report);
                deliveryLines.Print(report);
                freeGoodLines.Print(report);
                deliveredSubtotalLines.Print(report);
                pickupLines.Print(report);
                returnSubtotalLines.Print(report);

                PrintFooter(report);
            }
        }
    }
}
