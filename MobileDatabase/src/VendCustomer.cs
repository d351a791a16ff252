/*
 * Works out, for one customer and the logged-in employee, which entry options to show, and checks
 * whether anything should stop a vend ticket from being entered. The constructor derives all of
 * its flags once, from downloaded employee, handheld, event and machine data.
 * GetMessagePreventingVendEntry runs its survey checks against the cache passed in on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase.Download;

namespace MobileDatabase
{
    public class VendCustomer
    {
        public readonly int nVendingMachinesAtCustomer;
        public readonly bool CustomerHasVendingEvents, CustomerHasNonVendingEvents,
          ShowOrderEntryOptions, ShowVendPresellOptions, ShowVendDriverOptions;

        public VendCustomer(MobileCache mobileCache, int loggedInEmpNid, int cusNid, sollevik.ShortDate date)
        {
            Employee emp = mobileCache.MobileDownload.Employee(loggedInEmpNid);
            HandheldRecord host = mobileCache.MobileDownload.HandheldRecord;

            this.nVendingMachinesAtCustomer = mobileCache.NumberOfVendingMachinesAtCustomer(cusNid);

            List<CusEvent> events = mobileCache.MobileDownload.Customer(cusNid).GetEvents(mobileCache.MobileDownload).CustomerEvents;

            // Only events assigned to the logged-in employee count; a customer with both kinds of
            // event sets both flags.
            this.CustomerHasVendingEvents = events.Any(x => x.Task == sollevik.eTask.VendingDriver && x.EmpNid == loggedInEmpNid);
            this.CustomerHasNonVendingEvents = events.Any(x => x.Task != sollevik.eTask.VendingDriver && x.EmpNid == loggedInEmpNid);

            // Hidden only when a full-service vending employee has vending events here and no
            // other events. For example, one vending event and nothing else gives false, while
            // adding any non-vending event gives true.
            this.ShowOrderEntryOptions =
              !emp.DoesFullServiceVending ||
              !CustomerHasVendingEvents ||
              CustomerHasNonVendingEvents;

            this.ShowVendPresellOptions = emp.DoesVendPresell && nVendingMachinesAtCustomer > 0;

            // Requires at least one machine, plus either a vending event for this employee or the
            // handheld setting that lets unscheduled drivers enter vend tickets.
            this.ShowVendDriverOptions =
              emp.DoesFullServiceVending &&
              nVendingMachinesAtCustomer > 0 &&
              (host.VendDriversNotScheduledForVendingMayEnterVendTickets || CustomerHasVendingEvents);
        }

        /// <summary>
        /// this serves as insurance for rare cases where the schedule was sent
        /// for VEND vs PSEL vs JUDG surveys, but we want to do it for all presellers
        /// </summary>
        private int NumberOfMandatorySurveysLeftForCustomer(MobileCache cache, int cusNid)
        {
            // Counts the mandatory surveys in force today that apply to the route employee from
            // the handheld record. It then subtracts every recorded entry for this customer and
            // survey across all uploads. Surveys marked for presellers only count just when that
            // employee has the preseller flag.
            int nMand = 0;
            int srv = 0;

            HandheldRecord host = cache.MobileDownload.HandheldRecord;
            Employee emp = cache.MobileDownload.Employee(host.RouteEmpNid);
             
            Customer cus = cache.MobileDownload.Customer(cusNid);
            foreach (SurveyRecord surveyRecord in cus.SurveyRecords)
            {
                if (!surveyRecord.IsForPresellersOnly || emp.PresellerFlag)
                {
                    if (surveyRecord.IsMandatory
                        && surveyRecord.FromDate <= DateTime.Today
                        && surveyRecord.ThruDate >= DateTime.Today)
                    {
                        nMand++;

                        foreach (var mup in cache.AllMobileUploads)
                        {
                            foreach (var ss in mup.RecordedSurveys)
                            {
                                int SurveyNid = ss.SurveyNid;
                                int CustomerId = ss.CusNid;

                                if (SurveyNid == surveyRecord.RecNid && CustomerId == cusNid)
                                    srv++;
                            }
                        }
                    }
                }
            }
            return nMand - srv;
        }

        /// <summary>
        /// The checks run in a fixed order, and the first one that applies returns its message;
        /// null means entry may proceed. isYesNo is true only for the due-soon survey warning,
        /// where the user may choose to continue anyway.
        /// </summary>
        public string GetMessagePreventingVendEntry(MobileCache cache, int cusNid, out bool isYesNo)
        {
            // The survey count is skipped when no survey records were downloaded at all.
            if (cache.MobileDownload.AllSurveyRecords.Length != 0)
            {
                int x = this.NumberOfMandatorySurveysLeftForCustomer(cache, cusNid);
                if (x > 0)
                {
                    isYesNo = false;
                    return "Please complete any MUST DO surveys for this customer before entering a vend ticket.";
                }
            }

            Customer c = cache.MobileDownload.Customer(cusNid);

            bool yNoMust = false;
            bool yNoTapPsel = false;
            VendHelper.GetUxSurveyWarnings(cache, c, out yNoMust, out yNoTapPsel);

            if (yNoMust)
            {
                isYesNo = false;
                return "Please complete any MUST DO surveys for this customer before entering a a vend ticket.";
            }

            if (yNoTapPsel)
            {
                isYesNo = true;
                return "At least 1 survey must soon be run for this account.\r\n" +
                    "Such surveys are marked with *DO BY, and must be run by the date specified.\r" +
                    "CREATE VEND TICKET ANYWAYS?";
            }

            if (cache.HasMandatoryTapSurvey(cusNid))
            {
                isYesNo = false;
                return "Please do a tap survey for this customer before entering a vend ticket..";
            }

            isYesNo = false;
            return null;
        }
    }
}
