using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using MobileDatabase.Download;

namespace MobileDatabase
{
    public class SalesScheduleForCustomerByEmployee
    {
        public int routeEmpNid, cusNid;
        public DateTime fromDate, thruDate;

        public DateTime[] scheduledSalesDatesForCustomerByEmployee { get; private set; }

        public bool HasSalesEvents
        {
            get { return scheduledSalesDatesForCustomerByEmployee != null && scheduledSalesDatesForCustomerByEmployee.Length > 0; }
        }

        public DateTime[] ScheduledSalesDatesForCustomerByEmployee
        {
            get { return scheduledSalesDatesForCustomerByEmployee; }
        }

        public int EmpNid
        {
            get { return routeEmpNid; }
            set { routeEmpNid = value; }
        }

        public int CusNid
        {
            get { return cusNid; }
            set { cusNid = value; }
        }

        public DateTime FromDate
        {
            get { return fromDate; }
            set { fromDate = value; }
        }

        public DateTime ThruDate
        {
            get { return thruDate; }
            set { thruDate = value; }
        }

        public SalesScheduleForCustomerByEmployee(MobileCache mobileCache, Customer cus, DateTime fromDate, DateTime thruDate)
        {
            this.cusNid = cus.RecNid;
            this.routeEmpNid = mobileCache.RouteEmpNid;
            this.fromDate = fromDate;
            this.thruDate = thruDate;

            CusEvents cusEvents = cus.GetEvents(mobileCache.MobileDownload);
            List<CusEvent> events = cusEvents.CustomerEvents;

            List<DateTime> schedule = new List<DateTime>();
            foreach (CusEvent ce in events)
            {
                // Only sales-rep and merchandiser sales events assigned to the route employee
                // count as visits.
                if (ce.Task == eTask.Presell || ce.Task == eTask.Merchandiser) // sales event
                {
                    if (ce.EmpNid == routeEmpNid)
                    {
                        // The search starts the day before fromDate, so a visit on fromDate itself
                        // is included, assuming GetNextScheduleDateAfter returns strictly later
                        // dates.
                        DateTime dateAccumulator = fromDate.AddDays(-1);
                        bool more = true;
                        while (more)
                        {
                            DateTime nextDate = ce.GetNextScheduleDateAfter(dateAccumulator);
                            // DateTime.MaxValue signals no further scheduled date, and any date
                            // after thruDate ends the loop. Without either check the loop would
                            // never end.
                            if (nextDate.CompareTo(DateTime.MaxValue) == 0)
                                more = false;
                            else if (nextDate > thruDate)
                                more = false;
                            else
                            {
                                schedule.Add(nextDate);
                                dateAccumulator = nextDate;
                            }
                        }
                    }
                }
            }

            // Dates are added per event in turn, so with several matching events the array is not
            // guaranteed to be in date order overall. The last element is then not necessarily the
            // latest visit.
            this.scheduledSalesDatesForCustomerByEmployee = schedule.ToArray();
        }

        /// <summary>
        /// This is false before the window opens, and false if the alert sets none of the three
        /// compliance modes. First-visit alerts require recording from fromDate onward. The other
        /// two modes require it once today reaches the latest stored visit, or at once if there are
        /// no visits.
        /// </summary>
        public bool MustRecordCompliancesOnOrBeforeThisVisit(AdAlert adAlert)
        {
            // if 1st visit then it must be recorded on or before this customer visit in the date range of the Ad Alert
            if (adAlert.AdAlertFirstVisitCompliance)
            {
                if (DateTime.Today < fromDate) // hasn't passed the first visit
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else if (adAlert.AdAlertSecondVisitCompliance)
            {
                if (DateTime.Today < fromDate) // hasn't passed the first visit
                {
                    return false;
                }
                else if (scheduledSalesDatesForCustomerByEmployee.Length == 0)
                {
                    return true; // we're in the future Ad Alert window. but there are no scheduled visits.
                }
                else
                {
                    return DateTime.Today >= scheduledSalesDatesForCustomerByEmployee.Max(); // has passed the last scheduled visit
                }
            }
            else if (adAlert.AdAlertOnOrBeforeLastVisitCompliance)
            {
                if (DateTime.Today < fromDate) // hasn't passed the first visit
                {
                    return false;
                }else if(scheduledSalesDatesForCustomerByEmployee.Length == 0)
                {
                    return true; // we're in the future Ad Alert window. but there are no scheduled visits.
                }
                else
                {
                    return DateTime.Today >= scheduledSalesDatesForCustomerByEmployee.Max(); // has passed the last scheduled visit
                }
            }
            return false;
        }

        /// <summary>
        /// The result is keyed by ad alert RecNid, and Dictionary.Add throws if two alerts share a
        /// RecNid. Each targeted alert builds its own schedule over that alert's date range.
        /// </summary>
        public static Dictionary<int, SalesScheduleForCustomerByEmployee> GetAdAlertSchedulesForCustomer(MobileCache mobileCache, Customer customer)
        {
            List<AdAlert> currentAdAlerts = new List<AdAlert>();
            foreach (AdAlert adAlert in mobileCache.MobileDownload.AllAdAlerts)
            {
                if (adAlert.CustomerIsTargeted(customer.RecNid))
                    currentAdAlerts.Add(adAlert);
            }

            Dictionary<int, SalesScheduleForCustomerByEmployee> allSchedules = new Dictionary<int, SalesScheduleForCustomerByEmployee>();

            foreach (AdAlert adAlert in currentAdAlerts)
            {
                SalesScheduleForCustomerByEmployee schedule =
                    new SalesScheduleForCustomerByEmployee(mobileCache, customer, adAlert.FromDate, adAlert.ThruDate);

                allSchedules.Add(adAlert.RecNid, schedule);
            }

            return allSchedules;
        }
    }
}
