/*
 * Works out, for a customer on the handheld, which user-experience surveys apply, whether each is
 * done or still required, and how those answers affect the customer's orders. SurveyInfo joins a
 * survey row from the download with the customer and a status built from recorded results,
 * scheduled visits and the survey's mandatory settings. UxSurveyHelper rebuilds surveys from the
 * shared MobileCache and scores completion from required questions that pass their conditional
 * chain. It also builds question/answer pairs and multi-part instances for entry screens, saves
 * answers into the current upload, and sets or clears automatic order holds when mandatory or tap
 * surveys are outstanding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ralteVan.UxSurveys;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Download;
using UxSurvey = MobileDatabase.Download.UxSurvey;

namespace MobileDatabase
{
    public class UxSurveyHelper
    {
        private readonly MobileDatabase.MobileCache _cache;

        /// <summary>
        /// Links one question to the question whose answer decides whether it is shown;
        /// GetParentQuestions yields one of these for each link in a conditional chain.
        /// </summary>
        private struct QuestionWithPrerequisite
        {
            public readonly SurveyQuestion Question;

            public readonly SurveyQuestion BasisQuestion;

            public QuestionWithPrerequisite(SurveyQuestion question, SurveyQuestion prerequisite)
            {
                Question = question;
                BasisQuestion = prerequisite;
            }
        }

        #region Properties

        /// <summary>
        /// These pass-throughs read _cache on every access, so they always reflect whatever
        /// download and uploads the cache holds at that moment.
        /// </summary>
        private MobileDownload MobileDownload
        {
            get { return _cache.MobileDownload; }
        }

        private MobileUpload MobileUpload
        {
            get { return _cache.MobileUpload; }
        }

        private MobileUpload[] AllMobileUploads
        {
            get { return _cache.AllMobileUploads; }
        }

        private HandheldRecord HandheldRecord
        {
            get { return _cache.MobileDownload.HandheldRecord; }
        }

        public class SurveyInfo
        {
            /// <summary>
            /// Status of one survey for one customer, set by UpdateStatus; GetStatusMessage turns
            /// each value into the text shown to the user.
            /// </summary>
            public enum eSurveyStatus
            {
                NotMandatorySurvey,
                AlreadyDone,
                MandatoryEachTime,
                NotRequiredYet,
                Warn,
                Require,
            }

            public UxSurvey UxSurveyRecordInMobileDownload { get; private set; }

            public ralteVan.UxSurveys.UxSurvey UxSurvey { get; private set; }

            private readonly Customer _customer;

            public eSurveyStatus SurveyStatus { get; private set; }

            /// <summary>
            /// Recomputes the status before building the message, so the text follows uploads or
            /// the date changing since construction.
            /// </summary>
            public string UpdateStatusAndGetMessage(MobileCache cache)
            {
                UpdateStatus(cache);
                return GetStatusMessage(cache);
            }

            public MobileUxSurveyResults GetSurveyResults(MobileCache cache)
            {
                // Looks through every upload, not only the current one; Reverse().FirstOrDefault()
                // returns the last matching result in upload order, or null when the customer has
                // none for this survey.
                MobileUxSurveyResults mobileResults = cache.AllMobileUploads.SelectMany(x => x.RecordedUxSurveys).Where(x => x.CusNid == _customer.RecNid && x.UxSurveyNid == UxSurveyRecordInMobileDownload.UxSurveyNid).Reverse().FirstOrDefault();
                return mobileResults;
            }

            #region Constructors

            /// <summary>
            /// Both the full survey and the status are built here, so creating a SurveyInfo already
            /// reads the cache and uploads.
            /// </summary>
            public SurveyInfo(MobileCache cache, Customer customer, UxSurvey mobileDownloadUxSurvey)
            {
                UxSurveyRecordInMobileDownload = mobileDownloadUxSurvey;
                _customer = customer;
                UxSurvey = GetUxSurvey(cache, customer.RecNid, mobileDownloadUxSurvey.UxSurveyNid);
                UpdateStatus(cache);
            }

            private void UpdateStatus(MobileCache cache)
            {
                // A new helper is made from the passed cache on every call, so status is always
                // judged against that cache's current uploads.
                UxSurveyHelper uxSurveyHelper = new UxSurveyHelper(cache);
                MobileUxSurveyResults results = GetSurveyResults(cache);
                if (results != null && uxSurveyHelper.GetSurveyCompleted(results)) {
                    SurveyStatus = eSurveyStatus.AlreadyDone;
                    return;
                }
                // Completion is checked first, so a finished survey reads AlreadyDone even when it
                // is not mandatory.
                if (!UxSurveyRecordInMobileDownload.IsMandatory) {
                    SurveyStatus = eSurveyStatus.NotMandatorySurvey;
                    return;
                }
                // A mandatory survey that is not one-time is required on every visit, so no visit
                // schedule is consulted.
                if (!UxSurveyRecordInMobileDownload.MandatoryOneTime) {

                    if (UxSurveyRecordInMobileDownload.IsMandatory) {
                        SurveyStatus = eSurveyStatus.MandatoryEachTime;
                    }

                    return;
                }

                // A one-time survey counts as done when any upload holds complete results for it
                // or the customer record reports it performed during the active period.
                if (uxSurveyHelper.SurveyWasCompleted(UxSurveyRecordInMobileDownload, _customer) || _customer.UxSurveyPerformedDuringActivePeriod(UxSurveyRecordInMobileDownload.UxSurveyNid)) {
                    if (UxSurveyRecordInMobileDownload.IsMandatory) {
                        SurveyStatus = eSurveyStatus.AlreadyDone;
                    }

                    return;
                }

                // Several schedule events for the route employee can give the same date, so dates
                // are made distinct; only dates strictly before ThruDate come back.
                var visitDates =
                    uxSurveyHelper.GetVisitDatesOnOrBeforeCutoffDate(
                        UxSurveyRecordInMobileDownload.ThruDate,
                        _customer)
                                  .Distinct()
                                  .OrderBy(x => x).ToArray();
                // With no visit left before ThruDate, this visit is the last chance, so the survey
                // is required now.
                if (!visitDates.Any()) {
                    SurveyStatus = eSurveyStatus.Require;
                    return;
                }

                DateTime today = DateTime.Today;
                // Example: ThruDate on the 20th with MandatoryThresholdInDays 3 gives Warn from
                // the 17th onward; before that the survey is NotRequiredYet while visits remain.
                if (today.Date >= UxSurveyRecordInMobileDownload.ThruDate.AddDays(-UxSurveyRecordInMobileDownload.MandatoryThresholdInDays).Date) {
                    SurveyStatus = eSurveyStatus.Warn;
                    return;
                }

                SurveyStatus = eSurveyStatus.NotRequiredYet;
                return;
            }

            private string GetStatusMessage(MobileCache cache)
            {
                switch (SurveyStatus) {
                    case eSurveyStatus.NotMandatorySurvey:
                        return string.Empty;
                    case eSurveyStatus.AlreadyDone:
                        return eoLocale.GetText("Done", "Survey");
                    case eSurveyStatus.MandatoryEachTime:
                        return eoLocale.GetText("Required", "Survey");
                    case eSurveyStatus.NotRequiredYet:
                        UxSurveyHelper uxSurveyHelper = new UxSurveyHelper(cache);
                        // The same distinct-date count UpdateStatus used; for example 3 remaining
                        // dates give "3 more visits to take the survey", and exactly 1 gives the
                        // next-time text.
                        int visitsRemaining = uxSurveyHelper.GetVisitDatesOnOrBeforeCutoffDate(UxSurveyRecordInMobileDownload.ThruDate, _customer)
                                                            .Distinct()
                                                            .Count();
                        if (visitsRemaining != 1) {
                            return eoLocale.Format("{0} more visits to take the survey", visitsRemaining);
                        }
                        return eoLocale.GetText("You can take the survey next time");

                    case eSurveyStatus.Warn:
                        return eoLocale.GetText("Should take the survey today");
                    case eSurveyStatus.Require:
                        return eoLocale.GetText("Must take the survey today");
                    default:
                        // Reached only if a new status value is added without a message.
                        throw new Exception("Unexpected value: " + SurveyStatus);
                }
            }

            /// <summary>
            /// An iterator, so nothing here runs, including the employee lookups, until the caller
            /// starts enumerating, and each SurveyInfo is built only when reached.
            /// </summary>
            public static IEnumerable<SurveyInfo> GetSurveyInfos(MobileCache cache, Customer customer)
            {
                Employee employee = cache.MobileDownload.Employee(SharedCache.LoggedInEmpNid);
                Employee routeEmployee = cache.MobileDownload.Employee(cache.RouteEmpNid);
                // Only the current upload is checked for results already recorded for this
                // customer.
                MobileUxSurveyResults[] recordedSurveys = cache.MobileUpload.RecordedUxSurveys.Where(x => x.CusNid == customer.RecNid).ToArray();
                Predicate<UxSurvey> isRelevantSurvey =
                    survey =>
                    {
                        // A survey with results in the upload stays listed even after its date
                        // window closes or its targeting changes, so recorded work is not hidden.
                        bool alreadyExistsInUploadFile = recordedSurveys.Any(x => x.UxSurveyNid == survey.UxSurveyNid);
                        if (alreadyExistsInUploadFile) {
                            return true;
                        }
                        // Both bounds are inclusive, so a survey is live on its FromDate and on
                        // its ThruDate.
                        bool datesOfSurveyMatch = survey.FromDate <= DateTime.Today && survey.ThruDate >= DateTime.Today;
                        if (!datesOfSurveyMatch) {
                            return false;
                        }
                        bool surveyAppliesToThisCustomer = survey.CusNids.Contains(customer.RecNid);
                        if (!surveyAppliesToThisCustomer) {
                            return false;
                        }
                        // Either the logged-in employee or the route employee being targeted is
                        // enough.
                        bool targetSalesperson = employee.UxSurveyTargetsEmployee(survey.UxSurveyNid);
                        if (targetSalesperson) {
                            return true;
                        }
                        bool targetEmployee = routeEmployee.UxSurveyTargetsEmployee(survey.UxSurveyNid);
                        if (targetEmployee) {
                            return true;
                        }
                        return false;
                    };
                var uxSurveyRecords = cache.MobileDownload.AllUxSurveys.Where(survey => isRelevantSurvey(survey));
                foreach (var uxSurvey in uxSurveyRecords) {
                    SurveyInfo surveyInfo = new SurveyInfo(cache, customer, uxSurvey);
                    yield return surveyInfo;
                }
            }

            #endregion Constructors
        }

        #endregion Properties

        #region Methods

        #region CollectionMethods

        /// <summary>
        /// Holds the cache for all instance methods; a null cache is rejected at once rather than
        /// on first use.
        /// </summary>
        public UxSurveyHelper(MobileCache cache)
        {
            if (cache == null) {
                throw new ArgumentNullException("cache");
            }

            _cache = cache;
        }

        /// <summary>
        /// Builds a survey from the download, loads the customer's most recent results into it,
        /// then sets each question's QuestionWasAnswered from a direct answer or from any answered
        /// multi-part instance.
        /// </summary>
        public static ralteVan.UxSurveys.UxSurvey GetUxSurvey(MobileCache cache, int cusNid, int uxSurveyNid)
        {
            ralteVan.UxSurveys.UxSurvey uxSurvey = new ralteVan.UxSurveys.UxSurvey(uxSurveyNid, cusNid);
            uxSurvey.LoadDownloadedUxSurvey(cache);
            uxSurvey.LoadMostRecentResultsOfUxSurvey(cache, true);
            foreach (var question in uxSurvey.SurveyQuestions) {
                if (question.Answer != null) {
                    question.QuestionWasAnswered = true;
                    continue;
                }
                if (question.MultiPartInstances.Any(y => y.IsAnswered())) {
                    question.QuestionWasAnswered = true;
                } else {
                    question.QuestionWasAnswered = false;
                }
            }
            return uxSurvey;
        }

        public void SaveSurvey(ralteVan.UxSurveys.UxSurvey uxSurvey)
        {
            // The first-answer time is stamped only once, so later saves keep the original start
            // time.
            if (uxSurvey.TimeOfFirstAnswer == null) {
                uxSurvey.SetSurveyAnswerTimeStamp();
            }
            // Unlike GetUxSurvey, this also treats an answered non-repeater or repeater
            // sub-question as answering the question; the first rule that finds an answer stops
            // the checks for that question.
            foreach (var question in uxSurvey.SurveyQuestions) {
                if (question.Answer != null) {
                    question.QuestionWasAnswered = true;
                    continue;
                }
                if (question.NonRepeaters != null) {

                    if (question.NonRepeaters.Any(y => y != null && y.QuestionWasAnswered)) {
                        question.QuestionWasAnswered = true;
                        continue;
                    }
                }

                if (question.Repeaters != null) {
                    if (question.Repeaters.Any(y => y.QuestionWasAnswered)) {
                        question.QuestionWasAnswered = true;
                        continue;
                    }
                }

                if (question.MultiPartInstances.Any(y => y.IsAnswered())) {
                    question.QuestionWasAnswered = true;
                }
                else {
                    question.QuestionWasAnswered = false;
                }
            }
            bool uploadedByWebPortal = false;
            int empNid = SharedCache.LoggedInEmpNid;
            DateTime completionTimestamp = DateTime.Now;
            // The casts need both answer timestamps to be set; a null value makes the cast throw
            // InvalidOperationException.
            MobileUxSurveyResults uxSurveyResults = uxSurvey.GetMobileUxSurveyResults(_cache, 0, (DateTime)uxSurvey.TimeOfFirstAnswer, (DateTime)uxSurvey.TimeOfLastAnswer, empNid, completionTimestamp, uploadedByWebPortal);
            GetSurveyCompleted(uxSurveyResults);

            // The ticket number is passed as a delegate rather than a value, so a number is drawn
            // only when the upload invokes it.
            MobileUpload.AddOrReplaceMobileUxSurveyResultsIfAnswersAreChanged(uxSurveyResults, () => _cache.GetNextUxSurveyTicketNumber(uxSurvey.UxSurveyNid, uxSurvey.CusNid));
        }

        public bool CustomerHasIncompleteSurvey(int cusNid)
        {
            // True when any results recorded for the customer in the current upload fail the
            // completion check in GetSurveyCompleted.
            IEnumerable<MobileUxSurveyResults> uxSurveysResultsForCustomer = MobileUpload.GetUxSurveysResultsForCustomer(cusNid);
            bool surveyIsIncomplete = uxSurveysResultsForCustomer.Any(SurveyIsIncomplete);
            return surveyIsIncomplete;
        }

        public bool CustomerHasInProgressSurvey(int cusNid)
        {
            // Each recorded survey for the customer is rebuilt from the cache, and one that
            // CanBeSaved rejects counts as in progress; Any stops at the first such survey.
            IEnumerable<MobileUxSurveyResults> uxSurveysResultsForCustomer = MobileUpload.RecordedUxSurveys.Where(surveyResult => surveyResult.CusNid == cusNid);
            IEnumerable<ralteVan.UxSurveys.UxSurvey> uxSurveys = uxSurveysResultsForCustomer.Select(surveyResult => GetUxSurvey(_cache, surveyResult.CusNid, surveyResult.UxSurveyNid));
            bool customerHasInProgressSurvey = uxSurveys.Any(uxSurvey => !uxSurvey.CanBeSaved());
            return customerHasInProgressSurvey;
        }

        public bool SurveyIsIncomplete(MobileUxSurveyResults surveyResults)
        {
            return !GetSurveyCompleted(surveyResults);
        }

        private bool SurveyAnswerIsRequired(int surveyNid, UxSurveyAnswer uxSurveyAnswer)
        {
            // First throws InvalidOperationException when the download has no line for this survey
            // and field.
            UxSurveyLine uxSurveyLine = MobileDownload.AllUxSurveyLines.First(x => x.UxSurveyNid == surveyNid && x.UxFieldNid == uxSurveyAnswer.UxFieldNid);
            bool answerIsRequired = uxSurveyLine.IsRequired;
            return answerIsRequired;
        }

        public bool MustCompleteMandatorySurveys(Customer customer)
        {
            // Mandatory surveys block only in these three apps; any other app never has orders
            // held for them.
            if (_cache.App != eoTouchApp.Oasis && _cache.App != eoTouchApp.PreSell && _cache.App != eoTouchApp.RetailSales) {
                return false;
            }

            foreach (SurveyInfo surveyInfo in SurveyInfo.GetSurveyInfos(_cache, customer)) {
                // A survey the customer performed during its active period is passed over unless
                // MandatoryAlways is set, which makes it count again each time.
                UxSurvey uxSurvey = surveyInfo.UxSurveyRecordInMobileDownload;
                // This returns true on the first mandatory survey that is still incomplete, and
                // moves on past completed ones. A one-time survey with visits still scheduled before
                // ThruDate is skipped, because it is not yet blocking.
                if (!customer.UxSurveyPerformedDuringActivePeriod(uxSurvey.UxSurveyNid) || uxSurvey.MandatoryAlways) {
                    if (uxSurvey.IsMandatory) {
                        if (uxSurvey.MandatoryOneTime) {
                            var dates = GetVisitDatesOnOrBeforeCutoffDate(uxSurvey.ThruDate, customer).ToList();
                            if (dates.Any()) {
                                continue;
                            }

                            if (!SurveyWasCompleted(uxSurvey, customer)) {
                                return true;
                            }
                            continue;
                        }
                        // A mandatory survey that is not one-time blocks until complete results
                        // for it exist in some upload.
                        if (!SurveyWasCompleted(uxSurvey, customer)) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each early return is a condition under which no tap survey is asked for; all of them
        /// must pass before upload history is consulted.
        /// </summary>
        public bool MustCompleteTapSurveys(Customer customer, Employee employee)
        {
            if (_cache.App != eoTouchApp.Oasis && _cache.App != eoTouchApp.PreSell) {
                return false;
            }
            if (!HandheldRecord.RequireTapSurveyForOnPremiseBeerCustomers) {
                return false;
            }
            if (!employee.PresellerFlag) {
                return false;
            }
            if (!customer.IsEligibleForTapSurveys) {
                return false;
            }
            bool catalogHasTapHandleItems = MobileDownload.AllItemRecords.Any(x => x.IsTapHandle);
            if (!catalogHasTapHandleItems) {
                return false;
            }
            if (customer.IsOffPremise) {
                return false;
            }
            bool customerHasDraftBeerPurchases = _cache.UpdatableCustomerRecord.GetCustomerHasDraftBeerFlag(customer.RecNid);
            if (!customerHasDraftBeerPurchases) {
                return false;
            }
            // Looks at the download, the current upload and earlier uploads; a customer with no
            // tap survey in any of them must take one.
            bool tapSurveyWasCompletedPreviously = MobileCache.HasTapSurveyBeenCompleted(customer.RecNid, MobileDownload, MobileUpload, _cache.PriorMobileUploads);
            if (!tapSurveyWasCompletedPreviously) {
                return true;
            }
            // Even with an earlier tap survey on record, one is still required unless some upload
            // holds an updated tap survey for this customer.
            bool tapSurveyWasCompletedDuringThisVisit = AllMobileUploads.Any(upload => upload.HasUpdatedTapSurveysForCustomer(customer.RecNid));
            return !tapSurveyWasCompletedDuringThisVisit;
        }

        private bool SurveyWasCompleted(UxSurvey uxSurvey, Customer customer)
        {
            // FirstOrDefault takes the earliest matching result across all uploads; with none,
            // GetSurveyCompleted receives null and returns false.
            IEnumerable<MobileUxSurveyResults> allSurveyResults = AllMobileUploads.SelectMany(x => x.RecordedUxSurveys);
            MobileUxSurveyResults relevantSurveyResults = allSurveyResults.FirstOrDefault(x => x.UxSurveyNid == uxSurvey.UxSurveyNid && x.CusNid == customer.RecNid);
            bool surveyResultsExist = GetSurveyCompleted(relevantSurveyResults);
            return surveyResultsExist;
        }

        /// <summary>
        /// Returns a new repeater instance with one empty answer slot per repeater question and a
        /// 1-based InstanceNumber after the existing count; the instance is not added to
        /// multiPartInstance here.
        /// </summary>
        public RepeaterInstance GetNewRepeaterInstance(ralteVan.UxSurveys.UxSurvey uxSurvey, MultiPartInstance multiPartInstance, SurveyQuestion multiPartQuestion)
        {
            RepeaterInstance instance = new RepeaterInstance();

            int oldCount = multiPartInstance.NumberOfRepeaterInstances;
            for (int i = 0; i < multiPartQuestion.Repeaters.Count; i++) {
                instance.AddRepeaterAnswer(null, false, false);
            }
            instance.Description = uxSurvey.GetRepeaterInstanceDescription(_cache, multiPartQuestion);
            instance.InstanceNumber = oldCount + 1;

            return instance;
        }

        /// <summary>
        /// Builds an empty multi-part instance numbered one past the existing instances, with one
        /// empty answer slot per non-repeater sub-question; the question's instance list is not
        /// changed.
        /// </summary>
        public MultiPartInstance GetNewMultiPartInstance(ralteVan.UxSurveys.UxSurvey uxSurvey, SurveyQuestion multiPartQuestion)
        {
            MultiPartInstance instance = new MultiPartInstance()
                                         {
                                             Score = -9999,
                                             Description = uxSurvey.GetMultiPartInstanceDescription(_cache, multiPartQuestion),
                                             InstanceNumber = multiPartQuestion.MultiPartInstances.Count + 1
                                         };

            foreach (SurveyQuestion subSurveyQuestion in multiPartQuestion.NonRepeaters) {
                instance.AddNonRepeaterAnswer(null, false, false);
            }


            return instance;
        }

        /// <summary>
        /// Returns an empty string for an instance whose description contains "SKIPPED"; otherwise
        /// appends each repeater description after " - ", turning "▪" into "-", so "Tap 1" with
        /// repeater "A▪B" gives "Tap 1 - A-B".
        /// </summary>
        public string GetMultiPartDescription(MultiPartInstance mpi)
        {
            string description = "";
            if (mpi.Description.Contains("SKIPPED")) {
                return description;
            }
            description += mpi.Description;
            foreach (RepeaterInstance repeaterInstance in mpi.RepeaterInstances) {
                description += string.Format(" - {0}", repeaterInstance.Description.Replace("▪", "-"));
            }
            return description;
        }

        /// <summary>
        /// Takes the earliest next scheduled date among the route employee's events for this
        /// customer, or null when that employee has no events.
        /// </summary>
        public DateTime? GetDateOfNextCallByThisRouteEmpNid(Customer customer)
        {
            DateTime today = DateTime.Today.Date;
            DateTime[] scheduledDates = customer.GetEvents(MobileDownload).CustomerEvents.Where(x => x.EmpNid == HandheldRecord.RouteEmpNid).Select(x => x.GetNextScheduleDateAfter(today)).ToArray();
            if (!scheduledDates.Any()) {
                return null;
            }
            DateTime dateOfNextCall = scheduledDates.Min();
            return dateOfNextCall;
        }

        /// <summary>
        /// An empNid of 0 tells the overload below to use the route employee.
        /// </summary>
        public IEnumerable<System.DateTime> GetVisitDatesOnOrBeforeCutoffDate(System.DateTime cutoffDate, Customer customer)
        {
            return GetVisitDatesOnOrBeforeCutoffDate(cutoffDate, customer, 0);
        }

        /// <summary>
        /// Lazily yields, for each of the employee's schedule events, every date from the next one
        /// after today up to but not including cutoffDate; dates can repeat across events, so
        /// callers apply Distinct.
        /// </summary>
        public IEnumerable<System.DateTime> GetVisitDatesOnOrBeforeCutoffDate(System.DateTime cutoffDate, Customer customer, int empNid)
        {
            if (empNid == 0) {
                empNid = HandheldRecord.RouteEmpNid;
            }
            CusEvents cusEvents = customer.GetEvents(MobileDownload);
            var raw = cusEvents.CustomerEvents;
            var relevant = raw.Where(x => x.EmpNid == empNid);
            DateTime today = DateTime.Today;
            foreach (var e in relevant) {

                DateTime cusEventDate = e.GetNextScheduleDateAfter(today);
                // The comparison is strict, so a visit falling exactly on the cutoff date is not
                // returned.
                while (cusEventDate < cutoffDate) {
                    yield return cusEventDate;
                    cusEventDate = e.GetNextScheduleDateAfter(cusEventDate);
                }
            }
        }

        /// <summary>
        /// Only the UxSurveyNid and CusNid of results are read; the answers come from what
        /// LoadMostRecentResultsOfUxSurvey loads from the cache. Null results count as not
        /// completed.
        /// </summary>
        public bool GetSurveyCompleted(MobileUxSurveyResults results)
        {
            if (results == null) {
                return false;
            }

            ralteVan.UxSurveys.UxSurvey uxSurvey = new ralteVan.UxSurveys.UxSurvey(results.UxSurveyNid, results.CusNid);
            uxSurvey.LoadDownloadedUxSurvey(_cache);
            uxSurvey.LoadMostRecentResultsOfUxSurvey(_cache, false);

            foreach (var question in uxSurvey.SurveyQuestions) {
                // Optional questions and questions hidden by their conditions never block
                // completion.
                if (!question.IsRequired) {
                    continue;
                }

                bool questionShouldBeDisplayed = ShouldDisplayQuestion(uxSurvey, question);
                if (!questionShouldBeDisplayed) {
                    continue;
                }
                switch (question.SurveyQuestionType) {
                    case QuestionType.MultiPartQuestion:
                        // A multi-part question fails if any instance is unanswered; with no
                        // instances at all it passes.
                        if (!question.MultiPartInstances.Any(multiPartInstance => !multiPartInstance.IsAnswered())) {
                            break;
                        }
                        return false;
                    default:
                        if (question.Answer == null) {
                            return false;
                        }
                        break;
                }
            }

            return true;
        }

        public bool ShouldDisplayQuestion(SurveyQAPair qaPair)
        {
            return ShouldDisplayQuestion(qaPair.UxSurvey, qaPair.Question);
        }

        public bool ShouldDisplayQuestion(ralteVan.UxSurveys.UxSurvey uxSurvey, SurveyQuestion question)
        {
            return QuestionIsActive(uxSurvey, question);
        }

        /// <summary>
        /// Walks up the conditional chain, yielding each question paired with the question its
        /// display depends on, and stops at the first question without a usable basis.
        /// </summary>
        private static IEnumerable<QuestionWithPrerequisite> GetParentQuestions(ralteVan.UxSurveys.UxSurvey uxSurvey, SurveyQuestion surveyQuestion)
        {
            var q = surveyQuestion;
            while (q != null) {
                var basis = GetBasisQuestionFor(uxSurvey, q);
                if (basis != null) {
                    yield return new QuestionWithPrerequisite(q, basis);
                }
                q = basis;
            }
        }

        /// <summary>
        /// A basis without a RequiredResponse is treated as no condition, so such a question is
        /// always shown.
        /// </summary>
        private static SurveyQuestion GetBasisQuestionFor(ralteVan.UxSurveys.UxSurvey uxSurvey, SurveyQuestion question)
        {
            var basis = question.ConditionalBasis;
            if (basis == null || basis.RequiredResponse == null) {
                return null;
            }
            return uxSurvey.GetSurveyQuestion(basis.BasisQuestionNumber);
        }

        /// <summary>
        /// Only yes/no and choice answers can satisfy a condition; an unanswered basis or any other
        /// type hides the dependent question.
        /// </summary>
        private static bool BasisAnswerIsSatisfactory(SurveyQuestion question, SurveyQuestion basisQuestion)
        {
            if (basisQuestion.Answer == null) {
                return false;
            }
            string basisAnswer;
            switch (basisQuestion.SurveyQuestionType) {
                case QuestionType.YesNoQuestion:
                    basisAnswer = (bool)basisQuestion.Answer ? "Yes" : "No";
                    break;
                case QuestionType.ChoiceQuestion:
                    // A choice answer is stored as an index into SurveyQuestionChoices, and the
                    // choice text is what gets compared.
                    int choiceNumber = (int)basisQuestion.Answer;
                    basisAnswer = basisQuestion.SurveyQuestionChoices[choiceNumber];
                    break;
                default:
                    return false;
            }
            // The comparison ignores case, so a RequiredResponse of "yes" matches a true yes/no
            // answer, which becomes "Yes".
            bool satisfactory = string.Equals(question.ConditionalBasis.RequiredResponse, basisAnswer, StringComparison.InvariantCultureIgnoreCase);
            return satisfactory;
        }

        /// <summary>
        /// A question is active only when every link in its chain is satisfied, so hiding one
        /// parent hides every question that depends on it, directly or through others.
        /// </summary>
        public static bool QuestionIsActive(ralteVan.UxSurveys.UxSurvey uxSurvey, SurveyQuestion question)
        {
            if (question.ConditionalBasis == null) {
                return true;
            }
            var parents = GetParentQuestions(uxSurvey, question);
            foreach (var prereq in parents) {
                if (!BasisAnswerIsSatisfactory(prereq.Question, prereq.BasisQuestion)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Recomputes both survey requirements and makes every order for the customer that is not
        /// manually held match them, placing or lifting the automatic hold as needed.
        /// </summary>
        public void UpdateHeldStatuses(Customer customer, Employee employee)
        {
            bool mustCompleteMandatorySurveys = MustCompleteMandatorySurveys(customer);
            bool mustCompleteTapSurveys = MustCompleteTapSurveys(customer, employee);
            bool withhold = mustCompleteMandatorySurveys || mustCompleteTapSurveys;
            bool uploadNeedsToBeSaved = false;
            OrderBlob[] orderBlobs = MobileUpload.GetOrdersForCustomer(customer.RecNid).ToArray();
            foreach (OrderBlob blob in orderBlobs) {
                if (blob.ManualHold) {
                    continue;
                }
                // Orders already in the wanted state are skipped, so an unchanged customer causes
                // no writes.
                if (blob.HeldStatus == withhold) {
                    continue;
                }
                var order = _cache.GetMobileOrder(blob);
                if (order.SetAutoHoldDueToMissingSurvey(withhold)) {
                    // The order blob is replaced only when SetAutoHoldDueToMissingSurvey reports a
                    // change.
                    _cache.MobileUpload.AddOrReplaceOrder(new OrderBlob(_cache, order, null));
                    uploadNeedsToBeSaved = true;
                }
            }
            // The upload is saved and backed up once, after all orders are handled, and only if
            // something changed.
            if (uploadNeedsToBeSaved) {
                _cache.MobileUpload.SaveAndBackup();
            }
        }

        /// <summary>
        /// With no multi-part question given, lists the whole survey; otherwise lists the contents
        /// of the given multi-part instance.
        /// </summary>
        public IEnumerable<SurveyQAPair> GetQAPairs(ralteVan.UxSurveys.UxSurvey uxSurvey, SurveyQuestion multiPartSurveyQuestion, MultiPartInstance currentMultiPartInstance)
        {
            if (multiPartSurveyQuestion == null) {
                var enumerator = uxSurvey.SurveyQuestions.GetEnumerator();
                while (enumerator.MoveNext()) {
                    var question = enumerator.Current;
                    if (question.SurveyQuestionType != QuestionType.MultiPartQuestion) {
                        yield return SurveyQAPair.ForTopLevelQuestion(uxSurvey, question);
                    }
                    else {
                        if (question.MultiPartInstances.Count == 0) {
                            // A multi-part question with no instances gets one navigation pair
                            // carrying a fresh instance, marked by the true flag; the instance is
                            // not added to the question here.
                            yield return SurveyQAPair.ForNavigationToMultiPartInstance(uxSurvey, question, GetNewMultiPartInstance(uxSurvey, question), true);
                        }
                        else {
                            foreach (MultiPartInstance existingMultiPartInstance in question.MultiPartInstances) {
                                yield return SurveyQAPair.ForNavigationToMultiPartInstance(uxSurvey, question, existingMultiPartInstance, false);
                            }
                        }
                    }
                }
                yield break;
            }

            // Non-repeater sub-questions are addressed by their index within the instance.
            for (int i = 0; i < multiPartSurveyQuestion.NonRepeaters.Count; i++) {
                yield return SurveyQAPair.ForNonRepeaterQuestionInMultiPartInstance(uxSurvey, multiPartSurveyQuestion.NonRepeaters[i], currentMultiPartInstance, i);
            }
            if (multiPartSurveyQuestion.Repeaters.Any()) {
                if (!currentMultiPartInstance.RepeaterInstances.Any()) {
                    // When repeaters are defined but none exist yet, a single pair with index -1
                    // stands in for them so they can still be reached.
                    yield return SurveyQAPair.ForRepeaters(uxSurvey, currentMultiPartInstance, -1);
                }
            }
            for (int i = 0; i < currentMultiPartInstance.RepeaterInstances.Count; i++) {
                foreach (var qaPair in SurveyQAPair.GetSurveyQAPairsForRepeaterInstance(uxSurvey, multiPartSurveyQuestion, currentMultiPartInstance, i)) {
                    yield return qaPair;
                }
            }
        }

        /// <summary>
        /// Does nothing unless both the question and the instance are given; otherwise recomputes
        /// the answered flag from this instance alone, refreshes instance and repeater
        /// descriptions, and stamps the answer time.
        /// </summary>
        public void SetMultiPartQuestionStatus(ralteVan.UxSurveys.UxSurvey uxSurvey, SurveyQuestion multiPartSurveyQuestion, MultiPartInstance multiPartInstance)
        {
            if (multiPartSurveyQuestion == null || multiPartInstance == null) {
                return;
            }

            // The flag is cleared first so that an instance with nothing answered leaves the
            // question marked unanswered.
            multiPartSurveyQuestion.QuestionWasAnswered = false;
            if (multiPartInstance.GetNonRepeaterAnyQuestionWasAnswered()) {
                multiPartSurveyQuestion.QuestionWasAnswered = true;
            }
            else if (multiPartInstance.RepeaterInstances.Any(y => y.GetRepeaterAnyQuestionWasAnswered())) {
                multiPartSurveyQuestion.QuestionWasAnswered = true;
            }
            multiPartInstance.Description = uxSurvey.GetMultiPartInstanceDescription(_cache, multiPartSurveyQuestion, multiPartInstance);
            foreach (RepeaterInstance instance in multiPartInstance.RepeaterInstances) {
                instance.Description = uxSurvey.GetRepeaterInstanceDescription(_cache, multiPartSurveyQuestion, instance);
            }
            uxSurvey.SetSurveyAnswerTimeStamp();
        }

        #endregion CollectionMethods

        #endregion Methods
    }
}
