using System;
using System.Collections.Generic;
using System.Linq;

using sollevik;
using MobileDatabase.Download;

namespace MobileDatabase.Download
{
    /// <summary>
    /// This class will return a list of Customers for the day that we can now
    /// do a daily-download.
    /// </summary>
    public class TodoEntries
    {
        private readonly ShortDate _date;
        private readonly bool _askingForToday;
        /// <summary>
        /// Deliveries grouped by ToCusNid; a customer with no deliveries gets an empty sequence
        /// from the lookup rather than an error.
        /// </summary>
        private readonly ILookup<int, OrderBlob> _downloadedDeliveriesByCusNid;
        /// <summary>
        /// Entries keyed by customer nid: the day's stops, plus any entry added later by
        /// GetTodoEntryForCustomer.
        /// </summary>
        private readonly RecNidArray<TodoEntry> _todoEntriesByCusNid;
        private readonly TodoEntry[] _todoEntriesForToday;
        private readonly Dictionary<int, int> _sequences;
        /// <summary>
        /// True only when the route employee does full-service vending and the handheld lets vend
        /// drivers not scheduled for vending enter vend tickets.
        /// </summary>
        private readonly bool _iDoFullServiceVendingForVendMachinesNotAssignedToMe;
        private readonly bool _driverFlag;
        private readonly bool _presellerFlag;
        private readonly bool _doesFullServiceVending;
        private readonly int _routeEmpNid;
        private readonly bool _vendDriversNotScheduledForVendingMayEnterVendTickets;
        private readonly bool _driversSeeDeliveriesOnly;

        public ShortDate Date
        {
            get { return _date; }
        }

        public TodoEntry[] TodoEntriesForToday
        {
            get
            {
                return _todoEntriesForToday;
            }
        }

        internal TodoEntries(MobileCache mobileCache, ShortDate date)
        {
            _date = date;
            _sequences = mobileCache.MobileDownload.GetCustomerSequences(date);
            HandheldRecord handheldRecord = mobileCache.MobileDownload.HandheldRecord;
            _routeEmpNid = handheldRecord.RouteEmpNid;
            _vendDriversNotScheduledForVendingMayEnterVendTickets = handheldRecord.VendDriversNotScheduledForVendingMayEnterVendTickets;
            _driversSeeDeliveriesOnly = handheldRecord.DriversSeeDeliveriesOnly;
            Employee routeEmployee = mobileCache.MobileDownload.Employee(handheldRecord.RouteEmpNid);
            _driverFlag = routeEmployee.DriverFlag;
            _presellerFlag = routeEmployee.PresellerFlag;
            _doesFullServiceVending = routeEmployee.DoesFullServiceVending;
            // Asking for today widens the delivery filter below: today takes every delivery
            // shipped on or before the date, and any other date takes only deliveries shipped on
            // exactly that date. For example, asking for today picks up a delivery shipped
            // yesterday, while asking for tomorrow does not.
            _askingForToday = (date == ShortDate.Today);
            OrderBlob[] downloadedDeliveries = mobileCache.DownloadedDeliveries;
            _downloadedDeliveriesByCusNid
                    = downloadedDeliveries.Where(
                                                    x => ((!_askingForToday)
                                                            && (x.ShippedDate == date)) ||
                                                        (_askingForToday)
                                                            && (x.ShippedDate <= date)
                                                )
                                          .ToLookup(x => x.ToCusNid);
            _iDoFullServiceVendingForVendMachinesNotAssignedToMe =
                (_doesFullServiceVending && _vendDriversNotScheduledForVendingMayEnterVendTickets);

            var customers = mobileCache.MobileDownload.AllCustomers;

            _todoEntriesByCusNid = new RecNidArray<TodoEntry>();
            List<TodoEntry> allCoopTdos = new List<TodoEntry>();

            foreach (Customer customer in customers)
            {
                TodoEntry td = GetTodoEntryCore(mobileCache, customer);

                // A stop the route is not meant to visit is kept aside only when it has stop
                // equipment, because vending scheduled for this employee can still add it below;
                // otherwise it is dropped.
                if (!td.GotoThisCustomer(_driversSeeDeliveriesOnly, _driverFlag, _presellerFlag))
                {
                    if (td.AllStopEquipNids.Any())
                        allCoopTdos.Add(td);
                    continue;
                }

                _todoEntriesByCusNid.Add(td);
            }

            // Both visited and set-aside entries receive the subset of their stop equipment that
            // VendHelper reports as scheduled for this route employee on the date.
            foreach (var entry in _todoEntriesByCusNid.Values.Concat(allCoopTdos))
            {
                var allStopEquipNids = entry.AllStopEquipNids;
                Func<int, bool> predicate =
                    equipNid => VendHelper.IsScheduledForMeOnThisDate(mobileCache, entry.Customer,
                                                                      equipNid, date, routeEmployee.RecNid);
                int[] todayEquips = allStopEquipNids.Where(predicate).ToArray();

                entry.AddVendMachinesScheduledTodayForMe(todayEquips);
            }

            // A set-aside entry joins the list only if its DoFullServiceVending is true after the
            // step above.
            foreach (var entry in allCoopTdos.Where(x => x.DoFullServiceVending ))
                _todoEntriesByCusNid.Add(entry);

            // The sorted array is a snapshot, so entries later added by GetTodoEntryForCustomer
            // reach the dictionary but not this array. Ties on Sequence fall back to customer
            // name, then customer key.
            _todoEntriesForToday
                = _todoEntriesByCusNid
                    .OrderBy(x => x.Sequence)
                    .ThenBy(x => x.Customer.RecName)
                    .ThenBy(x => x.Customer.RecKey)
                    .ToArray();
        }

        /// <summary>
        /// Return a td entry whether it is part of the my Todo's or not
        /// (i.e. do i need to go to this customer).
        /// </summary>
        /// <param name="mobileCache"></param>
        /// <param name="cusNid"></param>
        /// <returns></returns>
        public TodoEntry GetTodoEntryForCustomer(MobileCache mobileCache, int cusNid)
        {
            // A cached entry is returned as is, so repeated calls give the same instance.
            // Otherwise one is built, cached and returned, and it skips the constructor's
            // scheduled-equipment step.
            if (_todoEntriesByCusNid.Contains(cusNid))
                return _todoEntriesByCusNid[cusNid];

            Customer customer = mobileCache.MobileDownload.Customer(cusNid);
            TodoEntry td = GetTodoEntryCore(mobileCache, customer);

            _todoEntriesByCusNid.Add(td);

            return td;
        }

        /// <summary>
        /// Builds one customer's entry from deliveries, events and surveys for _date. A co-op
        /// customer gets only its stop equipment, and only when the employee does full-service
        /// vending; its deliveries, events and surveys are not read.
        /// </summary>
        private TodoEntry GetTodoEntryCore(MobileCache mobileCache, Customer customer)
        {
            bool considerOffTruck = mobileCache.MobileDownload.HandheldRecord.ConsiderOffTruckInDeliverySchedule;
            TodoEntry td = new TodoEntry(customer, _sequences);

            if (customer.IsCoop)
            {
                if (_doesFullServiceVending)
                    td.AllStopEquipNids.AddRange(mobileCache.UpdatableCustomerRecord.GetStopEquipNids(customer.RecNid));
                return td;
            }

            // Orders with ToEquipNid 0 are plain deliveries, and the rest are presell vending
            // orders. The equipment of those orders is recorded once each, so two orders for
            // machine 7 add 7 only once.
            foreach (OrderBlob ob in _downloadedDeliveriesByCusNid[customer.RecNid])
            {
                if (ob.ToEquipNid == 0)
                {
                    td.Deliveries.Add(ob);
                    continue;
                }
                td.PresellVendingOrders.Add(ob);

                if (!td.FullServiceVendingEquipNids.Contains(ob.ToEquipNid))
                    td.FullServiceVendingEquipNids.Add(ob.ToEquipNid);
            }

            List<CusEvent> custEvents = customer.GetEvents(mobileCache.MobileDownload).CustomerEvents;

            if (_doesFullServiceVending)
            { // get all Vendning machines for this Customer;
                td.AllVendingMachines.AddRange(mobileCache.GetVendingMachinesForCusNid(customer.RecNid));
                td.AllStopEquipNids.AddRange(mobileCache.UpdatableCustomerRecord.GetStopEquipNids(customer.RecNid));
            }

            // Only events of this route employee that are scheduled on _date set flags; each task
            // sets its own flag, and an event with another task sets none.
            foreach (CusEvent custEvent in custEvents)
            {
                // check if this event is one for me and today.
                if ((custEvent.EmpNid != _routeEmpNid)
                        || (!custEvent.IsScheduled(_date)))
                    continue;

                if (custEvent.Task == eTask.Presell)
                {
                    td.DoPresell = true;
                }
                else if (custEvent.Task == eTask.Merchandiser)
                {
                    td.DoMerchandiser = true;
                }
                else if (custEvent.Task == eTask.OffTruck)
                {
                    td.DoOffTruck = true;
                }
                else if (custEvent.Task == eTask.DeliverPresoldOrder)
                {
                    td.IsScheduledToDoDelivery = true;
                }

                // For every matching event, whatever its task, vending machines are marked for
                // service: all of the customer's machines when the event names no equipment,
                // otherwise only the named one. Machines whose skip dates include the date, and
                // machines already listed, are passed over.
                if (_doesFullServiceVending)
                {
                    foreach (Equipment equip in td.AllVendingMachines)
                    {
                        if ((custEvent.EquipNid != null) && (equip.EquipNid != custEvent.EquipNid.Value))
                            continue;

                        if (equip.VendServiceSkipDates.Contains(_date))
                            continue;

                        if (td.FullServiceVendingEquipNids.Contains(equip.EquipNid))
                            continue;

                        td.FullServiceVendingEquipNids.Add(equip.EquipNid);
                    }
                }
            }

            // Preseller-only surveys are dropped for employees without the preseller flag, and
            // inactive ones for the date are dropped. Mandatory surveys go into both lists and set
            // DoMandatorySurvey.
            foreach (SurveyRecord surveyRecord in customer.SurveyRecords)
            {
                if (surveyRecord.IsForPresellersOnly && !_presellerFlag)
                    continue;

                if (!surveyRecord.IsActive(_date))
                    continue;

                td.SurveyRecords.Add(surveyRecord);

                if (surveyRecord.IsMandatory)
                {
                    td.MandatorySurveys.Add(surveyRecord);
                    td.DoMandatorySurvey = true;
                }
            }

            // Runs last so that it sees the deliveries and event flags gathered above; it is
            // passed the handheld's ConsiderOffTruckInDeliverySchedule setting.
            td.ChangeScheduledDeliveryToOffTruckIfNoActualDeliveries(considerOffTruck);

            return td;
        }
    }
}
