/*
 * Turns an end-of-day report entry into a deferred print job. The entry's name, lowercased, picks
 * a spooling routine, and that routine is wrapped in a PrintRequestGenerator, so nothing is
 * spooled until the generator's function is called with a PrintInfo. Truck counts, the truck
 * worksheet and the strip transfer read their data up front and give no generator when there is
 * none. Truck levels and over/short reports are tagged with the OverShort password type, so
 * PrintRequestGenerator.GetGenerator withholds them from an employee who has not authenticated.
 * PrintLevels turns the entry's numeric Filter and Sort codes into TruckLevels options.
 */
using System;
using System.Linq;
using sollevik.PricingLogic;
using sollevik.VendLib;
using MobileDatabase;
using static MobileDatabase.Config;
using MobileDatabase.Download;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        public static partial class EndOfDayReports
        {
            /// <summary>
            /// Matching is case-insensitive because the name is lowercased and every case label is
            /// lowercase, so "Truck Levels" and "truck levels" both match. Most cases read
            /// mobileCache only inside the lambda, so they see the cache as it stands at print
            /// time.
            /// </summary>
            public static PrintRequestGenerator GetPrintRequestGenerator(
                ReportEntry reportEntry, 
                MobileCache mobileCache,
                int? loggedInEmpNid)
            {
                // if validation fails the report won't print and we'll return null;
                switch (reportEntry.ReportName.ToLower())
                {
                    case "non-service":
                        // A null password type means GetGenerator hands this function back without
                        // checking who is logged in.
                        return new PrintRequestGenerator(pi => SpoolNonServiceVisitReport(mobileCache, pi), loggedInEmpNid, null);
                    
                    case "orders":
                        return new PrintRequestGenerator(pi => SpoolOrdersRecapReport(mobileCache, pi), loggedInEmpNid, null);

                    case "surveys":
                        return new PrintRequestGenerator(pi => SpoolSurveysReport(mobileCache, pi), loggedInEmpNid, null);

                    case "payments":
                        return new PrintRequestGenerator(pi => SpoolPaymentsRecap(mobileCache, pi), loggedInEmpNid, null);

                    case "undelivered":
                        return new PrintRequestGenerator(pi => SpoolUndeliveredOrdersReport(mobileCache, pi), loggedInEmpNid, null);

                    case "truck counts":
                        return PrintTruckCounts(mobileCache, loggedInEmpNid);

                    case "truck worksheet":
                        return PrintWorksheet(mobileCache, loggedInEmpNid);

                    case "cash bags":
                        // The vend tickets are copied to an array when the lambda runs, not when
                        // the generator is built.
                        return new PrintRequestGenerator(pi => SpoolCashBags(mobileCache, pi, mobileCache.MobileUpload.VendTickets.ToArray()), loggedInEmpNid, null);

                    case "vend collections":
                        return new PrintRequestGenerator(pi => SpoolVendCollectionRecap(mobileCache, pi), loggedInEmpNid, null);

                    case "strip transfer":
                        return PrintStripTransfer(reportEntry, mobileCache, loggedInEmpNid);

                    case "truck levels":
                        // The two truck-level cases differ only in the single-line flag. Both need
                        // OverShort authentication before GetGenerator returns the function.
                        return new PrintRequestGenerator(pi => PrintLevels(pi: pi, re: reportEntry, useSingleLineFormat: false, mobileCache: mobileCache), loggedInEmpNid, ePasswordType.OverShort);

                    case "truck levels 1-line":
                        return new PrintRequestGenerator(pi => PrintLevels(pi: pi, re: reportEntry, useSingleLineFormat: true, mobileCache: mobileCache), loggedInEmpNid, ePasswordType.OverShort);

                    case "o/s report":
                        return new PrintRequestGenerator(pi => PrintOverShortReport(pi, reportEntry, false, mobileCache), loggedInEmpNid, ePasswordType.OverShort);

                    case "o/s report 1-line":
                        return new PrintRequestGenerator(pi => PrintOverShortReport(pi, reportEntry, true, mobileCache), loggedInEmpNid, ePasswordType.OverShort);

                    case "returns and adjustments":
                        return new PrintRequestGenerator(delegate(PrintInfo pi)
                        {
                            // Combines this upload's orders that are not voided with the delivered
                            // orders of every prior upload. Each order is then fetched by order
                            // number, and only return or adjustment lines are kept.
                            var deliverableOrders = mobileCache.MobileUpload.Orders;
                            var unUploadedOrders = deliverableOrders.Where(orderBlob => !orderBlob.IsVoided);
                            var uploadedOrders = mobileCache.PriorMobileUploads.SelectMany(upload => upload.Orders.Where(orderBlob => orderBlob.IsDelivered));
                            var allOrders = unUploadedOrders.Concat(uploadedOrders);

                            // ToArray fetches every order from the cache once, before the lines
                            // are flattened.
                            var allReturnAndAdjustmentOrders = allOrders.Select(orderBlob => mobileCache.GetMobileOrder(orderBlob.OrderNumber)).ToArray();
                            var allOrderLines = allReturnAndAdjustmentOrders.SelectMany(order => order.OrderLines);

                            var allReturnAndAdjustmentOrderLines = allOrderLines.Where(orderLine => orderLine.IsReturnOrAdjustment()).ToArray();

                            return Spooler.SpoolReturnAndAdjustmentReasons(pi, allReturnAndAdjustmentOrderLines);

                        }, loggedInEmpNid, null);

                    case "stop sequence":
                        return new PrintRequestGenerator(pi => SpoolStopSequenceReport(mobileCache, pi), loggedInEmpNid, null);
                }

                // Any name not listed above falls through to here.
                return null;
            }

            /// <summary>
            /// The truck count is read when the generator is built, and the lambda keeps that
            /// object. A count that replaces MobileUpload.TruckCount later is not picked up by this
            /// generator. With no count there is no generator.
            /// </summary>
            private static PrintRequestGenerator PrintTruckCounts(MobileCache mobileCache, int? loggedInEmpNid)
            {
                TruckCount currentTruckCount = null;
                bool haveCount = false;

                if (mobileCache.MobileUpload.HasTruckCount)
                {
                    haveCount = true;
                    currentTruckCount = mobileCache.MobileUpload.TruckCount;
                }

                if (!haveCount)
                {
                    return null;
                }

                return new PrintRequestGenerator(
                    pi => SpoolCurrentCounts(pi, currentTruckCount, false),
                    loggedInEmpNid,
                    null);
            }

            /// <summary>
            /// Works the same way as PrintTruckCounts: the count is taken now, and the result is
            /// null when the upload has none.
            /// </summary>
            private static PrintRequestGenerator PrintWorksheet(MobileCache mobileCache, int? loggedInEmpNid)
            {
                TruckCount currentTruckCount = null;
                bool haveCount = false;

                if (mobileCache.MobileUpload.HasTruckCount)
                {
                    haveCount = true;
                    currentTruckCount = mobileCache.MobileUpload.TruckCount;
                }

                if (!haveCount)
                {
                    return null;
                }

                return new PrintRequestGenerator(
                    pi => SpoolCountWorksheet(mobileCache, pi, currentTruckCount),
                    loggedInEmpNid,
                    null);
            }

            /// <summary>
            /// The loop stops at the first StripTruck ticket, so only that one is printed. Its last
            /// argument is true for any Sort value except -1.
            /// </summary>
            private static PrintRequestGenerator PrintStripTransfer(ReportEntry re, MobileCache mobileCache, int? loggedInEmpNid)
            {
                // find the strip transfer ticket
                ItemTransfer currentTransfer = null;
                bool haveTransfer = false;
                foreach (var itemTransfer in mobileCache.MobileUpload.ItemTransfers)
                {
                    if (itemTransfer.TransferTicketType == ItemTransfer.eTransferTicketType.StripTruck)
                    {
                        haveTransfer = true;
                        currentTransfer = itemTransfer;
                        break;
                    }
                }

                if (!haveTransfer)
                {
                    return null;
                }

                return new PrintRequestGenerator(
                    pi => SpoolReceipt(
                        mobileCache,
                        pi,
                        currentTransfer,
                        eMobileInventoryOperation.Strip,
                        re.Sort != -1),
                    loggedInEmpNid,
                    null);
            }

            private static PrintRequest PrintLevels(
                PrintInfo pi,
                ReportEntry re,
                bool useSingleLineFormat,
                MobileCache mobileCache)
            {
                // Filter 0 gives BelowStockUpLevel, 1 gives AllWithLevels, 2 gives
                // AboveStockUpLevel, and any other value gives Default.
                var filter = re.Filter == 0 ? TruckLevels.eFilter.BelowStockUpLevel : (re.Filter == 1 ? TruckLevels.eFilter.AllWithLevels : (re.Filter == 2 ? TruckLevels.eFilter.AboveStockUpLevel : TruckLevels.eFilter.Default));
                // Sort 0 to 3 map to Category, ItemRecName, ItemNid and ItemNumber. Anything else,
                // such as -1 or 4, gives None.
                var sort = re.Sort == 0 ? TruckLevels.eSort.Category : (re.Sort == 1 ? TruckLevels.eSort.ItemRecName : (re.Sort == 2 ? TruckLevels.eSort.ItemNid : (re.Sort == 3 ? TruckLevels.eSort.ItemNumber : TruckLevels.eSort.None)));
                var trkNid = mobileCache.MobileDownload.HandheldRecord.TrkNid;
                var tL = new TruckLevels(mobileCache, mobileCache.OrderCalculatorCache);
                // Only the None sort goes to the by-category layout. Every other sort goes to the
                // as-displayed layout, and the sort value is passed to both.
                if (sort == TruckLevels.eSort.None)
                {
                    return SpoolInventoryLevelsByCategory(trkNid, pi, tL, filter, sort, useSingleLineFormat);
                }
                else
                {
                    return SpoolInventoryLevelsAsDisplayed(trkNid, pi, tL, filter, sort, useSingleLineFormat);
                }
            }
        }
    }
}
