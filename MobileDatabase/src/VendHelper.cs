using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using MobileDatabase.Download;

namespace MobileDatabase
{
    /// <summary>
    /// Vending schedule questions answered from the customers' vending events: an event with no
    /// equipment covers every machine at the customer, one with an equipment number only that
    /// machine.
    /// </summary>
    public static class VendHelper
    {
        private static IEnumerable<CusEvent> GetVendingEvents(MobileCache cache, Customer customer, int equipNid)
        {
            return customer.GetEvents(cache.MobileDownload).CustomerEvents
                .Where(x => x.Task == eTask.VendingDriver && x.EmpNid != 0 && (x.EquipNid == null || x.EquipNid == equipNid));
        }

        public static bool IsScheduledForMeOnThisDate(MobileCache cache, Customer customer, int equipNid, DateTime date, int empNid)
        {
            return GetVendingEvents(cache, customer, equipNid).Any(x => x.EmpNid == empNid && x.IsScheduled(date));
        }

        /// <summary>
        /// The first day on or after date that a vending event covers the machine, and that
        /// event's employee; DateTime.MinValue and 0 when no event ever covers it.
        /// </summary>
        public static void GetScheduledDateAndEmpForEquipOnOrAfter(MobileCache cache, Customer customer, int equipNid, DateTime date, out int empNid, out DateTime scheduledDate)
        {
            empNid = 0;
            scheduledDate = DateTime.MinValue;
            foreach (var cusEvent in GetVendingEvents(cache, customer, equipNid))
            {
                var next = cusEvent.IsScheduled(date.Date) ? date.Date : cusEvent.GetNextScheduleDateAfter(date.Date);
                if (next == DateTime.MaxValue)
                    continue;
                if (scheduledDate == DateTime.MinValue || next < scheduledDate)
                {
                    scheduledDate = next;
                    empNid = cusEvent.EmpNid;
                }
            }
        }

        /// <summary>
        /// The machine's state for today: serviced, in progress, needing setup, or when it is
        /// next scheduled and for whom.
        /// </summary>
        public static string GetMachineStatusString(MobileCache cache, int loggedInEmpNid, Equipment machine, int nextServiceEmpNid, DateTime nextServiceDate)
        {
            var ticketStatus = cache.GetVendMachineTicketStatus(machine.EquipNid);
            if (ticketStatus.HasCompletedTicket)
                return eoLocale.GetText("Serviced");
            if (ticketStatus.HasTickets)
                return eoLocale.GetText("In progress");
            if (machine.NeedsVendSetup)
                return eoLocale.GetText("Needs setup");
            if (nextServiceDate == DateTime.MinValue)
                return eoLocale.GetText("Not scheduled");
            var when = nextServiceDate.Date == DateTime.Today ? eoLocale.GetText("Today") : nextServiceDate.ToString("d");
            if (nextServiceEmpNid == loggedInEmpNid)
                return eoLocale.Format("Scheduled {0}", when);
            return eoLocale.Format("Scheduled {0} for {1}", when, cache.MobileDownload.Employee(nextServiceEmpNid).LabelName);
        }

        /// <summary>
        /// For a full-service vending employee who must service before syncing: today's customers
        /// with a machine scheduled for the route that has no vend ticket yet.
        /// </summary>
        public static IEnumerable<int> GetCusNidsNeedingVending(MobileCache cache, Employee employee)
        {
            if (!employee.DoesFullServiceVending || !employee.RequireHandheldServiceFlag)
                return Enumerable.Empty<int>();

            return cache.GetTodoEntries(DateTime.Today)
                .Where(x => x.VendMachinesScheduledTodayForMe.Any(equipNid => !cache.GetVendMachineTicketStatus(equipNid).HasTickets))
                .Select(x => x.Customer.RecNid)
                .ToArray();
        }

        /// <summary>
        /// mustDo: a mandatory survey is still to be done at the customer; doBy: a tap or presell
        /// survey must soon be run there by the logged-in employee.
        /// </summary>
        public static void GetUxSurveyWarnings(MobileCache cache, Customer customer, out bool mustDo, out bool doBy)
        {
            var helper = new UxSurveyHelper(cache);
            mustDo = helper.MustCompleteMandatorySurveys(customer);
            doBy = helper.MustCompleteTapSurveys(customer, cache.MobileDownload.Employee(cache.LoggedInEmpNid));
        }
    }
}
