/*
 * Answers per-customer questions about the downloaded ad alerts: which are running today, which
 * begin within two weeks, which still await an acknowledgement or a compliance record, and what
 * compliance was last recorded. Every query starts from MobileDownload.AllAdAlerts and keeps the
 * alerts for which CustomerIsTargeted is true for the customer nid. Acknowledgements live only in
 * the static in-memory AcknowledgedAdAlerts map, which AcknowledgeAdAlert fills and
 * GetAdAlertsRequiringAcknowledgment reads. Compliance answers go into MobileUpload as log
 * entries, and FindCompliances searches those before prior uploads and downloaded history. The
 * query methods are deferred, so their filters run only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase
{
    public static class AdAlertsHelper
    {
        /// <summary>
        /// Keyed by customer nid, with each list holding the alerts acknowledged for that customer.
        /// Being static, it is shared by all callers and lasts only as long as the process; it is
        /// not written to the upload.
        /// </summary>
        public static Dictionary<int, List<AdAlert>> AcknowledgedAdAlerts = new Dictionary<int, List<AdAlert>>();

        /// <summary>
        /// Keeps targeted alerts whose whole-day window contains today, and counts the thru day in
        /// full because the upper bound is the following midnight. With FromDate on day 3 and
        /// ThruDate on day 5 at any hour, a today of day 5 passes and day 6 fails. Today is read
        /// while the result is enumerated, not when this method is called.
        /// </summary>
        public static IEnumerable<AdAlert> GetActiveAdAlerts(MobileCache mobileCache, int cusNid)
        {
            return from x in mobileCache.MobileDownload.AllAdAlerts
                    where x.CustomerIsTargeted(cusNid) && DateTime.Today >= x.FromDate.Date && DateTime.Today < x.ThruDate.Date.AddDays(1)
                    select x;
        }

        /// <summary>
        /// Return AdAlerts that are targeted to a CustomerNid, and that start in the next 14 days.
        /// </summary>
        /// <param name="mobileCache">MobileCache</param>
        /// <param name="cusNid">Customer's Nid</param>

        public static IEnumerable<AdAlert> GetUpcomingAdAlerts(MobileCache mobileCache, int cusNid)
        {
            // Keeps alerts that have not started yet and start no more than 14 days ahead. Taking
            // today as day 0, a FromDate on day 14 passes and one on day 15 fails. A FromDate on
            // day 0 also fails, because that alert is already active.
            return from x in mobileCache.MobileDownload.AllAdAlerts
                    where x.CustomerIsTargeted(cusNid) && x.FromDate.Date > DateTime.Today && x.FromDate.Date.AddDays(-14).Date <= DateTime.Today
                    select x;
        }

        /// <summary>
        /// Creates the customer's list on first use, then adds the alert only if Contains does not
        /// already find it, so repeated calls leave a single entry.
        /// </summary>
        public static void AcknowledgeAdAlert(AdAlert adAlert, int cusNid)
        {
            if (!AcknowledgedAdAlerts.ContainsKey(cusNid))
            {
                AcknowledgedAdAlerts.Add(cusNid, new List<AdAlert>());
            }
            if (AcknowledgedAdAlerts[cusNid].Contains(adAlert)) return;
            else AcknowledgedAdAlerts[cusNid].Add(adAlert);
        }

        /// <summary>
        /// Yields targeted alerts that require acknowledgement at time of service and are not in
        /// the customer's acknowledged list; the ContainsKey test covers a customer with no
        /// acknowledgements yet. Because evaluation is lazy, an acknowledgement made between two
        /// enumerations drops the alert from the second one.
        /// </summary>
        public static IEnumerable<AdAlert> GetAdAlertsRequiringAcknowledgment(MobileCache mobileCache, int cusNid)
        {
            foreach (var adAlert in mobileCache.MobileDownload.AllAdAlerts)
                if (adAlert.AcknowledgementRequiredAtTimeOfService // must require acknowledgment
                    && adAlert.CustomerIsTargeted(cusNid) // customer must be targeted by this AdAlert
                    && !(AcknowledgedAdAlerts.ContainsKey(cusNid) && AcknowledgedAdAlerts[cusNid].Contains(adAlert))) // not acknowledged
                    yield return adAlert;
        }

        /// <summary>
        /// Builds one compliance log entry stamped with the local clock and the logged-in employee,
        /// with ItemNid set to 0, and hands it to MobileUpload, which is the first place
        /// FindCompliances searches.
        /// </summary>
        public static void ConfirmAdAlertCompliance(MobileCache mobileCache, int loggedInEmpNid, AdAlert adAlert, int cusNid, bool isPosCompliant, bool isDisplayCompliant, bool isPriceCompliant)
        {
            var newEntry = new AdAlertComplianceLogEntry();
            newEntry.AdAlertNid = adAlert.RecNid;
            newEntry.CusNid = cusNid;
            newEntry.EmpNid = loggedInEmpNid;
            newEntry.EntryTime = DateTime.Now;
            newEntry.ItemNid = 0;
            newEntry.IsPOSCompliant = isPosCompliant;
            newEntry.IsDisplayCompliant = isDisplayCompliant;
            newEntry.IsPriceCompliant = isPriceCompliant;
            mobileCache.MobileUpload.AddOrReplaceMobileAdAlertComplianceLogEntry(newEntry);
        }

        /// <summary>
        /// Returns AdAlerts requiring Compliance that have not already been recorded
        /// </summary>
        /// <param name="mobileCache">MobileCache</param>
        /// <param name="CusNid">Customer's Nid</param>
        public static IEnumerable<AdAlert> GetAdAlertsRequiringCompliance(MobileCache mobileCache, int CusNid)
        {
            // Inside this iterator nothing runs until the caller starts enumerating, so the
            // customer lookup and the schedule building happen on the first iteration.
            var cus = mobileCache.MobileDownload.Customer(CusNid);
            var adAlertSchedules = SalesScheduleForCustomerByEmployee.GetAdAlertSchedulesForCustomer(mobileCache, cus);

            var adAlerts = mobileCache.MobileDownload.AllAdAlerts;
            foreach (var adAlert in adAlerts)
            {
                // Alerts with no schedule entry for this customer are skipped.
                if (adAlert.CustomerIsTargeted(CusNid) && adAlertSchedules.ContainsKey(adAlert.RecNid))
                {
                    var salesSchedule = adAlertSchedules[adAlert.RecNid];
                    // Only alerts whose schedule says compliance is due on or before this visit go
                    // on to the recorded-compliance check. Such an alert is yielded when no
                    // recorded compliance is found.
                    if (salesSchedule.MustRecordCompliancesOnOrBeforeThisVisit(adAlert))
                    {
                        bool complianceRecorded;
                        bool isRecordedPriceCompliant;
                        bool isRecordedPosCompliant;
                        bool isRecordedDisplayCompliant;
                        adAlert.GetMostRecentRecordedCompliance(mobileCache, CusNid,
                            out complianceRecorded, out isRecordedPriceCompliant, out isRecordedPosCompliant, out isRecordedDisplayCompliant);
                        if (!complianceRecorded)
                            yield return adAlert;
                    }
                }
            }
        }

        public static IEnumerable<AdAlert> GetAdAlertsForCustomer(MobileCache mobileCache, int cusNid)
        {
            foreach (var adAlert in mobileCache.MobileDownload.AllAdAlerts)
                if (adAlert.CustomerIsTargeted(cusNid))
                    yield return adAlert;
        }

        /// <summary>
        /// Method to find AdAlert compliances (useful for reporting)
        /// </summary>
        /// <param name="mobileCache">MobileCache</param>
        /// <param name="adAlert">AdAlert that we want to find compliance for</param>
        /// <param name="cusNid">Customer's Nid</param>
        /// <param name="complianceRecorded">Has compliance been recorded for this AdAlert?</param>
        /// <param name="isPriceCompliant">Recorded price compliance</param>
        /// <param name="isPosCompliant">Recorded POS compliance</param>
        /// <param name="isDisplayCompliant">Recorded display compliance</param>
        public static void FindCompliances(MobileCache mobileCache, AdAlert adAlert, int cusNid, out bool complianceRecorded,
                out bool isPriceCompliant, out bool isPosCompliant, out bool isDisplayCompliant)
        {
            // check locally recorded compliances first
            foreach (var adAlertComplianceLogEntry in mobileCache.MobileUpload.RecordedAdAlertComplianceLogEntries)
            {
                // A match in the current upload returns at once, so a compliance just recorded on
                // the device takes precedence over older records.
                if (adAlertComplianceLogEntry.CusNid == cusNid && adAlertComplianceLogEntry.AdAlertNid == adAlert.RecNid)
                {
                    complianceRecorded = true;
                    isPriceCompliant = adAlertComplianceLogEntry.IsPriceCompliant;
                    isPosCompliant = adAlertComplianceLogEntry.IsPOSCompliant;
                    isDisplayCompliant = adAlertComplianceLogEntry.IsDisplayCompliant;
                    return;
                }
            }
            // then check prior updload
            foreach (var adAlertComplianceLogEntry in mobileCache.PriorMobileUploads.SelectMany(x => x.RecordedAdAlertComplianceLogEntries))
            {
                // Prior uploads are searched in their stored order, and the first match found is
                // returned.
                if (adAlertComplianceLogEntry.CusNid == cusNid && adAlertComplianceLogEntry.AdAlertNid == adAlert.RecNid)
                {
                    complianceRecorded = true;
                    isPriceCompliant = adAlertComplianceLogEntry.IsPriceCompliant;
                    isPosCompliant = adAlertComplianceLogEntry.IsPOSCompliant;
                    isDisplayCompliant = adAlertComplianceLogEntry.IsDisplayCompliant;
                    return;
                }
            }
            // then check download's (from server record of) past compliances
            adAlert.GetDownloadedCompliances(cusNid, out complianceRecorded, out isPriceCompliant, out isPosCompliant, out isDisplayCompliant);
            return;
        }

        /// <summary>
        /// Method that finds dates the AdAlerts that are relevant to a Customer
        /// </summary>
        /// <param name="mobileCache">MobileCache</param>
        /// <param name="customer">Specified Customer</param>
        /// <returns>Dictionary of schedules indexed by AdAlert.RecNid</returns>
        public static Dictionary<int, SalesScheduleForCustomerByEmployee> GetAdAlertSchedulesForCustomer(MobileCache mobileCache, Customer customer)
        {
            // Collects the targeted alerts first, then builds one schedule per alert from that
            // alert's FromDate and ThruDate.
            var relevantAdAlerts = new List<AdAlert>();
            foreach (var adAlert in mobileCache.MobileDownload.AllAdAlerts)
            {
                // A null customer fails here with a NullReferenceException.
                if (adAlert.CustomerIsTargeted(customer.RecNid))
                {
                    relevantAdAlerts.Add(adAlert);
                }
            }
            var result = new Dictionary<int, SalesScheduleForCustomerByEmployee>();
            foreach (var relevantAdAlert in relevantAdAlerts)
            {
                var dates = new SalesScheduleForCustomerByEmployee(mobileCache, customer, relevantAdAlert.FromDate, relevantAdAlert.ThruDate);
                // Dictionary.Add throws if two targeted alerts share a RecNid.
                result.Add(relevantAdAlert.RecNid, dates);
            }
            return result;
        }
    }
}
