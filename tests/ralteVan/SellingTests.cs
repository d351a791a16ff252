/*
 * Each test feeds the command loop a few commands on a fresh copy of the sample route's download.
 * It then checks two things: the text the commands printed, and the records left in the open
 * upload files. xUnit builds a new instance of the class for every test, so the data folder made
 * in the field initializer keeps one test's orders, payments and counts apart from another's. Run
 * and Uploaded are the only ways the tests reach that folder.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// The start's selling, truck and merchandising jobs on the sample route, each on a data folder of its own.
    /// Expected figures are worked out by hand from the sample data.
    /// </summary>
    [Collection("MoneyX.Decimals")] // loading the route sets MoneyX.Decimals
    public class SellingTests
    {
        /// <summary>
        /// Made once per test instance with download.dat copied in, so every test starts from the
        /// same route and writes only to its own folder.
        /// </summary>
        readonly string _data = Route.NewDataFolder(true);

        string Run(params string[] commands)
        {
            // Carriage returns are removed so the multi-line expectations below can use plain
            // newlines whatever line ending the program writes.
            return Route.Run(_data, commands).Replace("\r", "");
        }

        /// <summary>
        /// The lines of the open upload that start with the tag.
        /// </summary>
        string[] Uploaded(string tag)
        {
            // The ?? wildcard reads every upload file with a two-character suffix, such as
            // upload01.txt. A line is kept only when the literal text Nids follows the tag
            // directly.
            return Directory.GetFiles(_data, "upload??.txt").SelectMany(File.ReadAllLines).Where(x => x.StartsWith(tag + "Nids")).ToArray();
        }

        [Fact]
        public void OrderIsPricedCheckedSavedAndSplitIntoInvoices()
        {
            // Corner Market orders twice (cola with water, then cola with tea) and Harbor Deli
            // once; the second order is split by terms into invoices 1001 and 1002.
            var printed = Run("order 101 1001=5 1004=2", "order 101 1001=2 1006=2", "order 102 1005=1");
            // Cola 5 x 15.99 = 79.95 less 5 x 1.00, deposits 5 x 1.20; water 2 x 6.99 = 13.98;
            // tax 7.25% of 79.95 - 5.00 + 13.98 = 88.93 is 6.45; total 79.95 - 5.00 + 6.00 + 13.98 + 6.45.
            Assert.Contains("gross 93.93 discount 5.00 deposits 6.00 sales tax 6.45 total 101.38\ninvoice 1000: 2 lines, terms Net 30 days, total 101.38\n", printed);
            // Corner Market buys tea on COD: cola 31.98 - 2.00 + 2.40 + tax 7.25% of 29.98; tea 2 x 14.25 untaxed.
            Assert.Contains("invoice 1001: 1 lines, terms Net 30 days, total 34.55\ninvoice 1002: 1 lines, terms Cash on delivery, total 28.50\n", printed);
            // Harbor Deli's item 1005 is refused as blacklisted.
            Assert.Contains("error: item 1005 refused: Item is blacklisted", printed);
            // The filter keeps, in order, the candidates that appear on some @a line. The expected
            // result shows a1000 and a1001 were uploaded and no a1003 line exists.
            Assert.Equal(new[] { "\ta1000\t", "\ta1001\t" }, new[] { "\ta1000\t", "\ta1001\t", "\ta1003\t" }.Where(x => Uploaded("@a").Any(l => l.Contains(x))));
        }

        [Fact]
        public void VoidTakesTheSaleOffTheTruckAndUnvoidPutsItBack()
        {
            // The first truck listing follows the void, so sold 0 shows the five cola back on the
            // truck. After unvoid the second listing shows sold 5, with 40 - 5 = 35 expected and
            // available.
            var printed = Run("order 101 1001=5", "void 1000 REFUSED", "truck", "unvoid 1000", "truck");
            Assert.Contains("order 1000 for 101: void Customer refused\ntruck Truck 1\n  1001 Cola 12oz can 24pk: loaded 40 added 0 cut 0 sold 0 ", printed);
            // 79.95 - 5.00 + 6.00 + tax 7.25% of 74.95 (5.43)
            Assert.Contains("order 1000 for 101: 5 shipped, total 86.38\ntruck Truck 1\n  1001 Cola 12oz can 24pk: loaded 40 added 0 cut 0 sold 5 returned 0 expected 35 available 35\n", printed);
        }

        [Fact]
        public void PaymentIsAppliedToTheOldestOpenInvoicesAndLowersTheBalance()
        {
            // Corner Market pays 100 by check 1234 and then 100 with no check number; Harbor Deli
            // pays 50.
            var printed = Run("pay 101 100 1234", "pay 101 100", "pay 102 50");
            Assert.Contains("check #1234\n  applied 100.00 to Invoice 900\nbalance 66.71\n", printed);
            // Invoice 900 had 66.71 left after the first 100, so the second 100 covers it and
            // leaves 33.29 unapplied, taking the balance to -33.29.
            Assert.Contains("  applied 66.71 to Invoice 900\n  unapplied 33.29\nbalance -33.29\n", printed);
            // Harbor Deli owes 80.00 on invoice 870 (oldest) and 40.00 on 875.
            Assert.Contains("  applied 50.00 to Invoice 870\nbalance 70.00\n", printed);
            // Three payments give three distinct second fields among the @e lines, and three @S
            // lines.
            Assert.Equal(3, Uploaded("@e").Select(x => x.Split('\t')[1]).Distinct().Count());
            Assert.Equal(3, Uploaded("@S").Length);
        }

        [Fact]
        public void TruckLevelsFollowTheTransfersAndSalesRecorded()
        {
            // The load adds 10 cola, so 40 + 10 - 5 sold = 45. The unload of 2 tea is recorded as
            // a Cuts transfer, so 12 - 2 = 10.
            var printed = Run("transfer load 1001=10", "transfer unload 1006=2", "order 101 1001=5", "truck");
            Assert.Contains("transfer 5000 (Load) recorded\n  1001 Cola 12oz can 24pk: 10\ntransfer 5001 (Cuts) recorded\n", printed);
            Assert.Contains("  1001 Cola 12oz can 24pk: loaded 40 added 10 cut 0 sold 5 returned 0 expected 45 available 45\n", printed);
            Assert.Contains("  1006 Iced Tea 18.5oz 12ct: loaded 12 added 0 cut 2 sold 0 returned 0 expected 10 available 10\n", printed);
            // One @f line for each of the two transfers.
            Assert.Equal(2, Uploaded("@f").Length);
        }

        [Fact]
        public void TruckCountIsSavedWithItsOverShort()
        {
            // After 5 cola are sold, 35 are expected, so a count of 36 is over by 1. Water is left
            // out of the count, so it is taken as 0 against 50, giving -50.
            var printed = Run("order 101 1001=5", "count 1001=36");
            Assert.Contains("  1001 Cola 12oz can 24pk: counted 36 expected 35 over/short 1\n", printed);
            Assert.Contains("  1004 Spring Water 16.9oz 24pk: counted 0 expected 50 over/short -50\n", printed);
            // Only one @h line is uploaded, carrying the counted quantity 36 for item 1001.
            Assert.Contains("\tC36\tA1001\t", Uploaded("@h").Single());
        }

        [Fact]
        public void FirstInspectionOfTheDayIsTheBeginningOneAndAFailedItemIsADefect()
        {
            // The first inspection names its items by code and has one TIRES failure, so it fails.
            // The second names its items by number, is all OK, and counts as the end-of-day
            // inspection.
            var printed = Run("inspect LIGHTS=OK TIRES=FAIL 12345", "inspect 1=OK 2=OK 3=OK 12400");
            Assert.Contains("truck inspection 1 (beginning of day) of TRK1: Failed: Maintenance required\n  LIGHTS Lights and signals: ok\n  TIRES Tires: defect\n", printed);
            Assert.Contains("truck inspection 2 (end of day) of TRK1: Passed\n", printed);
            // Both checks read the first @B line, which carries the first inspection's trailing
            // number as y12345.
            Assert.Contains("\ty12345\t", Uploaded("@B")[0]);
            Assert.Contains("\tT1-2;\t", Uploaded("@B")[0]);
        }

        [Fact]
        public void SurveyIsAnsweredForItsCustomersOnly()
        {
            // Customer 103 has no survey 1, so only Corner Market's answers are saved, as a single
            // @X line with the answer in brackets.
            var printed = Run("survey 101 1 yes 12", "survey 103 1 yes 3");
            Assert.Contains("survey 1 Cooler check for Corner Market: ticket 100, complete\n  Is the cooler clean? YES\n  How many facings of Cola? 12\n", printed);
            Assert.Contains("error: no survey 1 for customer 103", printed);
            Assert.Contains("How many facings of Cola? [12]", Uploaded("@X").Single());
        }

        [Fact]
        public void NoteAndRetailPriceAreRecorded()
        {
            // The second retail price replaces the first. The last @y line's fourth tab field
            // holds 20.49 written without its point as p2049.
            var printed = Run("note 101 Back door code 4321", "retail 101 1001 19.99", "retail 101 1001 20.49");
            Assert.Contains("note for 101 Corner Market: Back door code 4321\n1 notes for the customer\n", printed);
            Assert.Contains("retail price of 1001 Cola 12oz can 24pk at 101 Corner Market: 20.49 (override)\n", printed);
            Assert.Contains("\tgBack door code 4321\t", Uploaded("@@t").Single());
            Assert.Equal("p2049", Uploaded("@y").Last().Split('\t')[3]);
        }
    }
}
