using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;

namespace MobileDatabase {
    public static class DeliveryActions {
        public static void VoidDelivery(MobileCache mobileCache, Order invoice, string voidReason, int voidReasonNid, int voidedByNid, bool isSolroRio) {
            // Only a non-final, non-void order that is not on Eo-mobile takes this early exit. It
            // is removed from upload and logged, and none of the void fields below are set on it.
            if (invoice.OrderType != eOrderType.DeliveryOfDownloadedOrder && !isSolroRio && invoice.OrderType != eOrderType.VoidOrder) {
                //                          If it's an offtruck, then for now we don't want to upload this voided off-truck to Eo.Server via Mobile.Server
                //                            this is because we really don't know what we would do on the Eo.Server end - Nothing can be adjusted - allowing this would
                //               potentially cause confusion on the customers 
                //                            Also, we don't even want to save this offtruck order locally - we just won't do it (the unsaved offtruck are still in memory and will go away when the user closes the screen       
                //                            Finally at this point we are only removing (1) the Order from Upload and (2) the CusAppliesOrder From Upload and adding 1 Session Log Entry for the Void!
                //                          But finally, also, in addition the 4.1 Mobile.Server did not even have logic to accept void 'offtrucks'!  It slightly merged the orderline quantities remaining
                //                            with the existing van inventory - and therefore it may not be feasible the populate the VoidOrder table from that - therefore we will not attempt to do that

                mobileCache.MobileUpload.RemoveOrder(invoice.OrderNumber);
                mobileCache.MobileUpload.RemoveCusPaymentAppliesForOrder(invoice.OrderNumber);

                // One session log entry is the only local record of voiding an order that was not
                // final.
                SessionLog.AddSessionLogEntry(mobileCache, invoice.ToCusNid, invoice.OrderNumber, eoLocale.GetText("Voided off-truck order"), "", null, null, voidedByNid);

                return;
            }

            // The caller's employee becomes the driver, and for off-truck orders also the
            // salesperson, so the void is credited to that employee.
            invoice.HeldStatus = false;
            invoice.DrvEmpNid = voidedByNid;

            if (invoice.IsOffTruck) {
                invoice.SlsEmpNid = voidedByNid;
            }

            invoice.IsVoided = true;
            invoice.VoidedByNid = voidedByNid;
            invoice.VoidedDate = DateTime.Now;
            invoice.VoidReason = voidReason;
            // SkipReason is set to the void reason as well, and UnvoidDelivery clears both
            // together.
            invoice.SkipReason = voidReason;
            invoice.VoidReasonNid = voidReasonNid;
            invoice.OrderType = eOrderType.VoidOrder;

            //
            //We need to recompute costs, so call Order.Recompute(), but we need to set QtyShipped to 0 in all the OrderLines.  However, this normally happens with database triggers
            //  as a result of voiding a delivery, and we don't want to break things in the trigger.
            //
            if (isSolroRio) {
                // On Eo-mobile, saving the order does the quantity and cost handling itself, so
                // the lines are not zeroed here.
                mobileCache.SaveOrderAndUpdateRetailPrices(invoice, bHolding: false);
            }
            else {
                // QtyShipped is copied into QtyShippedWhenVoided before it is zeroed, so that
                // UnvoidDelivery can put the shipped quantities back. Swapping these two lines
                // would lose the shipped quantities.
                foreach (OrderLine orderLine in invoice.OrderLines) {
                    orderLine.QtyShippedWhenVoided = orderLine.QtyShipped;
                    orderLine.QtyShipped = 0;
                }
                // Recompute runs only after every line's QtyShipped is 0, so the voided order's
                // totals come out with nothing shipped.
                invoice.Recompute();
            }
            SessionLog.AddSessionLoggingForOrder(mobileCache, SessionLog.eSessionLoggingType.VoidOrder, invoice, invoice.ToCusNid);
        }

        public static void UnvoidDelivery(MobileCache mobileCache, Order invoice, int drvEmpNid, bool isSolroRio) {
            // Returns early when the order is not voided, so calling this twice has no effect
            // after the first call.
            if (!invoice.IsVoided) {
                //Already unvoided, do nothing
                return;
            }

            // Quantities are restored before any other field changes, while the lines still carry
            // the values saved at void time.
            ResetQtyShippedIfNeeded(invoice);

            invoice.HeldStatus = false;
            invoice.DrvEmpNid = drvEmpNid;

            if (invoice.IsOffTruck) {
                invoice.SlsEmpNid = drvEmpNid;
            }

            invoice.IsVoided = false;
            invoice.VoidedByNid = 0;
            invoice.VoidedDate = DateTime.MinValue;
            invoice.VoidReason = "";
            invoice.SkipReason = "";
            invoice.VoidReasonNid = 0;
            // Only a VoidOrder goes back to FinalOrder. Any other order type is left as it is.
            if (invoice.OrderType == eOrderType.VoidOrder) {
                invoice.OrderType = eOrderType.DeliveryOfDownloadedOrder;
            }

            if (isSolroRio) {
                mobileCache.SaveOrderAndUpdateRetailPrices(invoice, bHolding: false);
            }
            SessionLog.AddSessionLoggingForOrder(mobileCache, SessionLog.eSessionLoggingType.VoidOrder, invoice, invoice.ToCusNid);
        }

        private static void ResetQtyShippedIfNeeded(Order invoice) {
            //
            //If QtyShippedWhenVoided exists, we need to use it to set QtyShipped since that's how we determine what's been shipped
            //  Likewise, no QtyShipped should subtract from van inventory, which is what happens if we continue.
            //
            foreach (OrderLine orderLine in invoice.OrderLines) {
                // Every line is overwritten, even where QtyShippedWhenVoided was never set. On the
                // Eo-mobile void path that field is not filled here, so QtyShipped takes whatever
                // value the line already held in QtyShippedWhenVoided.
                orderLine.QtyShipped = orderLine.QtyShippedWhenVoided;
            }
        }

        //This implements the business rule as coded in 4.1 as of Feb 2016 - we will likely need to refine it for customers with multiple alt drivers and more complex scenarios
        public static int GetCustomersAlternateDriverNid(MobileCache mobileCache, int cusNid) {
            var customer = mobileCache.MobileDownload.Customer(cusNid);
            MobileDatabase.Download.CusEvents cusEvents = customer.GetEvents(mobileCache.MobileDownload);
            MobileDatabase.Download.CusEvent alternateEvent = cusEvents.CustomerEvents.FirstOrDefault(x => x.Task == eTask.AlternateDeliveryDriver);

            if (alternateEvent == null)
                return 0;

            return alternateEvent.EmpNid;
        }

        /// <summary>
        /// Off-schedule requests yield exactly one entry. Scheduled requests yield one entry per
        /// future delivery, then a final unassigned entry for tomorrow.
        /// </summary>
        public static IEnumerable<DriverDeliveryInfo> GetDriverDeliveryInfos(MobileCache mobileCache, int cusNid, bool isOffScheduleDelivery, bool isEnteringVendTicket) {
            return GetDriverDeliveryInfos(mobileCache, cusNid, isOffScheduleDelivery, isEnteringVendTicket, false);
        }

        public static IEnumerable<DriverDeliveryInfo> GetDriverDeliveryInfos(MobileCache mobileCache, int cusNid, bool isOffScheduleDelivery, bool isEnteringVendTicket, bool includeAlternateDrivers) {
            var customer = mobileCache.MobileDownload.Customer(cusNid);

            if (isOffScheduleDelivery) {
                if (isEnteringVendTicket) {
                    MobileDatabase.Download.CusEvent preferredDeliveryEvent;
                    // A Floater event is preferred. Failing that, the first Vending or ExtraVend
                    // event whose employee does full-service vending is used.
                    preferredDeliveryEvent = MobileCache.GetCustomerScheduledEvents(mobileCache, cusNid, eTask.Floater).FirstOrDefault();
                    if (preferredDeliveryEvent == null)
                        preferredDeliveryEvent = MobileCache.GetCustomerScheduledEvents(mobileCache, cusNid, eTask.VendingDriver, eTask.ExtraVend).FirstOrDefault(x => mobileCache.MobileDownload.Employee(x.EmpNid).DoesFullServiceVending);

                    DateTime nextOffDayScheduleDeliveryDate;
                    // GetNextScheduleDateAfter returning DateTime.MaxValue is treated as having no
                    // next date, so tomorrow is used. Its result is computed a second time in the
                    // else branch.
                    if (preferredDeliveryEvent == null || preferredDeliveryEvent.GetNextScheduleDateAfter(DateTime.Today) == DateTime.MaxValue)
                        // If there's no preferred off-schedule event for this customer, we want to offer tomorrow, since that will be the earliest off-schedule delivery that'll show up on the mobile's driver schedule
                        nextOffDayScheduleDeliveryDate = DateTime.Today.AddDays(1);
                    else
                        nextOffDayScheduleDeliveryDate = preferredDeliveryEvent.GetNextScheduleDateAfter(DateTime.Today);

                    // The driver is 0 (unassigned) when no preferred event was found, but the date
                    // is still tomorrow.
                    int alternateDriverNid = preferredDeliveryEvent == null ? 0 : preferredDeliveryEvent.EmpNid;

                    yield return new DriverDeliveryInfo {
                        DriverEmpNid = alternateDriverNid,
                        DeliveryDate = nextOffDayScheduleDeliveryDate,
                        IsOffSchedule = true
                    };
                }
                else {
                    int defaultOffDayDeliveryDriverNid = mobileCache.MobileDownload.HandheldRecord.DefaultOffDayDeliveryDriverNid;
                    int alternateDriverNid = GetCustomersAlternateDriverNid(mobileCache, cusNid);

                    // The customer's alternate driver wins over the handheld default off-day
                    // driver.
                    if (alternateDriverNid != 0) {
                        yield return new DriverDeliveryInfo {
                            DriverEmpNid = alternateDriverNid,
                            DeliveryDate = DateTime.Today.AddDays(1).Date,
                            IsOffSchedule = true
                        };
                    }
                    else if (defaultOffDayDeliveryDriverNid != 0) {
                        var warehouse = mobileCache.MobileDownload.Warehouse(customer.WhseNid);
                        // Only the handheld default (line 146) is checked for 0 before this point.
                        // The warehouse's own driver is what gets passed here and returned below.
                        DateTime? nextWarehouseDeliveryDate = NoSellDaysBlob.GetDefaultWarehouseOffScheduleNextDelivery(warehouse.NoSellDaysBlob, warehouse.DefaultOffDayDeliveryDriverNid);

                        // With no warehouse next date, the handheld default driver is offered for
                        // tomorrow.
                        if (!nextWarehouseDeliveryDate.HasValue) {
                            yield return new DriverDeliveryInfo {
                                DriverEmpNid = defaultOffDayDeliveryDriverNid,
                                DeliveryDate = DateTime.Today.AddDays(1).Date,
                                IsOffSchedule = true
                            };
                        }
                        else {
                            yield return new DriverDeliveryInfo {
                                DriverEmpNid = warehouse.DefaultOffDayDeliveryDriverNid.Value,
                                DeliveryDate = nextWarehouseDeliveryDate.Value,
                                IsOffSchedule = true
                            };
                        }
                    }
                    else {
                        yield return new DriverDeliveryInfo {
                            DriverEmpNid = 0,
                            DeliveryDate = DateTime.Today.AddDays(1).Date,
                            IsOffSchedule = true
                        };
                    }
                }
            }
            else {
                // The schedule starts today and is built with argument 1. Only the first date of
                // each future delivery is used below.
                CusFutureDeliverySchedule futureDeliverySchedule = new CusFutureDeliverySchedule(mobileCache, customer, DateTime.Today, 1, isVendingEvent: isEnteringVendTicket, includeAlternateDrivers: includeAlternateDrivers);

                if (futureDeliverySchedule.HasFutureDeliveries) {
                    foreach (CusFutureDeliverySchedule.OneFutureDelivery oneFutureDelivery in futureDeliverySchedule.FutureDeliveries) {
                        int empNid = oneFutureDelivery.DriverEmpNid;
                        DateTime futureDate = (DateTime)oneFutureDelivery.DeliveryDates.GetValue(0);

                        yield return new DriverDeliveryInfo {
                            DriverEmpNid = empNid,
                            DeliveryDate = futureDate,
                            IsOffSchedule = false
                        };
                    }
                }

                // This unassigned entry for tomorrow is always yielded last, even when future
                // deliveries exist.
                yield return new DriverDeliveryInfo {
                    DriverEmpNid = 0,
                    DeliveryDate = DateTime.Today.AddDays(1).Date,
                    IsOffSchedule = false
                };
            }
        }

        public static IEnumerable<DriverTypeInfo> GetPotentialDrivers(MobileCache mobileCache, MobileDatabase.Download.Customer customer, bool isEnteringVendTicket) {
            return GetPotentialDrivers(mobileCache, customer, isEnteringVendTicket, false);
        }

        /// <summary>
        /// Entries come out in this order: alternate, warehouse, main, the remaining
        /// future-delivery drivers, then Unassigned with EmpNid 0. A vend ticket skips the first
        /// three.
        /// </summary>
        public static IEnumerable<DriverTypeInfo> GetPotentialDrivers(MobileCache mobileCache, MobileDatabase.Download.Customer customer, bool isEnteringVendTicket, bool includeAlternateDrivers) {
            //
            // 1- customer can have multiple Alternate events - so let's return this driver as well
            // 2- don't just return the default driver - there might be other drivers in the Future Delivery schedule that we need to return
            //
            sollevik.HashSet<int> returnedDrivers = new sollevik.HashSet<int>();

            CusFutureDeliverySchedule futureDeliverySchedule = new CusFutureDeliverySchedule(mobileCache, customer, DateTime.Today, 1, isVendingEvent: isEnteringVendTicket, includeAlternateDrivers: includeAlternateDrivers);

            if (!isEnteringVendTicket) {
                int alternateDriverNid = GetCustomersAlternateDriverNid(mobileCache, customer.RecNid);

                if (alternateDriverNid != 0) {
                    returnedDrivers.Add(alternateDriverNid);
                    yield return new DriverTypeInfo {
                        EmpNid = alternateDriverNid,
                        DriverType = DriverTypeInfo.eDriverType.Alternate
                    };
                }

                var mobileDownload = mobileCache.MobileDownload;
                var warehouse = mobileDownload.Warehouse(customer.WhseNid);
                // The warehouse driver wins when it is set. Otherwise the handheld default is
                // used, and 0 means neither is set, so no entry is added.
                int warehouseDriverNid = warehouse.DefaultOffDayDeliveryDriverNid ?? mobileDownload.HandheldRecord.DefaultOffDayDeliveryDriverNid;

                if (warehouseDriverNid != 0) {
                    returnedDrivers.Add(warehouseDriverNid);
                    yield return new DriverTypeInfo {
                        EmpNid = warehouseDriverNid,
                        DriverType = DriverTypeInfo.eDriverType.Warehouse
                    };
                }

                var customerDefaultDriverOneFutureDelivery = futureDeliverySchedule.GetCustomerDefaultDriver();

                if (customerDefaultDriverOneFutureDelivery != null) {
                    // The Main entry is yielded without checking the set, so Main can repeat a
                    // driver already returned as Alternate or Warehouse.
                    returnedDrivers.Add(customerDefaultDriverOneFutureDelivery.DriverEmpNid);

                    yield return new DriverTypeInfo() {
                        EmpNid = customerDefaultDriverOneFutureDelivery.DriverEmpNid,
                        DriverType = DriverTypeInfo.eDriverType.Main
                    };
                }
            }

            if (futureDeliverySchedule.HasFutureDeliveries) {
                foreach (CusFutureDeliverySchedule.OneFutureDelivery oneFutureDelivery in futureDeliverySchedule.FutureDeliveries) {
                    if (returnedDrivers.Add(oneFutureDelivery.DriverEmpNid))
                        yield return new DriverTypeInfo {
                            EmpNid = oneFutureDelivery.DriverEmpNid,
                            DriverType = DriverTypeInfo.eDriverType.FutureDelivery
                        };
                }
            }

            yield return new DriverTypeInfo() {
                EmpNid = 0,
                DriverType = DriverTypeInfo.eDriverType.Unassigned
            };
        }

        public class DriverDeliveryInfo {
            public int DriverEmpNid { get; set; }

            public DateTime DeliveryDate { get; set; }

            public bool IsOffSchedule { get; set; }

            /// <summary>
            /// Two entries are equal only when driver, date and the off-schedule flag all match.
            /// GetHashCode combines the same three fields, so equal entries always hash alike.
            /// </summary>
            public override bool Equals(object obj) {
                var item = obj as DriverDeliveryInfo;

                if (item == null) {
                    return false;
                }
                if (DriverEmpNid != item.DriverEmpNid) {
                    return false;
                }
                if (DeliveryDate != item.DeliveryDate) {
                    return false;
                }
                if (IsOffSchedule != item.IsOffSchedule) {
                    return false;
                }

                return true;
            }

            public override int GetHashCode() {
                var hashCode = 479857218;
                hashCode = hashCode * -1521134295 + DriverEmpNid.GetHashCode();
                hashCode = hashCode * -1521134295 + DeliveryDate.GetHashCode();
                hashCode = hashCode * -1521134295 + IsOffSchedule.GetHashCode();
                return hashCode;
            }

        }

        public class DriverTypeInfo {
            /// <summary>
            /// The labels are looked up once, when the class is first used, so a later change of
            /// locale does not change them.
            /// </summary>
            private static readonly string _mainDriverText = eoLocale.GetText("[Main driver]");
            private static readonly string _alternateText = eoLocale.GetText("[Alternate]");
            private static readonly string _warehouseText = eoLocale.GetText("[Warehouse]");
            private static readonly string _leaveUnassignedText = eoLocale.GetText("Leave driver unassigned");

            public int EmpNid { get; set; }

            public eDriverType DriverType { get; set; }

            public string DriverTypeText {
                get {
                    switch (DriverType) {
                        case eDriverType.Alternate:
                            return _alternateText;
                        case eDriverType.Main:
                            return _mainDriverText;
                        case eDriverType.Warehouse:
                            return _warehouseText;
                        case eDriverType.Unassigned:
                            return _leaveUnassignedText;
                        default:
                            // FutureDelivery has no label and shows as an empty string.
                            return string.Empty;
                    }
                }
            }

            public enum eDriverType {
                Main,
                Alternate,
                Warehouse,
                Unassigned,
                FutureDelivery
            }
        }
    }
}
