using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using sollevik.VendLib;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase
    {
    public partial class MobileCache : IDatabaseCache
        {
        /// <summary>
        /// Collects the customer's other order lines on the same driver and sales history date, so
        /// minimum quantities can be judged across orders. The order being edited is excluded only
        /// from the current upload, while prior uploads are searched in full. Discount-only lines
        /// are left out. Returns empty when there is no current upload.
        /// </summary>
        public TinyOrderLineInfo[] GetRelatedOrderLinesForMinimumOrderQuantities(int orderNumber, int cusNid, int drvEmpNid, DateTime shippedDate)
            {
            if (MobileUpload == null) return new TinyOrderLineInfo[0];

            IEnumerable<OrderBlob> allOrderBlobs =
                MobileUpload.Orders
                .Where(x => x.ToCusNid == cusNid && x.OrderNumber != orderNumber)
                .Concat
                    (
                    PriorMobileUploads.SelectMany(x => x.Orders.Where(y => y.ToCusNid == cusNid))
                    );

            IEnumerable<Order> allOrders =
                allOrderBlobs
                .SelectMany
                    (
                    x => MobileOrderParser.FromBlob(this, orderCalculatorCache, x.Blob).GetPartitionedOrders()
                    )
                .Where(x => x.DrvEmpNid == drvEmpNid && x.SalesHistoryDate == shippedDate );

            return allOrders.SelectMany(order => order.OrderLines.Where(line => !line.IsDiscountOnlyLine).Select(line => new TinyOrderLineInfo(line)))
                .ToArray();
            }


        /// <summary>
        /// Gathers non-voided orders for the customer that share the delivery charge and driver.
        /// Off-truck orders count regardless of date; other orders must fall on the same calendar
        /// day (time ignored). Returns empty when there is no current upload.
        /// </summary>
        public IEnumerable<TinyOrderLineWithPricingInfo> GetRelatedOrderLinesForDeliveryCharge(int orderNumber, int cusNid, int drvEmpNid, int deliveryChargeNid, DateTime salesHistoryDate, OrderCalculatorCache orderCalculatorCache)
            {
            if (MobileUpload == null) return Enumerable.Empty<TinyOrderLineWithPricingInfo>();

            IEnumerable<OrderBlob> delCharOrdersForCustomer = 
                GetAllDownloadedAndUploadedOrders(cusNid)
                .Where
                    (
                    x => x.OrderNumber != orderNumber
                    && x.DeliveryChargeNid == deliveryChargeNid
                    && x.DrvEmpNid == drvEmpNid
                    && ( x.IsOffTruck || x.SalesHistoryDate.Date == salesHistoryDate.Date)
                    && !x.IsVoided
                    );

            // The result is materialised so the orders are filtered once, not again on every
            // enumeration.
            return delCharOrdersForCustomer.SelectMany(orderBlob => orderBlob.Lines, OrderBlob.CreateTinyOrderLine).ToArray();
            }


        /// <summary>
        /// Returns 0 when there is no download or the delivery-charge plugin is absent; otherwise
        /// the customer's delivery-charge payment term nid.
        /// </summary>
        public int GetCustomerDeliveryChargePaymentTermNid(int cusNid)
            {
            if (mobileDownload == null) return 0;

            if (IsDeliveryChargePluginInstalled == false) return 0;

            return mobileDownload.Customer(cusNid).DeliveryChargePaymentTermNid;
            }

        

        public IEnumerable<TapLocSurveyEntry> GetTapLocationsForCustomer(int cusNid)
            {
            // The newest upload that touched this customer's tap surveys holds the complete
            // current list for that customer, so older uploads and the download are ignored once
            // one is found.
            foreach (MobileUpload x in AllMobileUploads.Reverse())
                {
                if (x.HasUpdatedTapSurveysForCustomer(cusNid))
                    {
                    return x.GetTapSurveyEntriesForCustomer(cusNid);
                    }
                }

            // Ok, nothing was found in any of the old updates
            // Default to using the data from the MobileDownload (notice that in this same
            // order the download is simply BEFORE the old ("prior") mobile uploads.

            var tapLocationList = from tapLocation in this.MobileDownload.AllTapLocations where tapLocation.CusNid == cusNid select tapLocation;
            // Entries built from the download carry DateTime.Now as their time, so the time
            // differs between calls for the same location.
            return tapLocationList.Select(tapLocation =>
                {
                var tapBrandNidArray = this.MobileDownload.TapHandlesLocations.GetTapBrandNidsForTapHandleLocationNid(tapLocation.RecNid);
                var tapHandleAtLocationList = this.MobileDownload.TapHandlesLocations.GetTapHandlesAtLocation(tapLocation.RecNid);
                var tapHandlePermanentList = from x in tapHandleAtLocationList where x.IsPermanent select x.TapHandleItemNid;
                return new TapLocSurveyEntry(
                    tapLocation.RecNid,
                    tapLocation.RecName,
                    tapLocation.CusNid,
                    tapLocation.MostRecentSurveyEmpNid,
                    DateTime.Now,
                    tapBrandNidArray,
                    tapHandlePermanentList.ToArray()
                    );
                });
            }


        /// <summary>
        /// Rebuilds the customer's tap survey in the current upload without one location. The
        /// surviving entries are read before the delete, because GetTapLocationsForCustomer would
        /// otherwise see the emptied current upload. ToDictionary throws if two entries share a
        /// location nid.
        /// </summary>
        public void RemoveSingleTapLocationInUpload(int cusNid, int tapLocationNid)
            {
            var neededEntries = GetTapLocationsForCustomer(cusNid).ToDictionary(entry => entry.TapLocationNid);
            neededEntries.Remove(tapLocationNid);

            // After this the current upload holds the full list for the customer, even when that
            // list is empty, and it overrides every older source.
            MobileUpload.DeleteAllTapSurveyEntriesForCustomer(cusNid);

            foreach (TapLocSurveyEntry entry in neededEntries.Values)
                {
                MobileUpload.AddTapSurveyEntry(entry);
                }
            }



        /// <summary>
        /// Returns true once any tap location is known for the customer, either downloaded or
        /// recorded in any upload.
        /// </summary>
        public static bool HasTapSurveyBeenCompleted(int CusNid, MobileDownload download, MobileUpload upload, MobileUpload[] priorUploads )
            {
            // First check the original mobile download 
            var tapLocationList = from tapLocation in download.AllTapLocations where tapLocation.CusNid == CusNid select tapLocation;
            if (tapLocationList.Any()) 
                {
                return true;
                }

            var uploadList = priorUploads.ConcatSingle(upload);

            // Now check any uploaded tap locations
            // no need to check if the count is 0 (we know that it isn't because of the
            // ConcatSingle() done above (which guarantees at least 1 item in the array above
            if (uploadList.Any(u => u.HasUpdatedTapSurveysForCustomer(CusNid)))
                {
                return true;
                }

            // Otherwise, (still no values for tap location recorded for this
            // customer) return false
            return false;
            }




        public void RecordOffInvoicePayment(int CusNid, MobilePayment mobilePayment)
            {
            // This must be read before the payment is added, since afterwards the number would
            // always be found and every save would be logged as an update.
            bool editingExistingPayment = this.AllMobileUploads.Any(x => x.PaymentNumberOnFileForCustomer(mobilePayment.CusNid, mobilePayment.PaymentNumber));

            MobileUpload.AddOrReplaceMobilePayment(mobilePayment);

            string header = (editingExistingPayment ? "Updated off-invoice payment #" : "Recorded new off-invoice payment #");
            MobileUpload.AddSessionLogEntry(CusNid, null, header + mobilePayment.PaymentNumber.ToString() + ": " + mobilePayment.PaymentAmount.ToString("C"));
            }

        



        public class AllowedPaymentInfo 
            {
            public bool AllowCheck { get; set; }
            public bool AllowCash { get; set; }
            public bool AllowCoupon { get; set; }
            public bool AllowVoucher { get; set; }
            public decimal? TotalRemainingToBePaid { get; set; }
            public int? PaymentNumber { get; set; }
            }


        /// <summary>
        /// The same rules as GetAllowedPaymentInfoForOrder, but judged on the customer's payment
        /// terms, with no remaining total or payment number.
        /// </summary>
        public AllowedPaymentInfo GetAllowedPaymentInfoForOffInvoicePayment(
            Download.Employee CurrentEmployee,
            Download.Customer Customer,
            MobilePayment paymentBeingEdited
            )
            {
            AllowedPaymentInfo paymentInfo = new AllowedPaymentInfo
                {
                AllowCash = true,
                AllowCheck = true,
                AllowCoupon = true,
                AllowVoucher = true
                };
            
            // Can't have Coupon of Voucher for any paymentterms UNLESS it is a "Charge" paymentterm.
            // (Hard code this for now, SolleVik doesn't have a proper Paymentterm type for this yet)
            if (MobileDownload.IsCalroZo)
                {
                if (CustomerIsCharge(Customer) == false)
                    {
                    paymentInfo.AllowVoucher = false;
                    paymentInfo.AllowCoupon = false;
                    }
                }
            else if (CustomerIsCharge(Customer) == false && CurrentEmployee.MayChangePaymentTermsOnOrders == false)
                {
                paymentInfo.AllowVoucher = false;
                paymentInfo.AllowCoupon = false;
                }


            // If they don't allow Check, but I have it set to true, then set it to false
            if (MobileDownload.PaymentTerms(Customer.PaymentTermsNid).CashOnlyNoChecks)
                {
                paymentInfo.AllowCheck = false;
                }

            return paymentInfo;
            }


        /// <summary>
        /// A customer counts as charge if the main terms or any special terms are charge terms.
        /// </summary>
        public bool CustomerIsCharge (Download.Customer Customer)
            {
            // Any combination x that contains at least 1 paymentterm that is a charge, will be treated as a charge
            if (MobileDownload.PaymentTerms(Customer.PaymentTermsNid).IsCharge)
                {
                return true;
                }

            // This code is used by DistTool -- there (or is it messvend?) multiple paymentterms are used in the original
            // order (though this is not really being encourages for new code.
            // In any case, this is here to "cover" someone using DistTool to make an order like Credit+CreditCard for
            // an off invoice payment.
            if (Customer.SpecialPaymentTerms.Any(x => MobileDownload.PaymentTerms(x.PaymentTermsNid).IsCharge))
                {
                return true;
                }

            return false;
            }



        public AllowedPaymentInfo GetAllowedPaymentInfoForOrder
            (
            Download.Employee CurrentEmployee, 
            Order Order,
            IEnumerable<MobilePayment> paymentsNotInMobileUpload,
            MobilePayment paymentBeingEdited
            )
            {
            AllowedPaymentInfo paymentInfo = new AllowedPaymentInfo
                {
                AllowCash = true, 
                AllowCheck = true,
                AllowCoupon = true,
                AllowVoucher = true
                };
            
            // Can't have Coupon of Voucher for any paymentterms UNLESS it is a "Charge" paymentterm.
            // (Hard code this for now, SolleVik doesn't have a proper Paymentterm type for this yet)
            if (MobileDownload.IsCalroZo)
                {
                if (Order.IsCharge == false)
                    {
                    paymentInfo.AllowVoucher = false;
                    paymentInfo.AllowCoupon = false;
                    }
                }
            else if (Order.IsCharge == false && CurrentEmployee.MayChangePaymentTermsOnOrders == false)
                {
                paymentInfo.AllowVoucher = false;
                paymentInfo.AllowCoupon = false;
                }


            // If they don't allow Check, but I have it set to true, then set it to false
            if (MobileDownload.PaymentTerms(Order.PaymentTermsNid).CashOnlyNoChecks)
                {
                paymentInfo.AllowCheck = false;
                }


            // Calculate the total remaining to be paid
            paymentInfo.TotalRemainingToBePaid = Order.TotalChargedOrCredited - paymentsNotInMobileUpload.Sum(x => x.PaymentAmount);
            
            // Total remaining means with the prior payment
            if (paymentBeingEdited != null)
                {
                paymentInfo.TotalRemainingToBePaid += paymentBeingEdited.PaymentAmount;
                }

            // Calculate the next payment number to use
            if (paymentBeingEdited != null)
                {
                paymentInfo.PaymentNumber = paymentBeingEdited.PaymentNumber;
                }
            else
                {
                // A new payment takes the higher of the next payment number and the largest number
                // among paymentsNotInMobileUpload.
                paymentInfo.PaymentNumber = GetNextPaymentNumber();

                // But check each payment, if some other payment has a higher payment number, then set it to that
                // This is to ensure that if one payment is sucessfully recorded, then you use that, even if 
                // its a quicksell or DC or something (or a viewOrders payment was done but written to mobileUpload
                // but then the user immediately hit back button, etc.  To be safe, just use the latest number.  There
                // will never be "gaps" in payment numberings this way, so that makes it more foolproof for backoffice code
                foreach (MobilePayment payment in paymentsNotInMobileUpload)
                    {
                    if (payment.PaymentNumber > paymentInfo.PaymentNumber)
                        {
                        paymentInfo.PaymentNumber = payment.PaymentNumber;
                        }
                    }
                }

            return paymentInfo;
            }



        

        public string GetRetailerListSectionName(RetailerListSection RetailerListSection)
            {
            // A nid of 0 means no section, so an empty name is returned; unhandled section kinds
            // also give an empty name.
            if (RetailerListSection.SectionRecNid == 0)
                return "";

            switch (RetailerListSection.SectionBy)
                {
                case eRetailerListSectionBy.Brand:
                    return mobileDownload.Brand(RetailerListSection.SectionRecNid).RecName;

                case eRetailerListSectionBy.Country:
                    return mobileDownload.Country(RetailerListSection.SectionRecNid).RecName;

                case eRetailerListSectionBy.Manual:
                    return RetailerListSection.ManualSectionName;

                case eRetailerListSectionBy.Package:
                    return mobileDownload.Package(RetailerListSection.SectionRecNid).RecName;

                case eRetailerListSectionBy.Category:
                    return mobileDownload.Category(RetailerListSection.SectionRecNid).RecName;

                default:
                    return "";
                }
            }


        public eRetailerListCategory GetRetailerListCategory(RetailerList RetailerList)
            {
            return GetRetailerListCategory(RetailerList.RetailerListTypeNid);
            }


        public eRetailerListCategory GetRetailerListCategory(int RetailerListTypeNid)
            {
            // A type nid of 0 is treated as a manual order list, with no lookup.
            if (RetailerListTypeNid == 0)
                return eRetailerListCategory.IsList;

            return MobileDownload.RetailerListType(RetailerListTypeNid).RetailerListCategory;
            }








        /// <summary>
        /// The newest planogram whose preseller notify date is today or earlier; null when none has
        /// reached its date.
        /// </summary>
        public CustomerRetailPlanogram GetActiveCustomerRetailPlanogram(int cusNid)
            {
            var cusRetPlans = GetCustomerRetailPlanogramInfoForCustomer(cusNid).Where(x => x.NotifyPresellerDate <= ShortDate.Today);
            if (!cusRetPlans.Any()) 
                return null;

            return cusRetPlans.MaxBy(x => x.NotifyPresellerDate);            
            }



        // I need ALL occurrences, so I cannot use a dictionary
        // Unless I can sort these lines by retPlan and Dl or something.  I have
        // to hold off on this approach until the code is more set in stone.
        public IEnumerable<CustomerRetailPlanogram> GetCustomerRetailPlanogramInfoForCustomer(int cusNid)
            {
            IEnumerable<MobileUpload> uploadsWithNewestFirst = AllMobileUploads.Reverse();
            IEnumerable<CustomerRetailPlanogram> retailPlanogramInfosWithNewestFirst =
                uploadsWithNewestFirst
                .SelectMany(upload => upload.CustomerRetailPlanograms)
                .Concat(MobileDownload.AllCustomerRetailPlanograms);

            var witnessedRetailPlanogramNids = new System.Collections.Generic.HashSet<int>();

            // Entries come newest upload first and the download last, so the first entry seen for
            // each planogram nid wins and older copies of the same planogram are dropped.
            foreach (CustomerRetailPlanogram x in retailPlanogramInfosWithNewestFirst)
                {
                if (x.CusNid == cusNid)
                    {
                    bool firstOccurence = witnessedRetailPlanogramNids.Add(x.RetailPlanogramNid);
                    if (firstOccurence)
                        {
                        yield return x;
                        }
                    }
                }
            }



        public DisplayLocation GetDisplayLocation(int displayLocationNid)
            {
            // The download is searched last, so a location edited on the device shadows the
            // downloaded copy; null when the nid is found nowhere.
            var displayLocationsWithNewestFirst = AllMobileUploads.Reverse().SelectMany(upload => upload.DisplayLocations).Concat(MobileDownload.AllDisplayLocations);
            return displayLocationsWithNewestFirst.FirstOrDefault(location => location.DisplayLocationNid == displayLocationNid);
            }


        public IEnumerable<DisplayLocation> GetDisplayLocationsForCustomer(int cusNid)
            {
            IEnumerable<MobileUpload> uploadsWithNewestFirst = AllMobileUploads.Reverse();
            IEnumerable<DisplayLocation> displayLocationsWithNewestFirst =
                uploadsWithNewestFirst
                .SelectMany(upload => upload.DisplayLocations)
                .Concat(MobileDownload.AllDisplayLocations);

            var witnessedDisplayLocationNids = new System.Collections.Generic.HashSet<int>();

            // The newest copy of each display location wins: the HashSet keeps only the first
            // occurrence of a nid while walking uploads newest first, then the download.
            foreach (DisplayLocation x in displayLocationsWithNewestFirst)
                {
                if (x.CusNid == cusNid)
                    {
                    bool firstOccurrence = witnessedDisplayLocationNids.Add(x.DisplayLocationNid);
                    if (firstOccurrence)
                        {
                        yield return x;
                        }
                    }
                }
            }



        // This relies on the basic rule "if it has a negative nid, it is a new display location"
        // Now, most of the time this is right.  However, the negative nids could have super low
        // min limits.  So perhaps the rule should be:
        // "if the nid is LESS than -1,000,000, it is a new display location"
        // It is a good idea not to re-use recNids across databases.
        public int GetNewDisplayLocationNid()
            {
            int lowestDisplayLocationNid =
                (
                from displayLocation in AllMobileUploads.SelectMany(upload => upload.DisplayLocations).Concat(MobileDownload.AllDisplayLocations)
                where displayLocation.DisplayLocationNid < 0
                select displayLocation.DisplayLocationNid
                ).DefaultIfEmpty().Min();
            
            // now this will always return some nidMin value that is guaranteed to be unique
            return lowestDisplayLocationNid - 1;
            }



        // The old code was hacked to simply work in the sense that it looked at
        // every displayLocation (repeated across every download), and found the first
        // one that had the same ID.  This so the "AddRecord" screen would show previously
        // recorded values before anything was recorded the first time to make sure
        // that other people were not recording the same things.
        //
        // The ineffeciencies of the old code are allowed to remain in dbCache, because we want
        // to preserve the old dbCache interface until all of the other code has been
        // adapted / changed to work with the new code.  It would simply require too much
        // work to atempt to change all the rest of the code like Product or Customer at
        // this point.
        //
        public DisplayLocationSurvey GetMostRecentDisplayLocationSurvey(int displayLocationNid)
            {
            // Uploads are searched newest first and the download last, so the first match is the
            // most recent survey; null when the location has never been surveyed.
            IEnumerable<MobileUpload> uploadsWithNewestFirst = AllMobileUploads.Reverse();
            IEnumerable<DisplayLocationSurvey> surveysWithNewestFirst =
                uploadsWithNewestFirst
                .SelectMany(upload => upload.DisplayLocationSurveys)
                .Concat(MobileDownload.AllDisplayLocationSurveys);

            return surveysWithNewestFirst.FirstOrDefault(survey => survey.DisplayLocationNid == displayLocationNid);
            }




        // This relies on the basic rule "if it has a negative nid, it is a new survey"
        // Now, most of the time this is right.  However, the negative nids could have super low
        // min limits.  So perhaps the rule should be:
        // "if the nid is LESS than -1,000,000, it is a new survey"
        // It is a good idea not to re-use recNids across databases.
        public int GetNewDisplayLocationSurveyNid()
            {
            int lowestDisplayLocationSurveyNid =
                (
                from displayLocation in AllMobileUploads.SelectMany(upload => upload.DisplayLocationSurveys).Concat(MobileDownload.AllDisplayLocationSurveys)
                where displayLocation.DisplayLocationSurveyNid < 0
                select displayLocation.DisplayLocationSurveyNid
                ).DefaultIfEmpty().Min();
            
            // now this will always return some nidMin value that is guaranteed to be unique
            return lowestDisplayLocationSurveyNid - 1;
            }



        /// <summary>
        /// Same scheme applied to survey lines across every survey, so a new line nid is one below
        /// the lowest negative line nid anywhere, or -1 when none exist.
        /// </summary>
        public int GetNewDisplayLocationSurveyLineNid()
            {
            int smallestDisplayLocationSurveyLineNid =
                (
                from displayLocationSurveyLine in
                    AllMobileUploads.SelectMany(upload => upload.DisplayLocationSurveys.SelectMany(survey => survey.Lines))
                    .Concat(MobileDownload.AllDisplayLocationSurveys.SelectMany(survey => survey.Lines))
                where displayLocationSurveyLine.DisplayLocationSurveyLineNid < 0
                select displayLocationSurveyLine.DisplayLocationSurveyLineNid
                ).DefaultIfEmpty().Min();

            // now this will always return some nidMin value that is guaranteed to be unique
            return smallestDisplayLocationSurveyLineNid - 1;
            }



        public IEnumerable<DisplayLocationSurvey.Line> GetRecentDisplayLocationSurveyLines()
            {
            IEnumerable<MobileUpload> uploadsWithNewestFirst = AllMobileUploads.Reverse();
            // Within each source, surveys are ordered by RecordedTime descending, but the sources
            // keep upload-newest-first then download order, so lines are not globally sorted by
            // time.
            IEnumerable<DisplayLocationSurvey.Line> surveyLinesWithNewestFirst =
                uploadsWithNewestFirst
                .SelectMany(upload => upload.DisplayLocationSurveys.OrderByDescending(survey => survey.RecordedTime).SelectMany(survey => survey.Lines))
                .Concat(this.MobileDownload.AllDisplayLocationSurveys.OrderByDescending(survey => survey.RecordedTime).SelectMany(survey => survey.Lines));

            return (surveyLinesWithNewestFirst);
            }


#if ORIGINAL_UNBUILT // needs vend product sets per equipment model and Order.createVendingPars, which exist nowhere; the built copy follows (MobileCache.CompiledIterators.cs's compiled form)
        public IEnumerable<VendingParAndOrderLine> PopulateOrderAndGetParsFromVendProductSet(Order order, int equipmentModelNid)
            {
            if (IsVendingPluginInstalled == false)
                {
                yield break;
                }

            var vendPSNArray = MobileDownload.VendProductSetNidsForEquipmentModel(equipmentModelNid);

            // At most 19 product sets are read (indexes 0 to 18), and fewer when the array is
            // shorter. A zero entry is skipped, so unused slots produce no pars.
            for (int i = 0; (i <= 18) && (vendPSNArray.Length > i); i++)
                {
                int vendProductSetNid = vendPSNArray[i];

                if (vendProductSetNid != 0)
                    {
                    foreach (VendingParAndOrderLine parProdAndOrderLine in
                        order.createVendingPars(MobileDownload.VendProductSet(vendProductSetNid), 1))
                        {
                        yield return parProdAndOrderLine;
                        }
                    }
                }
            }
#endif

        /// <summary>
        /// Pairs the order with the vend product set of its warehouse (as MobileCache.CompiledIterators.cs's
        /// compiled form of this method does): an empty order gets one new zero line per family
        /// of the set (the family itself when the model fills in cases, else its smallest pack);
        /// an order with lines is paired with the set by position, and only when the counts
        /// match. Product sets carry no pars, so each par reads 0 units.
        /// </summary>
        public IEnumerable<VendingParAndOrderLine> PopulateOrderAndGetParsFromVendProductSet(Order order, int equipmentModelNid)
            {
            if (IsVendingPluginInstalled == false)
                {
                yield break;
                }

            bool fillInCases = MobileDownload.EquipmentModel(equipmentModelNid).VendFillsAreInCases;
            int productSetNid = GetVendProductSetNid(order.HostWhseNid);
            var entries = GetProductSetAltPackFamilyNidSet(productSetNid, false)
                .Select(x => new { ItemNid = fillInCases ? x : FindSmallestAltPack(x), Par = 0 }).ToArray();

            if (!order.OrderLines.Any())
                {
                foreach (var entry in entries)
                    {
                    var line = order.AddOrderLine(fillInCases ? MobileDownload.ItemRecord(entry.ItemNid).AltPackFamilyNid : entry.ItemNid, 0, 0);
                    yield return new VendingParAndOrderLine { Line = line, Par = string.Format("{0} units", entry.Par) };
                    }
                yield break;
                }

            if (order.OrderLines.Count != entries.Length)
                {
                yield break;
                }
            for (int i = 0; i < order.OrderLines.Count; i++)
                {
                yield return new VendingParAndOrderLine { Line = order.OrderLines[i], Par = string.Format("{0} units", entries[i].Par) };
                }
            }





        /// <summary>
        /// Returns false when the vending plugin is absent or the equipment has no model (nid 0);
        /// otherwise the model's setting.
        /// </summary>
        public bool VendFillsAreByCount(int equipNid)
            {
            if (IsVendingPluginInstalled == false)
                {
                return false;
                }

            Equipment equipment = MobileDownload.EquipmentRecord(equipNid);
            if (equipment.EquipModelNid == 0)
                {
                return false;
                }

            EquipmentModel equipModel = MobileDownload.EquipmentModel(equipment.EquipModelNid);

            return equipModel.VendFillsAreByCount;
            }




        /// <summary>
        /// Same guards as VendFillsAreByCount, reading the model's case setting instead.
        /// </summary>
        public bool VendFillsAreInCases(int equipNid)
            {
            if (IsVendingPluginInstalled == false)
                {
                return false;
                }

            Equipment equipment = MobileDownload.EquipmentRecord(equipNid);
            if (equipment.EquipModelNid == 0)
                {
                return false;
                }

            EquipmentModel equipModel = MobileDownload.EquipmentModel(equipment.EquipModelNid);

            return equipModel.VendFillsAreInCases;
            }





        }

    }
