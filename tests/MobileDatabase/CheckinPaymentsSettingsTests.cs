using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using MobileDatabase;
using MobileDatabase.Download;
using sollevik;
using sollevik.PricingLogic;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// On the sample route as the program's MobileCache loads it: the pallet check-in's cuts and
    /// what they leave shipped on the stop's orders, a payment corrected after it was applied,
    /// a customer's draft beer flag changed on the device, and the draft profit settings saved in
    /// config.txt on a device whose culture writes a decimal comma.
    /// </summary>
    [Collection("MoneyX.Decimals")] // loading the route sets MoneyX.Decimals
    public class CheckinPaymentsSettingsTests
    {
        readonly string _dataFolder;
        readonly MobileCache _cache;

        public CheckinPaymentsSettingsTests()
        {
            _dataFolder = Route.NewDataFolder(true);
            MobileCache.SetFolders(_dataFolder, Path.Combine(Path.GetDirectoryName(_dataFolder), "Backup"));
            _cache = MobileCache.LoadFromDisk(MobileFolders.Singleton);
        }

        /// <summary>
        /// A delivery for customer 101 (Corner Market) holding Cola 24pk (1001) lines loaded with
        /// the given quantities, as a downloaded delivery's lines are.
        /// </summary>
        Order ColaOrder(int orderNumber, params int[] qtys)
        {
            var order = new Order(_cache.OrderCalculatorCache, orderNumber, true);
            order.ToCusNid = 101;
            order.OrderedDate = order.ShippedDate = DateTime.Now;
            order.IsOffTruck = true;
            order.OrderType = eOrderType.FreshOfftruckOrder;
            order.OrderCalculatorCache.CusNid = 101;
            order.OrderCalculatorCache.ShipDate = (ShortDate)order.ShippedDate;
            order.EndConstructor(true);
            foreach (int qty in qtys)
                order.AddOrderLine(1001, qty, qty).OriginalQtyShipped = qty;
            return order;
        }

        [Fact]
        public void AShortPalletSharedByTwoOrdersCutsEachOrderOnlyItsShare()
        {
            Order first = ColaOrder(7001, 6), second = ColaOrder(7002, 4);
            var checkin = _cache.GetOneStopDeliveryCheckin(new Order[0]);
            checkin.AddQtyExpected("P1", 7001, 1001, 6, 15.99m);
            checkin.AddQtyExpected("P1", 7002, 1001, 4, 15.99m);
            checkin.SetIsVerified(0, 0, true);
            checkin.SetQtyAvailable(0, 0, 5);   // 10 expected, 5 counted

            var cuts = checkin.GetResults().Cuts;
            // The newest order gives up all its 4 first, the older one the last 1.
            Assert.Equal(new[] { "7002:4->0", "7001:6->5" }, cuts.Select(x => x.OrderNumber + ":" + x.OriginalQty + "->" + x.NewQty));
            Assert.Equal(5, cuts.Sum(x => x.QtyToCut));

            _cache.SaveOneStopDeliveryCheckin(checkin, new[] { first, second });
            Assert.Equal(5, first.OrderLines.Single().QtyShipped);
            Assert.Equal(0, second.OrderLines.Single().QtyShipped);
        }

        [Fact]
        public void AShortPalletStopsAtTheLineThatFillsTheCount()
        {
            Order order = ColaOrder(7001, 5, 2);
            var checkin = _cache.GetOneStopDeliveryCheckin(new Order[0]);
            checkin.AddQtyExpected("P1", 7001, 1001, 7, 15.99m);
            checkin.SetIsVerified(0, 0, true);
            checkin.SetQtyAvailable(0, 0, 5);   // 7 expected, 5 counted

            _cache.SaveOneStopDeliveryCheckin(checkin, new[] { order });

            // The first line takes all 5 counted, so nothing is left for the second.
            Assert.Equal(new[] { 5, 0 }, order.OrderLines.Select(x => x.QtyShipped));
        }

        [Fact]
        public void ACorrectedPaymentKeepsWhatWasAlreadyAppliedFromIt()
        {
            var customer = _cache.MobileDownload.Customer(101);
            var ar = new MobileAR(_cache, customer, true);
            int companyNid = _cache.GetWarehouseCompanyNid(_cache.MobileDownload.HandheldRecord.RouteWhseNid);
            var payment = new MobilePayment(101, companyNid, 7, 7, DateTime.Now) { PaymentNumber = 3001, PaymentType = ePaymentType.Cash, PaymentAmount = 100m };
            ar.AddOrModifyPayment(payment, false);
            var invoice = ar.ExistingPayableArInfoRecords.Single();   // Order 900: 166.71
            ar.CreateOrModifyApply(payment, invoice, 7, 100m);

            var corrected = new MobilePayment(101, companyNid, 7, 7, DateTime.Now) { PaymentNumber = 3001, PaymentType = ePaymentType.Cash, PaymentAmount = 120m };
            ar.AddOrModifyPayment(corrected, false);

            // 100 of the 120 is still applied to Order 900, so only 20 is left to apply.
            Assert.Equal(20m, ar.GetBalance(new ArInfoRecord(corrected)));
            Assert.Equal(66.71m, ar.GetBalance(invoice));
        }

        [Fact]
        public void ADraftBeerFlagChangedOnTheDeviceReadsBack()
        {
            bool downloaded = _cache.UpdatableCustomerRecord.GetCustomerHasDraftBeerFlag(101);

            _cache.UpdatableCustomerRecord.SetCustomerHasDraftBeerFlag(101, !downloaded);

            Assert.Equal(!downloaded, _cache.UpdatableCustomerRecord.GetCustomerHasDraftBeerFlag(101));
        }

        [Fact]
        public void DraftProfitSettingsSavedUnderADecimalCommaCultureReadBack()
        {
            var config = Config.LoadBlankConfig();
            config.ProfitCalculators.DraftProfitCalculator.Add(new DraftProfitCalculator
            {
                DraftProductName = "Pale Ale Keg",
                DraftItemNid = 1001,
                DraftServingSize1 = 16,
                DraftServingPrice1 = (Money2)4.75m,
                DraftOuncesPerKeg1 = 1984.5m,
                DraftCostPerKeg1 = (Money2)129.99m,
            });
            string configFile = Path.Combine(_dataFolder, "config.txt");
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Config readBack;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Config.SaveToFile(config, configFile, false, Path.Combine(_dataFolder, "config.tmp"));
                readBack = Config.LoadFromFile(_dataFolder, configFile, Path.Combine(_dataFolder, "download.dat"), false);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            var draft = readBack.ProfitCalculators.DraftProfitCalculator.Single();
            Assert.Equal(1984.5m, draft.DraftOuncesPerKeg1);
            Assert.Equal((Money2)4.75m, draft.DraftServingPrice1);
            Assert.Equal((Money2)129.99m, draft.DraftCostPerKeg1);
            Assert.Equal(16, draft.DraftServingSize1);
        }
    }
}
