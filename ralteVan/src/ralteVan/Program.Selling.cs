/*
 * Carries out the selling commands of the console program against the session's MobileCache. Each
 * command starts with session.RequireCache, turns its words into record numbers and quantities,
 * and checks them against the downloaded database. Most commands then build a record (an order,
 * payment, truck count, transfer, inspection, survey, note or retail override), add it to the open
 * upload through the cache and print what was recorded; truck only reads and prints. The argument
 * helpers at the end throw ArgumentException on an unknown or malformed word, and in each command
 * they run before its record is added to the upload. Amounts print with two decimals in the
 * invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MobileDatabase;
using MobileDatabase.Download;
using MobileDatabase.Upload;
using ralteVan.UxSurveys;
using sollevik;
using sollevik.PricingLogic;

namespace ralteVan
{
    public static partial class Program
    {
        /// <summary>
        /// Fills the shared command table with the selling words. The indexer assigns rather than
        /// adds, so an entry already under the same word is replaced, not duplicated.
        /// </summary>
        static partial void AddSellingCommands(Dictionary<string, Action<Session, List<string>>> commands)
        {
            commands["order"] = NewOrder;
            commands["void"] = VoidOrder;
            commands["unvoid"] = UnvoidOrder;
            commands["pay"] = Pay;
            commands["truck"] = Truck;
            commands["count"] = Count;
            commands["transfer"] = Transfer;
            commands["inspect"] = Inspect;
            commands["survey"] = Survey;
            commands["note"] = Note;
            commands["retail"] = Retail;
        }

        /// <summary>
        /// order CUSNID ITEMNID=QTY ...: a new off-truck sale to the customer, its lines added as
        /// the order screen adds them and priced by the order; an item the customer may not buy
        /// is refused, the order is checked by OrderGauntlet, saved to the open upload and
        /// printed with the invoices it is split into.
        /// </summary>
        static void NewOrder(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            // At least a customer word and one ITEMNID=QTY word.
            if (args.Count < 2)
                throw new ArgumentException("usage: order CUSNID ITEMNID=QTY ...");
            var customer = GetCustomerArg(cache, args[0]);
            // The order exists before any line is set, so each line below is added to an order
            // that already knows its customer and employee.
            var order = OrderCreator.PrepareNewOrder(cache, customer, 0, cache.LoggedInEmpNid, false, true, true);
            // GetItemQtyArgs parses and checks every item word before the loop begins. A bad word
            // anywhere in the list therefore stops the command before a line is added.
            foreach (var itemQty in GetItemQtyArgs(cache, args.Skip(1)))
            {
                // One refused item stops the whole order. Nothing has been saved at this point, so
                // no partial order is left in the upload.
                var sellStatus = order.GetSellStatus(itemQty.Key);
                if (sellStatus != AuthorizedItemStatus.OK)
                    throw new InvalidOperationException(string.Format("item {0} refused: {1}", itemQty.Key, Order.GetSellStatusMessage(sellStatus)));
                OrderHelper.SetQtyOrdered(false, order, itemQty.Key, itemQty.Value);
            }
            // Checked after the loop, because what counts is the lines SetQtyOrdered left on the
            // order, not the words typed.
            if (!order.OrderLines.Any())
                throw new ArgumentException("nothing ordered");
            // Sold off the handheld's truck on the spot: stamped delivered the way
            // OneStopDelivery.SaveOrdersNow stamps an off-truck order.
            order.TrkNid = cache.MobileDownload.HandheldRecord.TrkNid;
            // The chained assignment evaluates DateTime.Now once, so the delivered, ordered and
            // shipped dates carry the identical timestamp.
            order.DeliveredDate = order.OrderedDate = order.ShippedDate = DateTime.Now;
            // The logged-in employee is both the driver and the one who delivered.
            order.DrvEmpNid = order.DeliveredByNid = cache.LoggedInEmpNid;
            order.DeliveredByHandheld = true;
            // Runs after every line and stamp is in place, so the totals, tax and invoices printed
            // below are read from the finished order.
            order.Recompute();
            // A null issue text lets the order through. Any text aborts the command before the
            // save, and the text is shown to the user.
            var issue = OrderGauntlet.GetIssueText(cache, new OrderBlob(cache, order, null), order);
            if (issue != null)
                throw new InvalidOperationException("order not saved: " + issue);
            // Only reached once the gauntlet returned no issue.
            cache.SaveOrderAndUpdateRetailPrices(order, false);

            var outp = session.Out;
            outp.WriteLine("order {0} for {1} {2}, terms {3}", order.OrderNumber, customer.RecNid, customer.RecName, GetTermsName(cache, order.PaymentTermsNid));
            foreach (var line in order.OrderLines)
                outp.WriteLine("  {0} {1}: {2} at {3} less {4} plus deposit {5} = {6}", line.ItemNid, line.ItemRecName, line.QtyShipped,
                    FormatAmount(line.UnitPrice), FormatAmount(line.UnitDisc), FormatAmount(line.UnitDeposit), FormatAmount(line.XUnitPriceLessDiscPlusDeposit));
            outp.WriteLine("gross {0} discount {1} deposits {2} sales tax {3} total {4}",
                FormatAmount(order.XUnitPrice), FormatAmount(order.XUnitDisc), FormatAmount(order.XUnitDeposit), FormatAmount(order.SalesTax), FormatAmount(order.InvoiceTotal));
            // The order may be split into several invoices, each with its own terms and total. The
            // gross and total lines above are for the whole order.
            foreach (var invoice in order.GetPartitionedOrders())
                outp.WriteLine("invoice {0}: {1} lines, terms {2}, total {3}", invoice.OrderNumber, invoice.OrderLines.Count,
                    GetTermsName(cache, invoice.PaymentTermsNid), FormatAmount(invoice.InvoiceTotal));
        }

        /// <summary>
        /// void ORDERNO [REASONKEY]: voids a delivery recorded in the open upload
        /// (DeliveryActions.VoidDelivery), for one of the downloaded void reasons when named.
        /// </summary>
        static void VoidOrder(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            // Only the first word goes to GetRecordedOrder, so its one-word check passes with an
            // optional reason key behind it. With no words at all, that check still fails with the
            // usage text.
            var order = GetRecordedOrder(cache, args.Take(1).ToList(), "void ORDERNO [REASONKEY]");
            // Extra words past the reason key are checked here instead.
            if (args.Count > 2)
                throw new ArgumentException("usage: void ORDERNO [REASONKEY]");
            // Voiding a second time is refused before DeliveryActions is called.
            if (order.IsVoided)
                throw new InvalidOperationException("order " + order.OrderNumber + " is already void");
            // The reason key is looked up only when one is given. A key that finds nothing is
            // rejected rather than voiding without a reason.
            var reason = args.Count == 2 ? cache.MobileDownload.VoidReason(args[1]) : null;
            if (args.Count == 2 && reason == null)
                throw new ArgumentException("no void reason " + args[1]);
            // With no reason the void is recorded with an empty reason name and reason number 0.
            DeliveryActions.VoidDelivery(cache, order, reason == null ? "" : reason.RecName, reason == null ? 0 : reason.RecNid, cache.LoggedInEmpNid, true);
            // The order is looked up again by number so the print shows the upload's state after
            // the void.
            PrintRecordedOrder(session, cache, order.OrderNumber);
        }

        /// <summary>
        /// unvoid ORDERNO: puts a voided delivery back (DeliveryActions.UnvoidDelivery).
        /// </summary>
        static void UnvoidOrder(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            // Unlike void, the whole argument list goes in, so exactly one word is accepted.
            var order = GetRecordedOrder(cache, args, "unvoid ORDERNO");
            if (!order.IsVoided)
                throw new InvalidOperationException("order " + order.OrderNumber + " is not void");
            DeliveryActions.UnvoidDelivery(cache, order, cache.LoggedInEmpNid, true);
            PrintRecordedOrder(session, cache, order.OrderNumber);
        }

        /// <summary>
        /// Finds an order of the open upload by its number. A word that is not an integer fails in
        /// ParseNumber before the lookup.
        /// </summary>
        static Order GetRecordedOrder(MobileCache cache, List<string> args, string usage)
        {
            if (args.Count != 1)
                throw new ArgumentException("usage: " + usage);
            var order = OrderHelper.GetOrderFromOrderNumber(cache, ParseNumber(args[0]));
            if (order == null)
                throw new ArgumentException("no order " + args[0] + " in the open upload");
            return order;
        }

        /// <summary>
        /// The order as the upload now holds it.
        /// </summary>
        static void PrintRecordedOrder(Session session, MobileCache cache, int orderNumber)
        {
            // Reads the order afresh rather than taking the caller's object, so the output
            // reflects what the void or unvoid left in the upload.
            var order = OrderHelper.GetOrderFromOrderNumber(cache, orderNumber);
            // With an empty void reason, "void " + "" trims to just "void".
            if (order.IsVoided)
                session.Out.WriteLine("order {0} for {1}: {2}", order.OrderNumber, order.ToCusNid, ("void " + order.VoidReason).Trim());
            else
                session.Out.WriteLine("order {0} for {1}: {2} shipped, total {3}", order.OrderNumber, order.ToCusNid, order.OrderLines.Sum(x => x.QtyShipped), FormatAmount(order.InvoiceTotal));
        }

        /// <summary>
        /// pay CUSNID AMOUNT [CHECKNO]: an off-invoice payment (cash, or a check when a number is
        /// given), applied to the customer's open invoices, oldest first, and recorded.
        /// </summary>
        static void Pay(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            // Two words for cash, three when a check number follows.
            if (args.Count < 2 || args.Count > 3)
                throw new ArgumentException("usage: pay CUSNID AMOUNT [CHECKNO]");
            var customer = GetCustomerArg(cache, args[0]);
            // Invariant culture, so "12.50" is twelve and a half; NumberStyles.Number also accepts
            // thousands commas such as "1,200.00".
            decimal amount = decimal.Parse(args[1], NumberStyles.Number, CultureInfo.InvariantCulture);
            if (amount <= 0)
                throw new ArgumentException("the amount must be positive");

            var ar = new MobileAR(cache, customer, true);
            // The payment's company comes from the handheld's route warehouse, and the logged-in
            // employee fills both employee slots. A third word makes it a check carrying that
            // number.
            var payment = new MobilePayment(customer.RecNid, cache.GetWarehouseCompanyNid(cache.MobileDownload.HandheldRecord.RouteWhseNid), cache.LoggedInEmpNid, cache.LoggedInEmpNid, DateTime.Now)
            {
                PaymentNumber = ar.GetNextPaymentNumber(cache.MobileUpload),
                PaymentType = args.Count == 3 ? ePaymentType.Check : ePaymentType.Cash,
                PaymentAmount = amount,
                CheckNumber = args.Count == 3 ? args[2] : null,
            };
            // The payment is added to the receivables before any apply is created against it.
            ar.AddOrModifyPayment(payment, false);
            // Oldest invoice first, each less what earlier payments recorded in the uploads paid on it.
            decimal left = amount;
            var applied = new List<string>();
            // Payable records in ascending RecvDate order, copied to a list before applies are
            // made to them.
            foreach (var record in ar.ExistingPayableArInfoRecords.OrderBy(x => x.RecvDate).ToList())
            {
                // Applies already recorded against this invoice in any upload, matched on order
                // number, charge and payment numbers.
                decimal paidBefore = cache.AllMobileUploads.SelectMany(x => x.RecordedCusPaymentApplies)
                    .Where(x => x.ToOrderTicketNumber == record.OrderNumber && x.ToCusChargeNid == record.CusChargeNid && x.ToCusPaymentNid == record.CusPaymentNid).Sum(x => x.Amount);
                // Example: a payment of 100, the oldest invoice with balance 60 and 20 paid before
                // gets 40, leaving 60. The next invoice with balance 80 gets 60, leaving 0. Every
                // later invoice gets min(0, …) = 0 and is skipped.
                decimal apply = Math.Min(left, ar.GetBalance(record) - paidBefore);
                // Skips an invoice once nothing is left, or when its balance less earlier applies
                // is zero or less.
                if (apply <= 0)
                    continue;
                ar.CreateOrModifyApply(payment, record, cache.LoggedInEmpNid, apply);
                applied.Add(string.Format("  applied {0} to {1}", FormatAmount(apply), record.FullDescription));
                left -= apply;
            }
            // The payment is recorded for the customer before the receivable changes are posted to
            // the open upload.
            cache.RecordOffInvoicePayment(customer.RecNid, payment);
            ar.PostChangesToUpload(cache.MobileUpload);

            var outp = session.Out;
            outp.WriteLine("payment {0} from {1} {2}: {3}", payment.PaymentNumber, customer.RecNid, customer.RecName, payment.GetDescription());
            foreach (var line in applied)
                outp.WriteLine(line);
            // Whatever no open invoice absorbed is printed as unapplied.
            if (left > 0)
                outp.WriteLine("  unapplied {0}", FormatAmount(left));
            // The balance comes from the available-credit calculation after the payment and its
            // applies are in place.
            outp.WriteLine("balance {0}", FormatAmount(cache.GetAvailableCreditInfo(customer.RecNid, 0, 0, 0).NewBalance));
        }

        /// <summary>
        /// truck: the truck's levels (loaded, added, cut, sold, returned, expected) and what is
        /// available for sale, after the loads and sales recorded.
        /// </summary>
        static void Truck(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            // Only items that have levels, sorted by item name.
            var levels = new TruckLevels(cache, cache.OrderCalculatorCache).GetLevels(TruckLevels.eFilter.AllWithLevels, TruckLevels.eSort.ItemRecName);
            var available = new AvailableInventory(cache, true, 0, 0, 0, 0);
            // Availability for every printed item is taken in the route warehouse.
            int whseNid = cache.MobileDownload.HandheldRecord.RouteWhseNid;
            session.Out.WriteLine("truck {0}", cache.MobileDownload.Truck(cache.MobileDownload.HandheldRecord.TrkNid).RecName);
            foreach (var level in levels)
                session.Out.WriteLine("  {0} {1}: loaded {2} added {3} cut {4} sold {5} returned {6} expected {7} available {8}", level.ItemNid, level.ItemRecName,
                    level.Beg, level.Add, level.Cut, level.Used, level.Ret, level.Exp, available.GetAvailableQtyForItemNid(whseNid, level.ItemNid));
        }

        /// <summary>
        /// count ITEMNID=QTY ...: a truck count; each expected item not named counts as none.
        /// Saved to the upload and printed with its over/short.
        /// </summary>
        static void Count(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            // All item words are parsed and checked before the count context is created.
            var counted = GetItemQtyArgs(cache, args);
            // The context holds the truck's count lines for the handheld's truck, read by the loop
            // below.
            var context = new TruckCountContext(cache, cache.OrderCalculatorCache, cache.LoggedInEmpNid, cache.MobileDownload.HandheldRecord.TrkNid, true);
            foreach (var itemQty in counted)
            {
                // An item already on the count gets its counted quantity replaced. Any other item
                // is added as a new line with the typed quantity.
                var line = context.TruckCount.Lines.FirstOrDefault(x => x.ItemNid == itemQty.Key);
                if (line == null)
                    context.TruckCount.AddLine(new TruckCountLine(cache, itemQty.Key, itemQty.Value, 0));
                else
                    line.QtyCounted = itemQty.Value;
            }
            // Saved to the open upload; the name states it is skipped for an empty count.
            context.SaveTruckCountToUploadIfNotEmpty(cache.MobileUpload);
            session.Out.WriteLine(context.TruckCount.ToString());
            foreach (var line in context.TruckCount.Lines)
                session.Out.WriteLine("  {0} {1}: counted {2} expected {3} over/short {4}", line.ItemNid, line.ItemRecName, line.QtyCounted, line.QtyExpected, line.QtyOS);
        }

        /// <summary>
        /// transfer load|unload ITEMNID=QTY ...: a finished transfer from the route warehouse onto
        /// the truck (load) or from the truck to its return warehouse (unload), recorded in the
        /// upload.
        /// </summary>
        static void Transfer(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            // The first word must be exactly "load" or "unload" (case-sensitive), followed by at
            // least one item word.
            if (args.Count < 2 || (args[0] != "load" && args[0] != "unload"))
                throw new ArgumentException("usage: transfer load|unload ITEMNID=QTY ...");
            bool load = args[0] == "load";
            var handheld = cache.MobileDownload.HandheldRecord;
            // The ticket number is the next free transfer number.
            var transfer = new ItemTransfer(cache.OrderCalculatorCache, cache.GetNextAvailableTransferNumber(), true);
            int empNid = cache.LoggedInEmpNid;
            // The logged-in employee fills all four roles.
            transfer.EnteredByNid = transfer.WaybilledByNid = transfer.VerifiedByNid = transfer.ConfirmedByNid = empNid;
            // The chained assignment gives all five dates one DateTime.Now value.
            transfer.EnteredDate = transfer.WaybilledDate = transfer.VerifiedDate = transfer.ConfirmedDate = transfer.ExpectedTransferDate = DateTime.Now;
            // Recorded as already finished, not as a transfer awaiting steps.
            transfer.Status = ItemTransfer.eStatus.Finished;
            if (load)
            {
                // A load moves stock from the route warehouse onto the handheld's truck, received
                // by the logged-in employee.
                transfer.TransferTicketType = ItemTransfer.eTransferTicketType.Load;
                transfer.ToEmpNid = empNid;
                transfer.FromWhseNid = handheld.RouteWhseNid;
                transfer.ToTrkNid = handheld.TrkNid;
            }
            else
            {
                // An unload is recorded as a cuts ticket from the truck, sent by the employee, to
                // the truck's return warehouse.
                transfer.TransferTicketType = ItemTransfer.eTransferTicketType.Cuts;
                transfer.FromEmpNid = empNid;
                transfer.FromTrkNid = handheld.TrkNid;
                transfer.ToWhseNid = cache.MobileDownload.Truck(handheld.TrkNid).ReturnWhseNid;
            }
            foreach (var itemQty in GetItemQtyArgs(cache, args.Skip(1)))
                transfer.AddLine(new ItemTransferLine(cache) { ItemNid = itemQty.Key, QtyShipped = itemQty.Value }, null);
            // Added to the open upload, or replacing a transfer already held there.
            cache.MobileUpload.AddOrReplaceItemTransfer(transfer);
            session.Out.WriteLine("transfer {0} ({1}) recorded", transfer.TicketNumber, transfer.TransferTicketType);
            foreach (var line in transfer.Lines)
                session.Out.WriteLine("  {0} {1}: {2}", line.ItemNid, line.ItemRecName, line.QtyShipped);
        }

        /// <summary>
        /// inspect ITEM=OK|FAIL ... [ODOMETER]: a driver's truck inspection of the inspection items
        /// (RecNid or RecKey), the day's first being the beginning-of-day one; a failed item is a
        /// defect. Recorded in the upload.
        /// </summary>
        static void Inspect(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            if (args.Count == 0)
                throw new ArgumentException("usage: inspect ITEM=OK|FAIL ... [ODOMETER]");
            var download = cache.MobileDownload;
            // Stays 0 when no odometer word is given.
            int odometer = 0;
            var defects = new List<int>();
            foreach (var word in args)
            {
                var parts = word.Split('=');
                // A bare all-digit word is the odometer reading. If several are given, the last
                // one wins.
                if (parts.Length == 1 && word.All(char.IsDigit))
                {
                    odometer = ParseNumber(word);
                    continue;
                }
                // A word without '=', or with more than one, yields an empty result and is
                // rejected. Upper-casing lets "ok" and "fail" through.
                var result = parts.Length == 2 ? parts[1].ToUpperInvariant() : "";
                if (result != "OK" && result != "FAIL")
                    throw new ArgumentException("expected ITEM=OK or ITEM=FAIL: " + word);
                // An inspection item matches on its key ignoring case, or on its number written
                // exactly as digits.
                var item = download.AllTIItems.FirstOrDefault(x => x.RecKey.Equals(parts[0], StringComparison.OrdinalIgnoreCase) || x.RecNid.ToString(CultureInfo.InvariantCulture) == parts[0]);
                if (item == null)
                    throw new ArgumentException("no inspection item " + parts[0]);
                // Only failed items are kept; passed items need no record.
                if (result == "FAIL")
                    defects.Add(item.RecNid);
            }
            int trkNid = download.HandheldRecord.TrkNid;
            // The first inspection of the day is the one made when no start-of-day inspection is
            // found yet. Any later one is marked end of day.
            bool beginningOfDay = new DeliveryRouteService(cache).MostRecentStartOfDayInspection() == null;
            // The condition text is the localized failed message when any item failed, otherwise
            // the localized passed message.
            var inspection = new TruckInspection(cache.GetNextTruckInspectionNid(), DateTime.Now, cache.LoggedInEmpNid, trkNid, odometer,
                defects.Any() ? eoLocale.GetText("Failed: Maintenance required") : eoLocale.GetText("Passed"), "", true, false, defects, 0m, download.Truck(trkNid).RecKey, "")
            {
                BeginningOfDayInspection = beginningOfDay,
                EndOfDayInspection = !beginningOfDay,
                SignatureVectors = new SignatureVector[0],
            };
            cache.MobileUpload.AddOrReplaceTruckInspection(inspection);
            // Logged with the same beginning/end flags set on the inspection.
            SessionLogHelper.LogSaveTruckInspection(cache, beginningOfDay, !beginningOfDay);
            session.Out.WriteLine("truck inspection {0} ({1} of day) of {2}: {3}", inspection.TIInspectionNid, beginningOfDay ? "beginning" : "end", inspection.TruckNumber, inspection.TruckCondition);
            // Lists every inspection item, not just the ones named in the words.
            foreach (var item in download.AllTIItems)
                session.Out.WriteLine("  {0} {1}: {2}", item.RecKey, item.RecName, inspection.HasDefect(item.RecNid) ? "defect" : "ok");
        }

        /// <summary>
        /// survey CUSNID SURVEYNID ANSWER ...: answers the survey's questions in order (those its
        /// conditions show) and saves it through UxSurveyHelper.
        /// </summary>
        static void Survey(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            if (args.Count < 3)
                throw new ArgumentException("usage: survey CUSNID SURVEYNID ANSWER ...");
            var customer = GetCustomerArg(cache, args[0]);
            // The survey is found by number and must list this customer, else the command stops.
            var surveyRecord = cache.MobileDownload.AllUxSurveys.FirstOrDefault(x => x.UxSurveyNid == ParseNumber(args[1]));
            if (surveyRecord == null || !surveyRecord.CusNids.Contains(customer.RecNid))
                throw new ArgumentException(string.Format("no survey {0} for customer {1}", args[1], customer.RecNid));
            var helper = new UxSurveyHelper(cache);
            var survey = UxSurveyHelper.GetUxSurvey(cache, customer.RecNid, surveyRecord.UxSurveyNid);
            // Answers are consumed in order, one per displayed question.
            var answers = new Queue<string>(args.Skip(2));
            foreach (var question in survey.SurveyQuestions)
            {
                // A hidden question takes no answer. Display is checked in question order, after
                // earlier answers are set. Example: questions Q1, Q2 (hidden) and Q3 with answers
                // "y 5" give Q1 "y" and Q3 "5". Once the answers run out, the rest stay
                // unanswered.
                if (answers.Count == 0 || !helper.ShouldDisplayQuestion(survey, question))
                    continue;
                question.Answer = GetSurveyAnswer(question, answers.Dequeue());
                question.QuestionWasAnswered = question.QuestionWasJustAnswered = true;
            }
            // Left-over answers stop the command before SaveSurvey, so nothing is saved.
            if (answers.Count > 0)
                throw new ArgumentException("more answers than questions");
            helper.SaveSurvey(survey);

            // The last result for this survey in the customer's upload results is the one just
            // saved, and it supplies the ticket number.
            var results = cache.MobileUpload.GetUxSurveysResultsForCustomer(customer.RecNid).Last(x => x.UxSurveyNid == survey.UxSurveyNid);
            session.Out.WriteLine("survey {0} {1} for {2}: ticket {3}, {4}", survey.UxSurveyNid, survey.SurveyName, customer.RecName, results.TicketNumber,
                helper.GetSurveyCompleted(results) ? "complete" : "incomplete");
            foreach (var question in survey.SurveyQuestions)
                session.Out.WriteLine("  {0} {1}", question.SurveyQuestionText, survey.GetAnswerStringForDescription(cache, question, question.Answer));
        }

        /// <summary>
        /// An answer typed for a question, as the question's type holds it.
        /// </summary>
        static object GetSurveyAnswer(SurveyQuestion question, string text)
        {
            switch (question.SurveyQuestionType)
            {
                case QuestionType.YesNoQuestion:
                    // Accepts yes, y, no or n in any case. Other text breaks out to the throw at
                    // the end.
                    if (text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text.Equals("y", StringComparison.OrdinalIgnoreCase))
                        return true;
                    if (text.Equals("no", StringComparison.OrdinalIgnoreCase) || text.Equals("n", StringComparison.OrdinalIgnoreCase))
                        return false;
                    break;
                case QuestionType.IntegerQuestion:
                    // A whole number such as "7"; anything else throws from int.Parse.
                    return ParseNumber(text);
                case QuestionType.DecimalQuestion:
                case QuestionType.MoneyQuestion:
                case QuestionType.PercentQuestion:
                    // Decimal, money and percent all parse as invariant decimals, so a percent is
                    // typed as a plain number like "12.5".
                    return decimal.Parse(text, NumberStyles.Number, CultureInfo.InvariantCulture);
                case QuestionType.TextQuestion:
                    return text;
                case QuestionType.DateQuestion:
                    // Exactly eight digits, year then month then day; any other form throws
                    // FormatException.
                    return DateTime.ParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture);
                case QuestionType.ChoiceQuestion:
                    // The zero-based position of the matching choice, ignoring case: with choices
                    // Red and Blue, "blue" gives 1.
                    int choice = question.SurveyQuestionChoices.FindIndex(x => x.Equals(text, StringComparison.OrdinalIgnoreCase));
                    if (choice >= 0)
                        return choice;
                    break;
                default:
                    // Question types not listed above cannot be answered from the command line.
                    throw new ArgumentException("cannot answer this question here: " + question.SurveyQuestionText);
            }
            // Reached only through a break: an unrecognised yes/no or an unmatched choice.
            throw new ArgumentException(string.Format("not an answer to \"{0}\": {1}", question.SurveyQuestionText, text));
        }

        /// <summary>
        /// note CUSNID TEXT: a customer note recorded in the upload.
        /// </summary>
        static void Note(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            if (args.Count < 2)
                throw new ArgumentException("usage: note CUSNID TEXT");
            var customer = GetCustomerArg(cache, args[0]);
            // Every word after the customer is rejoined with single spaces as the note text.
            var note = new CustomerNote(customer.RecNid, DateTime.Now, cache.LoggedInEmpNid, false, false, string.Join(" ", args.Skip(1)));
            cache.MobileUpload.AddOrReplaceCustomerNote(note, true);
            session.Out.WriteLine("note for {0} {1}: {2}", customer.RecNid, customer.RecName, note.Note);
            // The count covers every note the cache holds for the customer, the new one included.
            session.Out.WriteLine("{0} notes for the customer", cache.GetAllCustomerNotes(customer.RecNid).Count());
        }

        /// <summary>
        /// retail CUSNID ITEMNID PRICE: the customer's retail price of the item set by hand,
        /// recorded in the upload; prints the retail price RetailPrices now gives.
        /// </summary>
        static void Retail(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            if (args.Count != 3)
                throw new ArgumentException("usage: retail CUSNID ITEMNID PRICE");
            var customer = GetCustomerArg(cache, args[0]);
            var itemNid = GetItemNidArg(cache, args[1]);
            // Invariant decimal, as for payments.
            decimal price = decimal.Parse(args[2], NumberStyles.Number, CultureInfo.InvariantCulture);
            cache.MobileUpload.AddOrReplaceMobileRetailPriceOverride(new RetailPriceOverride(customer.RecNid, itemNid, price));
            // RetailPrices is built after the override is added, so the price and override flag
            // printed are read with it in the upload.
            var retailPrices = new RetailPrices(cache, customer.RecNid);
            // A null price prints as "none".
            var retailPrice = retailPrices.GetRetailPrice(itemNid, null, null);
            session.Out.WriteLine("retail price of {0} {1} at {2} {3}: {4}{5}", itemNid, cache.MobileDownload.ItemRecord(itemNid).RecName, customer.RecNid, customer.RecName,
                retailPrice == null ? "none" : FormatAmount(retailPrice.Value), retailPrices.IsOverride(itemNid) ? " (override)" : "");
        }

        static Customer GetCustomerArg(MobileCache cache, string cusNid)
        {
            int nid = ParseNumber(cusNid);
            // Checks the customer exists in the download before Customer(nid) fetches it, so an
            // unknown number gives a readable error.
            if (!cache.MobileDownload.AllCustomers.Any(x => x.RecNid == nid))
                throw new ArgumentException("no customer " + cusNid);
            return cache.MobileDownload.Customer(nid);
        }

        static int GetItemNidArg(MobileCache cache, string itemNid)
        {
            int nid = ParseNumber(itemNid);
            // Same existence check for items; only the number is returned.
            if (!cache.MobileDownload.AllItemRecords.Any(x => x.RecNid == nid))
                throw new ArgumentException("no item " + itemNid);
            return nid;
        }

        static int ParseNumber(string text)
        {
            // Integer style allows surrounding spaces and a leading sign. Non-digits throw
            // FormatException, and values beyond int range throw OverflowException.
            return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        static string FormatAmount(decimal amount)
        {
            // Two places with a point in any culture: 3.456 prints as 3.46 and 5 as 5.00.
            return amount.ToString("0.00", CultureInfo.InvariantCulture);
        }

        static string GetTermsName(MobileCache cache, int paymentTermsNid)
        {
            // Terms number 0 prints as "none" instead of being looked up.
            return paymentTermsNid == 0 ? "none" : cache.MobileDownload.PaymentTerms(paymentTermsNid).RecName;
        }

        /// <summary>
        /// ITEMNID=QTY words, each item known to the database and each quantity positive.
        /// </summary>
        static List<KeyValuePair<int, int>> GetItemQtyArgs(MobileCache cache, IEnumerable<string> words)
        {
            // The pairs keep the order of the words. An item named twice stays as two pairs.
            var result = new List<KeyValuePair<int, int>>();
            foreach (var word in words)
            {
                // "12=3" gives item 12, quantity 3. Words like "12" or "12=3=1" are rejected.
                var parts = word.Split('=');
                if (parts.Length != 2)
                    throw new ArgumentException("expected ITEMNID=QTY: " + word);
                int qty = ParseNumber(parts[1]);
                // Zero is let through; only a negative quantity is refused.
                if (qty < 0)
                    throw new ArgumentException("the quantity must not be negative: " + word);
                // The item number is checked against the download after the quantity has been
                // parsed.
                result.Add(new KeyValuePair<int, int>(GetItemNidArg(cache, parts[0]), qty));
            }
            return result;
        }
    }
}
