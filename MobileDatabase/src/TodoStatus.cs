using sollevik;
using sollevik.VendLib;
using MobileDatabase.Download;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
    public class TodoStatus
    {
        public enum eTodoStatus
        {
            NotNeeded = 0,
            Todo = 1,
            Partial = 2,
            Done = 3
        }

        /// <summary>
        /// Captions are looked up once, when the type is first used, so later locale changes do not
        /// affect them.
        /// </summary>
        static string presellCaption = eoLocale.GetText("presell");
        static string deliveryCaption = eoLocale.GetText("delivery");
        static string offtruckCaption = eoLocale.GetText("sell");
        static string vendingCaption = eoLocale.GetText("vending");
        static string surveyCaption = eoLocale.GetText("survey");

        readonly TodoEntry _todoEntry;

        /// <summary>
        /// Builds a throwaway instance only to produce its description text.
        /// </summary>
        public static string GetTodoStatusDescription(MobileCache mobileCache, TodoEntry todoEntry)
        {
            var todoStatus = new TodoStatus(mobileCache, todoEntry);
            return todoStatus.GetDescription();
        }

        internal TodoStatus(MobileCache mobileCache, TodoEntry todoEntry)
        {
            _todoEntry = todoEntry;
            var cusNid = todoEntry.Customer.RecNid;

            // Each query runs over every upload in the cache, so matches from several uploads are
            // combined.
            var orders = mobileCache.AllMobileUploads.SelectMany(x => x.GetOrdersForCustomer(cusNid)).ToArray();
            var surveys = mobileCache.AllMobileUploads.SelectMany(x => x.GetSurveysForCustomer(cusNid)).ToArray();
            var vendTickets = mobileCache.AllMobileUploads.SelectMany(x => x.GetVendTicketsForCustomer(cusNid)).ToArray();

            // Orders with a nonzero ToEquipNid count as presell. Orders with zero count as
            // off-truck, and only those are checked for deliveries below.
            var presellOrders = orders.Where(x => x.ToEquipNid != 0).ToArray();
            var offtruckOrders = orders.Where(x => x.ToEquipNid == 0).ToArray();

            if (todoEntry.DoPresell) {
                PresellStatus = presellOrders.Any() ? eTodoStatus.Done : eTodoStatus.Todo;
            } else {
                PresellStatus = eTodoStatus.NotNeeded;
            }

            if (todoEntry.DoOffTruck) {
                OfftruckStatus = offtruckOrders.Any() ? eTodoStatus.Done : eTodoStatus.Todo;
            } else {
                OfftruckStatus = eTodoStatus.NotNeeded;
            }

            // A planned delivery counts as done when an off-truck order with the same OrderNumber
            // is marked IsDelivered. For example, 3 deliveries with 2 matched give Partial.
            if (todoEntry.Deliveries.Any()) {
                var deliveredOrderNumbers = offtruckOrders.Where(x => x.IsDelivered).Select(x => x.OrderNumber).ToArray();
                var matches = todoEntry.Deliveries.Where(x => deliveredOrderNumbers.Contains(x.OrderNumber)).ToArray();
                if (matches.Length == 0) {
                    DeliveryStatus = eTodoStatus.Todo;
                } else if (matches.Length == todoEntry.Deliveries.Count) {
                    DeliveryStatus = eTodoStatus.Done;
                } else {
                    DeliveryStatus = eTodoStatus.Partial;
                }
            } else {
                DeliveryStatus = eTodoStatus.NotNeeded;
            }

            if (todoEntry.DoFullServiceVending) {
                var vendingMachines = todoEntry.FullServiceVendingEquipNids;
                // Each machine counts once, however many tickets name it. For example, machines
                // {5, 7} with two tickets for 5 give one match, so Partial.
                var matches = vendingMachines.Where(x => vendTickets.Any(y => y.EquipNid == x)).ToArray();
                if (matches.Length == 0) {
                    VendingStatus = eTodoStatus.Todo;
                } else if (matches.Length == todoEntry.FullServiceVendingEquipNids.Count) {
                    VendingStatus = eTodoStatus.Done;
                } else {
                    VendingStatus = eTodoStatus.Partial;
                }
            } else {
                VendingStatus = eTodoStatus.NotNeeded;
            }

            if (todoEntry.DoMandatorySurvey) {
                var surveyEntrys = todoEntry.MandatorySurveys;
                // A mandatory survey is satisfied when any uploaded survey's SurveyNid equals its
                // RecNid.
                var matches = surveyEntrys.Where(x => surveys.Any(y => y.SurveyNid == x.RecNid)).ToArray();
                if (matches.Length == 0) {
                    SurveyStatus = eTodoStatus.Todo;
                } else if (matches.Length == todoEntry.MandatorySurveys.Count) {
                    SurveyStatus = eTodoStatus.Done;
                } else {
                    SurveyStatus = eTodoStatus.Partial;
                }
            } else {
                SurveyStatus = eTodoStatus.NotNeeded;
            }
        }

        public string GetDescription()
        {
            // Captions always appear in this order (presell, delivery, sell, vending, survey),
            // which differs from the order of the properties.
            List<String> todos = new List<String>(5);
            todos.Add(GetCheckmarkText(presellCaption, PresellStatus));
            todos.Add(GetCheckmarkText(deliveryCaption, DeliveryStatus));
            todos.Add(GetCheckmarkText(offtruckCaption, OfftruckStatus));
            todos.Add(GetCheckmarkText(vendingCaption, VendingStatus));
            todos.Add(GetCheckmarkText(surveyCaption, SurveyStatus));

            // string.Join treats null items as empty strings, so NotNeeded statuses still leave
            // their separators. For example, only off-truck done gives ", , sell✅, , ".
            var todoString = string.Join(", ", todos.ToArray());
            return todoString;
        }

        static string GetCheckmarkText(string caption, eTodoStatus todoStatus)
        {
            switch (todoStatus) {
            // Any value outside the enum falls through to the NotNeeded branch and yields null.
            default:
            case eTodoStatus.NotNeeded:
                return null;
            case eTodoStatus.Todo:
                return caption;
            case eTodoStatus.Done:
                // Done gets the heavy check mark and Partial gets the light one, so the two can be
                // told apart in the text.
                return caption + "✅";
            case eTodoStatus.Partial:
                return caption + "✓";
            }
        }

        public eTodoStatus PresellStatus { get; private set; }
        public eTodoStatus DeliveryStatus { get; private set; }
        public eTodoStatus OfftruckStatus { get; private set; }
        public eTodoStatus VendingStatus { get; private set; }
        public eTodoStatus SurveyStatus { get; private set; }

        public TodoEntry TodoEntry {
            get {
                return _todoEntry;
            }
        }

    }
}
