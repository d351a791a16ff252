/*
 * Works out a customer's upcoming delivery dates from the customer's scheduled events.
 * LoadSchedule, run by every constructor, picks the events that count as deliveries for the
 * requested mode and asks each for successive schedule dates after the start date. It skips the
 * warehouse's no-sell days and stores one OneFutureDelivery per qualifying driver event. The query
 * methods then read the stored FutureDeliveries to find the earliest date or the customer's
 * default driver, while DriverIsScheduledForGivenDate rereads the events directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using MobileDatabase.Download;

namespace MobileDatabase
{
    /// <summary>
    /// Deals with any future date delivery events (i.e. deliveries/vending that happen based on an events scheme or
    /// regular time intervals
    /// </summary>
    public class CusFutureDeliverySchedule
    {
        /// <summary>
        /// Set once in LoadSchedule and never null afterwards; entries keep event order unless only
        /// one date per event was requested.
        /// </summary>
        public OneFutureDelivery[] FutureDeliveries { get; private set; }

        public bool HasFutureDeliveries { get { return FutureDeliveries != null && FutureDeliveries.Length > 0; } }
        public OneFutureDelivery[] FutureDeliveriesForCustomer { get { return FutureDeliveries; } }

        /// <summary>
        /// Finds the next numberOfFutureDeliveriesDesired delivery dates (not including past deliveries)
        /// This function scans all the customer events to find if any events are scheduled for delivery
        /// </summary>
        /// <param name="numberOfFutureDeliveriesDesired">Returns at most this number of future delivery dates (can return less)</param>
        public CusFutureDeliverySchedule( MobileCache mobileCache, Customer cus, DateTime afterThisDate, int numberOfFutureDeliveriesDesired )
        {
            LoadSchedule( mobileCache, cus, afterThisDate, numberOfFutureDeliveriesDesired, false, false );
        }

        public CusFutureDeliverySchedule( MobileCache mobileCache, Customer cus, DateTime afterThisDate, int numberOfFutureDeliveriesDesired, bool isVendingEvent)
        {
            LoadSchedule(mobileCache, cus, afterThisDate, numberOfFutureDeliveriesDesired, isVendingEvent, false);
        }

        public CusFutureDeliverySchedule(MobileCache mobileCache, Customer cus, DateTime afterThisDate, int numberOfFutureDeliveriesDesired, bool isVendingEvent, bool includeAlternateDrivers)
        {
            LoadSchedule(mobileCache, cus, afterThisDate, numberOfFutureDeliveriesDesired, isVendingEvent, includeAlternateDrivers);
        }

        private void LoadSchedule( MobileCache mobileCache, Customer cus, DateTime afterThisDate, int numberOfFutureDeliveriesDesired, bool isVendingEvent, bool includeAlternateDrivers )
        {
            var useSellDaysForDeliveries = mobileCache.MobileDownload.HandheldRecord.UseSellDaysForDeliveries;
            var considerOffTruckInDeliverySchedule = mobileCache.MobileDownload.HandheldRecord.ConsiderOffTruckInDeliverySchedule;

            var allCusEvents = cus.GetEvents( mobileCache.MobileDownload );
            var cusEvents = allCusEvents.CustomerEvents;

            var futureDeliveries = new List<OneFutureDelivery>();

            sollevik.HashSet<DateTime> cusNoSellDays = null;
            if(useSellDaysForDeliveries)
            {
                var whse = mobileCache.MobileDownload.Warehouse(cus.WhseNid);
                var nsd = NoSellDaysBlob.GetNoSellDays( whse.NoSellDaysBlob );
                // Only no-sell days strictly after the start date are kept. The set stays null
                // when sell days are not used, which turns off the skip in the loop below.
                cusNoSellDays = sollevik.IEnumerableExtensions.ToHashSet( nsd.Where( x => x > afterThisDate ) );
            }

            // When the customer has any vending driver event, vending mode uses only those events.
            // Otherwise it falls back to delivery, alternate driver and inspection events whose
            // employee does full service vending.
            var hasVendingEvent = cusEvents.Any(x => x.Task == sollevik.eTask.VendingDriver);

            foreach(var cusEvent in cusEvents)
            {
                var isValidEvent = false;
                if(isVendingEvent && hasVendingEvent != false)
                {
                    isValidEvent = cusEvent.Task == sollevik.eTask.VendingDriver;
                }
                else if( isVendingEvent )
                {
                    isValidEvent = ( cusEvent.Task == sollevik.eTask.DeliverPresoldOrder || cusEvent.Task == sollevik.eTask.AlternateDeliveryDriver || cusEvent.Task == sollevik.eTask.Inspection) && mobileCache.MobileDownload.Employee(cusEvent.EmpNid).DoesFullServiceVending;
                }
                else
                {
                    // Outside vending mode, presold delivery events always count. Alternate driver
                    // events count only when asked for, and inspection events only when the
                    // handheld setting includes off-truck deliveries.
                    isValidEvent = 
                        cusEvent.Task == sollevik.eTask.DeliverPresoldOrder || 
                        ( includeAlternateDrivers && cusEvent.Task == sollevik.eTask.AlternateDeliveryDriver ) ||
                        ( considerOffTruckInDeliverySchedule && cusEvent.Task == sollevik.eTask.Inspection );
                }

                if(isValidEvent)
                {
                    var eventDrivNid = cusEvent.EmpNid;
                    // Events with no employee are skipped.
                    if( eventDrivNid != 0 )
                    {
                        var fds = new List<DateTime>();
                        DateTime dtBeginFromCalc = afterThisDate; // Go from the date they picked

                        // Each pass asks the event for its next date after the last one found, so
                        // the dates climb; DateTime.MaxValue means the event has no more dates.
                        for( var ctr = 0; ctr < numberOfFutureDeliveriesDesired; ctr++ )
                        {
                            var dtNext = cusEvent.GetNextScheduleDateAfter( dtBeginFromCalc );

                            // No more schedule dates:
                            if( dtNext.CompareTo( DateTime.MaxValue ) == 0 )
                            {
                                break;
                            }
                            else if( cusNoSellDays != null && cusNoSellDays.Contains( dtNext ) )
                                ctr--; // Don't count this one
                            else
                                fds.Add( dtNext );

                            dtBeginFromCalc = dtNext; // Next time grab the date next to the last date found
                        }

                        // Events with no upcoming date add nothing, so every stored entry has at
                        // least one date, which the first-date lookups below rely on.
                        if( fds.Count > 0 )
                        {
                            futureDeliveries.Add(new OneFutureDelivery( eventDrivNid, fds, cus.DriverNid ) );
                        }
                    }
                }
            }

            // Entries are sorted by first date only when a single date per event was asked for.
            if( numberOfFutureDeliveriesDesired == 1 )
            {
                futureDeliveries.Sort( sortFutureDeliveriesByDate );
            }

            FutureDeliveries = futureDeliveries.ToArray();
        }

        /// <summary>
        /// Compares entries by their first date. On the same calendar day with two different
        /// drivers, exactly one of whom is the customer's main driver, the main driver sorts first
        /// regardless of time; otherwise the full date and time decide. Example: a 9:00 alternate
        /// driver and a 14:00 main driver on one day put the main driver first.
        /// </summary>
        public int sortFutureDeliveriesByDate(OneFutureDelivery d1, OneFutureDelivery d2)
        {
            var equalDatesBetween2Driver =  d1.DeliveryDates[0].Date == d2.DeliveryDates[0].Date;
            // If we have two drivers deliver on the smae day, the sorting should be based on the MainDriver
            if( equalDatesBetween2Driver)
            {
                if ( d1.DriverEmpNid != d2.DriverEmpNid)
                {
                    if(d1.IsMainDriver && !d2.IsMainDriver || !d1.IsMainDriver && d2.IsMainDriver)
                    {
                        if(d1.IsMainDriver)
                        {
                            return -1;
                        }
                        return 1;
                    }
                }

                return DateTime.Compare(d1.DeliveryDates[0] , d2.DeliveryDates[0]);
            }
            else
            {
                return DateTime.Compare(d1.DeliveryDates[0], d2.DeliveryDates[0]);
            }
        }

        /// <summary>
        /// Reads the customer's events directly rather than the stored schedule. It counts only
        /// presold delivery and inspection events for that driver whose schedule includes the date;
        /// alternate driver events and the handheld settings play no part.
        /// </summary>
        public bool DriverIsScheduledForGivenDate( MobileCache mobileCache, Customer cus, int driverNid, DateTime dt )
        {
            var cusEvents = cus.GetEvents( mobileCache.MobileDownload );
            var cusEvents2 = cusEvents.CustomerEvents;
            foreach( var evt in cusEvents2 )
            {
                if( evt.Task == sollevik.eTask.DeliverPresoldOrder || evt.Task == sollevik.eTask.Inspection )
                {
                    if( evt.EmpNid != 0 && evt.EmpNid == driverNid && evt.IsScheduled( dt ) )
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns DateTime.MaxValue when there is no upcoming delivery.
        /// </summary>
        public DateTime GetEarliestNextDeliveryDate()
        {
            var fd = GetEarliestFutureDelivery();
            if( fd == null )
                return DateTime.MaxValue;

            return fd.DeliveryDates[ 0 ];
        }

        public OneFutureDelivery GetCustomerDefaultDriver()
        {
            if( false == HasFutureDeliveries )
                return null;

            // The first entry whose driver is the customer's own driver, or null when there is
            // none.
            return FutureDeliveries.Where( x => x.IsMainDriver ).FirstOrDefault();
        }

        public OneFutureDelivery GetEarliestFutureDelivery()
        {
            if( false == HasFutureDeliveries )
                return null;

            // Find the earliest
            int idxEarliest = -1;
            int ctr = -1;
            var dEarliest = DateTime.MaxValue;
            foreach( var id in FutureDeliveries )
            {
                ctr++;
                var dToUse = id.DeliveryDates[ 0 ];
                // The strict comparison keeps the earlier entry on a tie.
                if( dEarliest.CompareTo( dToUse ) > 0 )
                {
                    idxEarliest = ctr;
                    dEarliest = dToUse;
                }
            }

            if( idxEarliest == -1 )
                return null;

            return FutureDeliveries[ idxEarliest ];
        }

        public class OneFutureDelivery
        {
            public bool IsMainDriver { get; private set; }
            public int DriverEmpNid { get; private set; }
            public DateTime[] DeliveryDates { get; private set; }

            /// <summary>
            /// The entry is the main driver's when its driver matches the customer's default
            /// driver.
            /// </summary>
            internal OneFutureDelivery( int driverNid, List< DateTime > delDates, int cusDefaultDriverNid )
            {
                DriverEmpNid = driverNid;
                DeliveryDates = delDates.ToArray();
                IsMainDriver = driverNid == cusDefaultDriverNid;
            }
        }
    }
}
