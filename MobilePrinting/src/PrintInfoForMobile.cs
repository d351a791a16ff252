/*
 * Adapts the shared print logic to a handheld: each setting, customer, item, company, logo and
 * header lookup needed while printing is answered from the downloaded data in the mobile cache.
 * Printer settings and the last-sync time are copied from the configuration once, in the
 * constructor. Customer lookups share a one-entry cache, so repeated calls for the same customer
 * read the downloaded record only once. Company settings take over from the handheld-wide settings
 * only when the multi-company plugin is installed and a company value is set. Otherwise the
 * handheld record's value is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using sollevik.PricingLogic;
using MobileDatabase;
using MobileDatabase.Download;

using ITEM_ID = System.Int32;
using ITEM_CATEGORY_ID = System.Int32;

namespace MobilePrinting
{
    public class PrintInfoForMobile : PrintInfo
    {
        /// <summary>
        /// Source of every lookup in this class; the constructor also hands it to the base class.
        /// </summary>
        private readonly MobileCache _mobileCache;
        /// <summary>
        /// One-entry cache filled by GetCustomer; holds whichever customer was asked for last.
        /// </summary>
        private Customer _customer;

        /// <summary>
        /// Copies printer port, speed, offset and printer-kind flags from the config, and remembers
        /// the employee's name for printing.
        /// </summary>
        public PrintInfoForMobile(MobileCache mobileCache, Config config, Employee employee, PlatformData platformData)
            : base(mobileCache, config, platformData)
        {
            _mobileCache = mobileCache;
            PrinterType = config.PrinterType;
            PrinterCommPort = config.PrinterCommPort;
            CommPortSpeed = config.CommPortSpeed;
            PrinterLeftOffsetPixels = config.PrinterLeftOffsetPixels;
            PrinterIsZebraPrinter = config.PrinterIsZebraPrinter;
            PrinterIsAlvezoPrinter = config.PrinterIsAlvezoPrinter;
            // A config that has never recorded a full sync falls back to the current time.
            // GetIDORTaxableSales uses this value to choose the month it totals.
            TimeOfLastFullSync = config.LastFullSyncDateTime ?? DateTime.Now;

            CurrentEmployeeRecName = employee.RecName;
        }

        /// <summary>
        /// Does nothing when there is no cache or no upload object, so a failed print can still log
        /// without checking first.
        /// </summary>
        public override void AddSessionLogEntry(string Description)
        {
            if (_mobileCache != null && _mobileCache.MobileUpload != null)
                _mobileCache.MobileUpload.AddSessionLogEntry(Description);
        }

        public override bool EnablePOA { get { return _mobileCache.EnablePOA; } }

        public override bool HHPicklistsGroupByPackage
        {
            get { return _mobileCache.HHPicklistsGroupByPackage; }
        }

        public override bool HasItemDeliverySequences
        {
            get { return _mobileCache.HasItemDeliverySequences; }
        }

        public override bool PrintTaxBreakdownOnHandheldInvoices { get { return _mobileCache.PrintTaxBreakdownOnHandheldInvoices; } }
        public override bool PrintARBalanceOnHandheldInvoices { get { return _mobileCache.PrintARBalanceOnHandheldInvoices; } }
        public override bool PrintDeliveryDiscrepanciesOnHandheldInvoices { get { return _mobileCache.PrintDeliveryDiscrepanciesOnHandheldInvoices; } }
        public override bool PrintMergeAutoLinesOnHandheldInvoices { get { return _mobileCache.PrintMergeAutoLinesOnHandheldInvoices; } }
        public override bool HandheldShowDollarsForInvoiceReview { get { return _mobileCache.HandheldShowDollarsForInvoiceReview; } }

        public override bool IsAllied { get { return _mobileCache.IsAllied; } }

        public override bool IsNewJerseyTaxPluginInstalled { get { return _mobileCache.IsNewJerseyTaxPluginInstalled; } }
        public override bool IsUserPeerlessPluginInstalled { get { return _mobileCache.IsUserPeerlessPluginInstalled; } }
        public override bool IsOhioTaxPluginInstalled { get { return _mobileCache.IsOhioTaxPluginInstalled; } }
        public override bool IsIllinoisTaxPluginInstalled { get { return _mobileCache.IsIllinoisTaxPluginInstalled; } }
        public override bool IsCaliforniaTaxPluginInstalled { get { return _mobileCache.IsCaliforniaTaxPluginInstalled; } }
        public override bool IsUserGarlaBexPluginInstalled { get { return _mobileCache.IsUserGarlaBexPluginInstalled; } }
        public override bool IsSyrupTaxPluginInstalled { get { return _mobileCache.IsSyrupTaxPluginInstalled; } }

        public override int? InMarketOrderTypeNid { get { return _mobileCache.MobileDownload.HandheldRecord.InMarketOrderTypeNid; } }

        public override string GetBarcode(int ItemNid, string StringIfMissing)
        {
            return _mobileCache.GetBarcode(ItemNid, StringIfMissing);
        }

        /// <summary>
        /// With the plugin flag set, the name is built from the item's sales unit and pack size;
        /// otherwise it is the name of the item's package record.
        /// </summary>
        public override string GetItemPackageName(int itemNid)
        {
            var itemRecord = _mobileCache.MobileDownload.ItemRecord(itemNid);
            if (IsCokePluginInstalled) return GetCokePackageName(itemRecord.CokeSalesUnit, itemRecord.CokePackSize);
            return _mobileCache.GetPackageRecName(itemRecord.PackageNid);
        }

        public override bool MustPrintPalletInfoOnInvoice(int CusNid)
        {
            return _mobileCache.MobileDownload.Customer(CusNid).PrintPalletInfoOnInvoice;
        }

        /// <summary>
        /// Item delivery sequences are used only if the downloaded data has them and the customer
        /// does not opt out; either condition alone returns false.
        /// </summary>
        public override bool MustUseItemDeliverySequence(int cusNid)
        {
            if (!HasItemDeliverySequences) return false;
            if (GetCustomer(cusNid).HHInvoicesIgnoreItemSequence) return false;
            return true;
        }

        public override bool CuyahogaSpecialHandling
        {
            get { return _mobileCache.MobileDownload.HandheldRecord.DradavanSpecialHandling; }
        }

        /// <summary>
        /// Without the multi-company plugin the handheld-wide flag decides. With it, the company's
        /// nullable setting wins, and a null falls back to the handheld-wide flag.
        /// </summary>
        public override bool MustGroupScansheetsByPackage(int companyNid)
        {
            if (!IsMultiCompanyPluginInstalled)
                return _mobileCache.MobileDownload.HandheldRecord.GroupScansheetByPackage;
            return (_mobileCache.MobileDownload.Company(companyNid).GroupScansheetsByPackage ?? _mobileCache.MobileDownload.HandheldRecord.GroupScansheetByPackage);
        }

        /// <summary>
        /// Reloads only when no customer is cached or a different number is asked for. Asking for
        /// customers 5, 5, 7, 5 reads the downloaded record three times.
        /// </summary>
        private Customer GetCustomer(int CusNid)
        {
            if (_customer == null || _customer.RecNid != CusNid)
                _customer = _mobileCache.MobileDownload.Customer(CusNid);
            return _customer;
        }

        public override Order GetOrder(int orderNumber) { return _mobileCache.GetMobileOrder(orderNumber); }

        public override IEnumerable<ArInfoRecord> GetCustomerArInfoRecords(int cusNid) { return GetCustomer(cusNid).ArInfoRecords; }

        public override int GetCustomerSlsEmpNid(int cusNid) { return GetCustomer(cusNid).SlsEmpNid; }

        public override IEnumerable<CusPaymentApply> GetPaymentApplies(IEnumerable<int> toOrderNumbers) { return _mobileCache.GetPaymentApplies(toOrderNumbers); }
        public override IEnumerable<CusPaymentApply> GetPaymentApplies(int cusPaymentNid) { return _mobileCache.GetPaymentApplies(cusPaymentNid); }

        public override ItemPrintInfo GetItemPrintInfo(ITEM_ID itemNid)
        {
            var item = _mobileCache.GetItemInfo(itemNid);
            // A category number of 0 means no category: the name is left empty and no category
            // lookup is made.
            var itemCategoryName = item.CategoryNid == 0 ? "" : _mobileCache.MobileDownload.Category(item.CategoryNid).RecName;
            return new ItemPrintInfo
            {
                ItemNid = item.RecNid,
                RecKey = item.RecKey,
                RecName = item.RecName,
                PackName = item.PackName,
                ItemCategory = itemCategoryName,
            };
        }

        public override int GetItemDeliverySequence(int itemNid)
        {
            return _mobileCache.MobileDownload.ItemRecord(itemNid).ItemDeliverySequence;
        }

        protected override ITEM_CATEGORY_ID GetItemCatNid(ITEM_ID itemNid)
        {
            return _mobileCache.GetItemInfo(itemNid).CategoryNid;
        }

        public override string GetEquipmentPlacement(int equipNid)
        {
            return _mobileCache.MobileDownload.EquipmentRecord(equipNid).Placement;
        }

        protected override int GetEdiPartnerNid(int cusNid)
        {
            return GetCustomer(cusNid).EdiPartnerNid;
        }

        protected override Dictionary<ITEM_CATEGORY_ID, string> GetEdiTradingPartnerCategoryVendorIDs(int PartnerNid)
        {
            return _mobileCache.MobileDownload.TradingPartner(PartnerNid).CategoryVendorIDs;
        }

        /// <summary>
        /// A customer-level override, or a single-company setup, always uses the customer's format.
        /// Otherwise a company override of 0 means none and the customer's format is kept; any
        /// other value is cast to the format enum and used instead.
        /// </summary>
        public override eHandheldInvoiceFormat GetHandheldInvoiceFormat(int CusNid, int CompanyNid)
        {
            if (GetCustomer(CusNid).HasCustomerInvoiceFormatOverride || !IsMultiCompanyPluginInstalled)
                return GetCustomer(CusNid).HandheldMobileInvoiceFormat;

            return _mobileCache.MobileDownload.Company(CompanyNid).HHInvoiceFormatOverride == 0
                ? GetCustomer(CusNid).HandheldMobileInvoiceFormat
                : (eHandheldInvoiceFormat) _mobileCache.MobileDownload.Company(CompanyNid).HHInvoiceFormatOverride;
        }

        public override string GetCusPermitRecName(int permitNid)
        {
            return _mobileCache.MobileDownload.Permit(permitNid).RecName;
        }

        public override string GetCusPhoneNumber(int CusNid)
        {
            // Only the first contact record's phone number is printed; a customer with no contact
            // records gets an empty string.
            var records = _mobileCache.GetUpdatableContactRecords(CusNid);
            return records.Length > 0 ? records[0].PhoneNumber : "";
        }

        public override string GetCusLiquorLicenseNumber(int CusNid)
        {
            return _mobileCache.UpdatableCustomerRecord.GetLiquorLicenseNumber(CusNid);
        }

        public override bool GetCusBuysAlcohol(int CusNid)
        {
            return GetCustomer(CusNid).CustomerBuysAlcohol;
        }

        public override string GetCusSyrupTaxID(int CusNid)
        {
            return GetCustomer(CusNid).SyrupTaxID;
        }

        public override DateTime GetCusLiquorLicenseExpirationDate(int CusNid)
        {
            return _mobileCache.UpdatableCustomerRecord.GetLiquorLicenseExpirationDate(CusNid);
        }

        public override string GetCusLiquorLicenseTo(int CusNid)
        {
            return _mobileCache.UpdatableCustomerRecord.GetLiquorLicenseTo(CusNid);
        }

        public override string GetCusStoreNum(int CusNid)
        {
            return GetCustomer(CusNid).StoreNum;
        }

        public override bool PrintUpcInsteadOfRecKeyOnHHFlag(int CusNid)
        {
            return GetCustomer(CusNid).PrintUpcInsteadOfRecKeyOnHHFlag;
        }

        public override bool GetCusIDORFlag(int CusNid) { return GetCustomer(CusNid).IDOR; }

        public override decimal GetARBalance(int CusNid)
        {
            return GetCustomer(CusNid).ARBalance;
        }

        public override decimal GetPastDueAmount(int CusNid)
        {
            return GetCustomer(CusNid).PastDueAmount;
        }

        public override bool PrintBarcodesOnHHInvoicesFlag(int CusNid) { return GetCustomer(CusNid).PrintBarcodesOnHHInvoicesFlag; }

        public override string GetCusVendorID(int CusNid)
        {
            return GetCustomer(CusNid).VendorID;
        }

        public override bool RollAdditionalFeesIntoPrice(int CusNid)
        {
            return GetCustomer(CusNid).RollAdditionalFeesIntoPrice;
        }

        public override eSinTaxSpecialHandling GetSinTaxSpecialHandheld(int cusNid) { return GetCustomer(cusNid).SinTaxSpecialHandling; }

        /// <summary>
        /// Builds the month-to-date taxable-sales figures. ThisMonth starts from the customer's
        /// stored this-month total and adds the qualifying orders on the device. PriorMonth is the
        /// stored prior-month total. ThisOrder covers only the order being printed.
        /// </summary>
        public override IDORTaxableSales GetIDORTaxableSales(Order order)
        {
            var customer = GetCustomer(order.ToCusNid);
            // The stored totals are scaled by 100, so 12345 becomes 123.45 here.
            var ThisMonthBeforeOrder = (decimal) customer.IDORtaxableSales/100; // has to be a decimal, otherwise will be integer math div
            var PriorMonthBeforeOrder = (decimal) customer.IDORtaxableSalesPrev/100; // has to be a decimal, otherwise will be integer math div
            var ThisOrder = 0.00M;

            var TimeNow = TimeOfLastFullSync;

            // The month window starts on the first day of the month of the last full sync, not of
            // today. A sync on the 20th of a month counts orders from the 1st of that month.
            var startDate = new DateTime(TimeNow.Year, TimeOfLastFullSync.Month, 1);

            //get all previous invoices of this month for this customer
            //get all item recos for invoices and credits that are delivered or offtruck
            var BeforeOrders = _mobileCache.GetAllDownloadedAndUploadedOrders(order.ToCusNid).Where(x => (x.IsDelivered || x.IsOffTruck) && x.SalesHistoryDate >= startDate);

            foreach (var o in BeforeOrders)
            {
                // don't include this one we are printing... or doubles could occur
                if (o.OrderNumber == order.OrderNumber) continue;

                // Only lines whose item carries the IDOR flag count. A line of 3 units at 2.50
                // with a 0.25 discount adds 3 × 2.25 = 6.75.
                foreach (var ol in o.Lines.Where(x => GetItemIDORFlag(x.ItemNid)))
                {
                    var Amt = (decimal) ol.QtyShipped*(decimal) (ol.UnitPrice - ol.UnitDisc);
                    ThisMonthBeforeOrder += Amt;
                }
            }

            // The printed order's own flagged lines are summed separately into ThisOrder, using
            // the same quantity × (price − discount) formula.
            foreach (var ol in order.OrderLines.Where(x => GetItemIDORFlag(x.ItemNid)))
            {
                var Amt = ol.QtyShipped*(ol.UnitPrice - ol.UnitDisc);
                ThisOrder += Amt;
            }

            return new IDORTaxableSales
            {
                ThisMonth = ThisMonthBeforeOrder,
                PriorMonth = PriorMonthBeforeOrder,
                ThisOrder = ThisOrder
            };
        }

        private bool GetItemIDORFlag(int ItemNid)
        {
            return _mobileCache.MobileDownload.ItemRecord(ItemNid).IDOR;
        }

        public override string GetItemRetailUpc(int ItemNid) { return _mobileCache.GetRetailUPC(ItemNid); }

        public override string GetProductClassRecName(int ProductClassNid)
        {
            return _mobileCache.MobileDownload.ProductClass(ProductClassNid).RecName;
        }

        public override string GetEmpWorkPhoneNumber(int EmpNid) { return _mobileCache.MobileDownload.Employee(EmpNid).WorkPhoneNumber; }

        public override eBrandBeverageType GetItemBrandBeverageType(int itemNid)
        {
            var brandNid = _mobileCache.GetItemInfo(itemNid).BrandNid;
            // A brand number of 0 means no brand and returns the enum's zero value without a brand
            // lookup.
            if (brandNid == 0) return 0;
            var brand = _mobileCache.MobileDownload.Brand(brandNid);
            return brand.BrandBeverageType;
        }

        public override string GetItemBrandName(int itemNid)
        {
            var brandNid = _mobileCache.GetItemInfo(itemNid).BrandNid;
            // Items without a brand print the fixed text "NO BRAND" instead of a brand name.
            if (brandNid == 0) return "NO BRAND";
            var brand = _mobileCache.MobileDownload.Brand(brandNid);
            return brand.RecName;
        }

        public override PaymentTerms GetPaymentTermsRecord(int paymentTermsNid)
        {
            return _mobileCache.MobileDownload.PaymentTerms(paymentTermsNid);
        }

        public override CrvContainerInfo GetCrvContainerTypeRecord(int crvTypeNid)
        {
            var crvType = _mobileCache.MobileDownload.CrvContainerType(crvTypeNid);
            return new CrvContainerInfo(crvType.RecName, crvType.TaxRate);
        }

        public override IEnumerable<PalletLineInfo> GetPalletLineInfos(int orderNumber)
        {
            return PalletLineInfo.GetPalletLineInfoForOrder(_mobileCache, orderNumber);
        }

        public override string GetPromoCodeNameFromPromoSectionNid(int promoSectionNid)
        {
            // 0 means no promo section and gives an empty name. Otherwise the section is looked up
            // first, and its promo code record supplies the name.
            if (promoSectionNid == 0) return "";
            var promoSection = _mobileCache.MobileDownload.PromoSectionRecord(promoSectionNid);
            var promoCode = _mobileCache.MobileDownload.PromoCode(promoSection.PromoCodeNid);
            return promoCode.RecName;
        }

        /// <summary>
        /// Lines are numbered 1 to 10; any other number returns an empty string rather than
        /// failing.
        /// </summary>
        public override string GetAdvertisementLine(int i)
        {
            var handheldRecord = _mobileCache.MobileDownload.HandheldRecord;
            switch (i)
            {
                case 1: return handheldRecord.AdvertisementLine1;
                case 2: return handheldRecord.AdvertisementLine2;
                case 3: return handheldRecord.AdvertisementLine3;
                case 4: return handheldRecord.AdvertisementLine4;
                case 5: return handheldRecord.AdvertisementLine5;
                case 6: return handheldRecord.AdvertisementLine6;
                case 7: return handheldRecord.AdvertisementLine7;
                case 8: return handheldRecord.AdvertisementLine8;
                case 9: return handheldRecord.AdvertisementLine9;
                case 10: return handheldRecord.AdvertisementLine10;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// True when the multi-company plugin is installed, a company is set, and at least one of
        /// its ten header lines is non-empty. A company whose header lines are all blank falls back
        /// to the handheld headers.
        /// </summary>
        private bool CompanyHeadersAreSet()
        {
            if (!IsMultiCompanyPluginInstalled) return false;
            if (CompanyNid == 0) return false;
            var company = _mobileCache.MobileDownload.Company(CompanyNid);
            if (!string.IsNullOrEmpty(company.Company_HandheldInvoiceHeaderLine1)) return true;
            if (!string.IsNullOrEmpty(company.Company_HandheldInvoiceHeaderLine2)) return true;
            if (!string.IsNullOrEmpty(company.Company_HandheldInvoiceHeaderLine3)) return true;
            if (!string.IsNullOrEmpty(company.Company_HandheldInvoiceHeaderLine4)) return true;
            if (!string.IsNullOrEmpty(company.Company_HandheldInvoiceHeaderLine5)) return true;
            if (!string.IsNullOrEmpty(company.Company_HandheldInvoiceHeaderLine6)) return true;
            if (!string.IsNullOrEmpty(company.Company_HandheldInvoiceHeaderLine7)) return true;
            if (!string.IsNullOrEmpty(company.Company_HandheldInvoiceHeaderLine8)) return true;
            if (!string.IsNullOrEmpty(company.Company_HandheldInvoiceHeaderLine9)) return true;
            if (!string.IsNullOrEmpty(company.Company_HandheldInvoiceHeaderLine10)) return true;
            return false;
        }

        public override string GetHandheldInvoiceHeaderLine(int i)
        {
            // The choice applies to all ten lines together: if even one company header line is
            // set, every line comes from the company, and unset company lines print blank rather
            // than falling back line by line.
            if (CompanyHeadersAreSet())
            {
                var company = _mobileCache.MobileDownload.Company(CompanyNid);
                switch (i)
                {
                    case 1: return company.Company_HandheldInvoiceHeaderLine1;
                    case 2: return company.Company_HandheldInvoiceHeaderLine2;
                    case 3: return company.Company_HandheldInvoiceHeaderLine3;
                    case 4: return company.Company_HandheldInvoiceHeaderLine4;
                    case 5: return company.Company_HandheldInvoiceHeaderLine5;
                    case 6: return company.Company_HandheldInvoiceHeaderLine6;
                    case 7: return company.Company_HandheldInvoiceHeaderLine7;
                    case 8: return company.Company_HandheldInvoiceHeaderLine8;
                    case 9: return company.Company_HandheldInvoiceHeaderLine9;
                    case 10: return company.Company_HandheldInvoiceHeaderLine10;
                    default: return string.Empty;
                }
            }
            else
            {
                var handheldRecord = _mobileCache.MobileDownload.HandheldRecord;
                switch (i)
                {
                    case 1: return handheldRecord.HandheldInvoiceHeaderLine1;
                    case 2: return handheldRecord.HandheldInvoiceHeaderLine2;
                    case 3: return handheldRecord.HandheldInvoiceHeaderLine3;
                    case 4: return handheldRecord.HandheldInvoiceHeaderLine4;
                    case 5: return handheldRecord.HandheldInvoiceHeaderLine5;
                    case 6: return handheldRecord.HandheldInvoiceHeaderLine6;
                    case 7: return handheldRecord.HandheldInvoiceHeaderLine7;
                    case 8: return handheldRecord.HandheldInvoiceHeaderLine8;
                    case 9: return handheldRecord.HandheldInvoiceHeaderLine9;
                    case 10: return handheldRecord.HandheldInvoiceHeaderLine10;
                    default: return string.Empty;
                }
            }
        }

        /// <summary>
        /// A company logo is used only with the multi-company plugin, a non-zero company number and
        /// a company that has a logo. Otherwise the handheld logo is used if its number is non-zero
        /// and it has a JPEG. If neither applies, null is returned, meaning no logo.
        /// </summary>
        public override InvoiceLogo GetInvoiceLogo(int? companyNid)
        {
            if (IsMultiCompanyPluginInstalled && companyNid.HasValue && companyNid.Value != 0)
            {
                var company = _mobileCache.MobileDownload.Company(companyNid.Value);
                if (company.HasLogo)
                {
                    return company.CompanyLogo;
                }
            }
            var invoiceLogoNid = _mobileCache.MobileDownload.HandheldRecord.InvoiceLogoNid;
            if (invoiceLogoNid == 0)
                return null;
            var invoiceLogo = _mobileCache.MobileDownload.InvoiceLogo(invoiceLogoNid);
            return invoiceLogo.HasJpeg ? invoiceLogo : null;
        }

        public override string GetVAInvoiceInfo(int orderNumber, int cusNid)
        {
            // Returns null when the order has no such invoice number. Otherwise the prefix and the
            // number are joined with no separator.
            var VAInvoice = _mobileCache.MobileDownload.GetVirginiaInvoiceNumber(orderNumber);
            if (VAInvoice == null) return null;
            return VAInvoice.Prefix + VAInvoice.InvoiceNumber;
        }
    }
}
