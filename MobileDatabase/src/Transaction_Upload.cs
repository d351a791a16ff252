/*
 * Builds "unfinished item" entries for records waiting in the mobile upload: recorded payments,
 * customer payment applies, UX survey results and item transfers. Each entry holds its record, a
 * work-in-process flag and, except for surveys, a reason, plus a title and subtitle resolved
 * through the cache. Payment and transfer checks apply only in the delivery app. Payment-apply
 * entries are derived from payment and order entries passed in, so those must be produced first.
 * Every GetUploadabilityEntries is a lazy iterator, so its checks run again on each enumeration.
 */
using ralteVan;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase.Download;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{  
    /// <summary>
    /// Entry for one recorded payment; its work-in-process state depends on whether every order of
    /// the payment's customer can be uploaded.
    /// </summary>
    class PaymentUploadability : UploadabilityInfo.UnfinishedItem
    {
        public MobilePayment Payment { get; set; }
        public bool IsWorkInProcess { get; set; }
        public string WorkInProcessReason { get; set; }

        public override string GetTitle(MobileCache cache)
        {
            // The text is formatted first and only then passed to translation, so the payment
            // description and customer name are part of the string being translated.
            return eoLocale.Translated(string.Format("Payment '{0} for {1}"
                , Payment.GetDescription(), cache.GetCusRecName(Payment.CusNid)));
        }

        public override string GetSubtitle(MobileCache cache)
        {
            // The subtitle is this fixed text whatever WorkInProcessReason holds.
            return eoLocale.Translated("The delivery is not finalized");
        }

        public static IEnumerable<PaymentUploadability> GetUploadabilityEntries(MobileCache mobileCache, MobileUpload mobileUpload, bool isDeliveryApp)
        {
            // A new dictionary is created on each enumeration and shared by every payment in it,
            // so each customer's orders are checked at most once per pass.
            var customerStopFinalizedStauses = new Dictionary<int, Boolean>();  // cache this because we may access a customer multiple times

            foreach (var payment in mobileUpload.RecordedPayments)
            {
                var workInProcessReason = GetWorkInProcessReason(mobileCache, payment, customerStopFinalizedStauses, isDeliveryApp);
                yield return new PaymentUploadability() { Payment = payment, IsWorkInProcess = (workInProcessReason != null), WorkInProcessReason = workInProcessReason };
            }
        }

        /// <summary>
        /// Outside the delivery app this always returns null, so no payment is work in process
        /// there; in the delivery app it returns a reason naming the customer when their stop is
        /// not finalized.
        /// </summary>
        public static string GetWorkInProcessReason(MobileCache mobileCache, MobilePayment payment, Dictionary<int, Boolean> customerStopFinalizedStauses, bool isDeliveryApp)
        {
            if (!isDeliveryApp)
            {
                return null;
            }

            // The lambda supplies the status for a customer not yet in the shared dictionary; e.g.
            // two payments for customer 7 run DetermineIfCustomerStopIsFinalized once, and the
            // second payment reuses the stored result.
            var isStopFinalized = customerStopFinalizedStauses.GetOrInitialize(payment.CusNid, () => DetermineIfCustomerStopIsFinalized(mobileCache, payment.CusNid));
            if (!isStopFinalized)
            {
                return eoLocale.Format("the stop for {0} is not finalized", mobileCache.GetCusRecName(payment.CusNid));
            }

            return null;
        }

        private static bool DetermineIfCustomerStopIsFinalized(MobileCache mobileCache, int cusNid)
        {
            // All returns true on an empty sequence, so a customer with no downloaded or uploaded
            // orders counts as finalized.
            return mobileCache.GetAllDownloadedAndUploadedOrders(cusNid)
                              .All(x => OrderUploadability.DeliveryOrderCanBeUploaded(x));
        }
    }

    /// <summary>
    /// Entry for one customer payment apply; it inherits the work-in-process state of the new
    /// payment or order ticket it draws from or applies to.
    /// </summary>
    class CusPaymentApplyUploadability : UploadabilityInfo.UnfinishedItem
    {
        public int CusNid { get; set; }
        public CusPaymentApply Apply { get; set; }
        public bool IsWorkInProcess { get; set; }
        public string WorkInProcessReason { get; set; }

        public override string GetTitle(MobileCache cache)
        {
            // The title shows the numeric customer id, not the customer name.
            return eoLocale.Translated(string.Format("Payment apply for {0}"
                , CusNid));
        }

        public override string GetSubtitle(MobileCache cache)
        {
            // The subtitle is the reason itself, so it is null when the apply is not work in
            // process.
            return WorkInProcessReason;
        }

        public static IEnumerable<CusPaymentApplyUploadability> GetUploadabilityEntries(MobileCache mobileCache, MobileUpload mobileUpload, IEnumerable<PaymentUploadability> paymentUploadabilities, IEnumerable<OrderUploadability> orderUploadabilities)
        {
            // ToDictionary throws if two entries share a key, so payment numbers and order numbers
            // must each be unique in the entries passed in. Enumerating a lazy sequence here also
            // reruns its checks.
            var paymentUploadabilityLookup = paymentUploadabilities.ToDictionary(x => x.Payment.PaymentNumber);
            var orderUploadabilityLookup = orderUploadabilities.ToDictionary(x => x.Order.OrderNumber);

            foreach (var payment in mobileUpload.RecordedCusPaymentApplies)
            {
                // These defaults stay when neither side is a new ticket or the ticket is not found
                // in a lookup; the entry then has CusNid 0 and is not work in process.
                var affectedCusNid = 0;
                var workInProcessReason = (string)null;

                // The From side is checked first; the To side is looked at only when From is not a
                // new ticket. On each side a payment id takes precedence over an order ticket
                // number.
                if (payment.FromIsNewTicket)
                {
                    if (payment.FromCusPaymentNid != null)
                    {
                        var paymentUploadability = paymentUploadabilityLookup.GetOrDefault(payment.FromCusPaymentNid.Value);
                        if (paymentUploadability != null)
                        {
                            affectedCusNid = paymentUploadability.Payment.CusNid;
                            if (paymentUploadability.IsWorkInProcess)
                            {
                                // The payment's reason is prefixed with its description, e.g.
                                // "Payment X: the stop for Y is not finalized".
                                workInProcessReason = eoLocale.Format("Payment {0}: {1}", paymentUploadability.Payment.GetDescription(), paymentUploadability.WorkInProcessReason);
                            }
                        }
                    }
                    else if (payment.FromOrderTicketNumber != null)
                    {
                        var orderUploadability = orderUploadabilityLookup.GetOrDefault(payment.FromOrderTicketNumber.Value);
                        if (orderUploadability != null)
                        {
                            affectedCusNid = orderUploadability.Order.ToCusNid;
                            if (orderUploadability.IsWorkInProcess)
                            {
                                // Same pattern for orders: the order's own reason is prefixed with
                                // its order number.
                                workInProcessReason = eoLocale.Format("Order {0}: {1}", orderUploadability.Order.OrderNumber, orderUploadability.WorkInProcessReason);
                            }
                        }
                    }
                }
                else if (payment.ToIsNewTicket)
                {
                    if (payment.ToCusPaymentNid != null)
                    {
                        var paymentUploadability = paymentUploadabilityLookup.GetOrDefault(payment.ToCusPaymentNid.Value);
                        if (paymentUploadability != null)
                        {
                            affectedCusNid = paymentUploadability.Payment.CusNid;
                            if (paymentUploadability.IsWorkInProcess)
                            {
                                workInProcessReason = eoLocale.Format("Payment {0}: {1}", paymentUploadability.Payment.GetDescription(), paymentUploadability.WorkInProcessReason);
                            }
                        }
                    }
                    else if (payment.ToOrderTicketNumber != null)
                    {
                        var orderUploadability = orderUploadabilityLookup.GetOrDefault(payment.ToOrderTicketNumber.Value);
                        if (orderUploadability != null)
                        {
                            affectedCusNid = orderUploadability.Order.ToCusNid;
                            if (orderUploadability.IsWorkInProcess)
                            {
                                workInProcessReason = eoLocale.Format("Order {0}: {1}", orderUploadability.Order.OrderNumber, orderUploadability.WorkInProcessReason);
                            }
                        }
                    }
                }

                yield return new CusPaymentApplyUploadability() { CusNid = affectedCusNid, Apply = payment, IsWorkInProcess = (workInProcessReason != null), WorkInProcessReason = workInProcessReason };
            }
        }
    }

    /// <summary>
    /// Entry for saved UX survey results; it is work in process while the survey cannot be saved,
    /// and it carries no reason text.
    /// </summary>
    class UxSurveyUploadability : UploadabilityInfo.UnfinishedItem
    {
        public MobileUxSurveyResults SurveyResults { get; set; }
        public bool IsWorkInProcess { get; set; }

        public static IEnumerable<UxSurveyUploadability> GetUploadabilityEntries(MobileCache mobileCache)
        {
            // The upload is read from the cache here rather than passed in as for the other entry
            // types.
            var mobileUpload = mobileCache.MobileUpload;
            foreach (var saved in mobileUpload.RecordedUxSurveys)
            {
                // The survey is rebuilt from the cache for the saved customer and survey ids so
                // CanBeSaved can evaluate it.
                var uxSurvey = UxSurveyHelper.GetUxSurvey(mobileCache, saved.CusNid, saved.UxSurveyNid);
                var isWorkInProcess = !uxSurvey.CanBeSaved();

                yield return new UxSurveyUploadability() { SurveyResults = saved, IsWorkInProcess = isWorkInProcess };
            }
        }

        public override string GetTitle(MobileCache cache)
        {
            return cache.GetCusRecName(SurveyResults.CusNid);
        }

        public override string GetSubtitle(MobileCache cache)
        {
            // The subtitle looks the survey up in the downloaded data by id to show its name.
            var uxsurvey = cache.MobileDownload.UxSurvey(SurveyResults.UxSurveyNid);
            return eoLocale.Translated(string.Format("Survey '{0}'", uxsurvey.RecName));
        }
    }

    /// <summary>
    /// Entry for one item transfer in the upload; it is work in process while an ordinary transfer
    /// in the delivery app is unfinished.
    /// </summary>
    class ReceivedTransferUploadability : UploadabilityInfo.UnfinishedItem
    {
        public ItemTransfer Transfer { get; set; }
        public bool IsWorkInProcess { get; set; }
        public string WorkInProcessReason { get; set; }

        public override string GetTitle(MobileCache cache)
        {
            return eoLocale.Translated(string.Format("transfer {0}"
                , Transfer.TicketNumber));
        }

        public override string GetSubtitle(MobileCache cache)
        {
            // The subtitle is this fixed text whatever WorkInProcessReason holds.
            return eoLocale.Translated("Must be finished");
        }

        public static IEnumerable<ReceivedTransferUploadability> GetUploadabilityEntries(MobileCache mobileCache, MobileUpload mobileUpload, bool isDeliveryApp)
        {
            foreach (var transfer in mobileUpload.ItemTransfers)
            {
                var workInProcessReason = GetWorkInProcessReason(mobileCache, transfer, isDeliveryApp);
                yield return new ReceivedTransferUploadability() { Transfer = transfer, IsWorkInProcess = (workInProcessReason != null), WorkInProcessReason = workInProcessReason };
            }
        }

        /// <summary>
        /// Returns null outside the delivery app and for inventory reassignments; otherwise it
        /// returns a reason naming the ticket unless the status is Finished.
        /// </summary>
        public static string GetWorkInProcessReason(MobileCache mobileCache, ItemTransfer transfer, bool isDeliveryApp)
        {
            if (!isDeliveryApp)
            {
                return null;
            }

            // Inventory reassignment transfers are never held back, whatever their status.
            if (transfer.TransferTicketType == ItemTransfer.eTransferTicketType.InventoryReassignment)
            {
                return null;
            }

            if (transfer.Status != ItemTransfer.eStatus.Finished)
            {
                return eoLocale.Format("transfer {0} has not been finished", transfer.TicketNumber);
            }

            return null;
        }
    }
}
