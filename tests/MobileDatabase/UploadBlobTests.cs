/*
 * Builds a minimal route download in a fresh temporary folder, loads a MobileCache from it, and
 * checks what the upload and the blob parsers keep. The upload tests change the cache's
 * MobileUpload and then load a second cache from the same folder, so what they assert has to come
 * back from disk rather than from memory. The blob tests are round trips: objects go through
 * ToBlob or GetBlobFrom… and are read back with the matching FromBlob or Get…FromBlob call. xUnit
 * creates a new instance for each test, so every test gets its own folder, and Dispose removes it.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MobileDatabase;
using MobileDatabase.Download;
using MobileDatabase.Upload;
using sollevik;
using sollevik.VendLib;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// What the handheld keeps and sends back: the upload's own lists and totals, and the blobs
    /// written for equipment transfers, retail planogram locations and survey answers, read back
    /// as they were written.
    /// </summary>
    public class UploadBlobTests : IDisposable
    {
        /// <summary>
        /// Separators for the download text: a tab between fields, a newline after each record, and
        /// a form feed closing each block.
        /// </summary>
        const string T = "\t", L = "\n", F = "\f";

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance, and each test,
        /// gets its own folder and no two tests share files.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "ralteVan004Upload_" + Guid.NewGuid().ToString("N"));

        public UploadBlobTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // Deletes recursively, so download.dat and anything the upload wrote there are removed
            // as well.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A route database holding only a handheld row, an employee and a warehouse.
        /// </summary>
        MobileFolders WriteDownload()
        {
            // The download has a header line, a block of timestamps, server and database names and
            // numbers, a block listing the Handhelds, Employees and Warehouses tables, and a
            // column header followed by one row per table. The handheld row carries more fields
            // than the three headed columns. Employee 7 is the nid used by the reset, survey and
            // acknowledgement tests below.
            string text = "SollevikMobileDatabase" + L + F
                + "2024-01-15 05:00:00" + T + "2024-01-15 05:01:00" + T + "SRV1" + T + "DEMO_DB" + T + "3" + T + "3" + T + "1" + L + F
                + "Handhelds" + T + "1" + T + "1" + T + "1" + L
                + "Employees" + T + "2" + T + "2" + T + "1" + L
                + "Warehouses" + T + "3" + T + "3" + T + "1" + L + F
                + "RecNid" + T + "RecKey" + T + "RecName" + L
                + "1" + T + "HH01" + T + "Route 1 handheld" + T + "0101" + T + "7" + T + "1" + L
                + "7" + T + "JSMITH" + T + "John Smith" + L
                + "1" + T + "MAIN" + T + "Main warehouse" + L + F;
            // UTF8Encoding(false) writes no byte-order mark, so the file starts with the header
            // text itself.
            File.WriteAllBytes(Path.Combine(_folder, "download.dat"), new UTF8Encoding(false).GetBytes(text));
            return new MobileFolders(_folder);
        }

        [Fact]
        public void RemovingAWarehouseAreaCountFromAnEmptyUploadKeepsTheUploadReadable()
        {
            MobileFolders folders = WriteDownload();
            MobileCache cache = MobileCache.LoadFromDisk(folders);
            MobileUpload upload = cache.MobileUpload;

            // Nid 5 names a count that was never added, and the upload holds none. The test
            // expects this to leave the count at 0 without throwing, both in memory and after
            // reloading.
            upload.RemoveWarehouseAreaCount(5);
            MobileCache reloaded = MobileCache.LoadFromDisk(folders);

            Assert.Equal(0, upload.NbrWarehouseAreaCounts);
            Assert.Equal(0, reloaded.MobileUpload.NbrWarehouseAreaCounts);
        }

        [Fact]
        public void AnUploadHoldingOnlyAPlanogramResetHasSomethingToUpload()
        {
            MobileCache cache = MobileCache.LoadFromDisk(WriteDownload());
            MobileUpload upload = cache.MobileUpload;

            // The planogram reset is the only thing added to the upload, so NbrThingsToUpload is
            // expected to count exactly that one.
            upload.AddOrReplaceCustomerRetailPlanogram(new CustomerRetailPlanogram
            {
                RetailPlanogramNid = 3,
                CusNid = 40,
                NotifyPresellerDate = new ShortDate(2024, 1, 10),
                EffectiveDate = new ShortDate(2024, 1, 15),
                ActualResetDate = new ShortDate(2024, 1, 15),
                ResetByEmpNid = 7,
            });

            Assert.Equal(1, upload.NbrThingsToUpload);
        }

        /// <summary>
        /// A handheld set to a day-first locale reads its message acknowledgements back on the
        /// same date.
        /// </summary>
        [Fact]
        public void AMessageAcknowledgementReadsBackOnItsDateUnderADayFirstLocale()
        {
            MobileFolders folders = WriteDownload();
            var culture = Thread.CurrentThread.CurrentCulture;
            // Under fr-FR, culture-dependent date text puts the day before the month. The
            // acknowledgement must still read back as 15 January at 14:30, not with its day and
            // month swapped.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                // The acknowledgement is added through one cache and read through a freshly loaded
                // one, so it has to survive the write to disk.
                MobileCache.LoadFromDisk(folders).MobileUpload.AddMessageAcknowledgement(31, 7, new DateTime(2024, 1, 15, 14, 30, 0), true);
                MobileCache reloaded = MobileCache.LoadFromDisk(folders);

                // Single fails if the reload finds no acknowledgement or more than one.
                var ack = reloaded.MobileUpload.MessageAcknowledgements.Single();
                Assert.Equal(31, ack.MessageNid);
                Assert.Equal(new DateTime(2024, 1, 15, 14, 30, 0), ack.TimeStamp);
            }
            finally
            {
                // Restored in finally, so later tests on this thread keep their culture even when
                // an assert fails.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// Two machines moved on different days, from and to the same places.
        /// </summary>
        [Fact]
        public void EquipmentTransfersOfTwoMachinesOnTwoDaysReadBackAsTwo()
        {
            // Both entries share FromWhseNid 1 and the placement, and differ in machine, day, time
            // and customer. The test checks they are not merged into one entry.
            var written = new[]
            {
                new EquipmentTransferEntry { EquipNid = 11, TransferDate = new DateTime(2024, 3, 1, 9, 0, 0), FromWhseNid = 1, ToCusNid = 40, Placement = "Lobby" },
                new EquipmentTransferEntry { EquipNid = 12, TransferDate = new DateTime(2024, 3, 4, 14, 30, 0), FromWhseNid = 1, ToCusNid = 41, Placement = "Lobby" },
            };

            var read = MobileEquipmentHistoryParser.FromBlob(MobileEquipmentHistoryParser.ToBlob(written)).ToArray();

            Assert.Equal(2, read.Length);
            Assert.Equal(new[] { 11, 12 }, read.Select(x => x.EquipNid));
            // This compares the full DateTime, so the 9:00 and 14:30 times must survive the round
            // trip as well as the dates.
            Assert.Equal(written.Select(x => x.TransferDate), read.Select(x => x.TransferDate));
            Assert.Equal(new int?[] { 40, 41 }, read.Select(x => x.ToCusNid));
        }

        [Fact]
        public void RetailPlanogramItemsKeepTheirOrderInEveryLocation()
        {
            // location(seq, first) builds list type 5 + seq with items first and first + 1 at
            // sequences 0 and 1. For example, location(1, 200) gives list type 6 with item 200
            // (par 6) and item 201 (par 12). The nested initializer calls Add on the collection
            // the property already holds.
            Func<int, int, RetailPlanogramLocation> location = (seq, firstItemNid) => new RetailPlanogramLocation
            {
                RetailerListTypeNid = 5 + seq,
                DisplaySequence = seq,
                RetailPlanogramItems =
                {
                    new RetailPlanogramItem { ItemNid = firstItemNid, DisplaySequence = 0, Par = 6 },
                    new RetailPlanogramItem { ItemNid = firstItemNid + 1, DisplaySequence = 1, Par = 12 },
                },
            };

            var read = RetailPlanogramLocationBlob.GetRetailPlanogramLocationsFromBlob(
                RetailPlanogramLocationBlob.GetBlobFromRetailPlanogramLocations(new[] { location(0, 100), location(1, 200) })).ToArray();

            Assert.Equal(2, read.Length);
            // Items are sorted by DisplaySequence before comparing, so the test checks that items
            // stay with their own location, not the order in which the reader returns them.
            Assert.Equal(new[] { 100, 101 }, read[0].RetailPlanogramItems.OrderBy(x => x.DisplaySequence).Select(x => x.ItemNid));
            Assert.Equal(new[] { 200, 201 }, read[1].RetailPlanogramItems.OrderBy(x => x.DisplaySequence).Select(x => x.ItemNid));
        }

        [Fact]
        public void AnImageAnswerWithoutAPictureReadsBackWithoutOne()
        {
            // Two image answers: one with three bytes, and one with no picture at line index 1.
            var written = new MobileUxSurveyResults
            {
                TicketNumber = 9,
                CusNid = 40,
                UxSurveyNid = 2,
                UxSurveyInstance = new UxSurveyInstance { UxSurveyNid = 2, EntryEmpNid = 7 },
                UxSurveyAnswers = new[]
                {
                    new UxSurveyAnswer { UxFieldNid = 1, UxFieldType = eUxFieldType.IsImage, ImageValue = new byte[] { 1, 2, 3 } },
                    new UxSurveyAnswer { UxFieldNid = 2, UxFieldType = eUxFieldType.IsImage, ImageValue = null, LineIndex = 1 },
                },
            };

            var read = MobileUxSurveyResultsParser.FromBlob(MobileUxSurveyResultsParser.ToBlob(written));

            Assert.Equal(new byte[] { 1, 2, 3 }, read.UxSurveyAnswers[0].ImageValue);
            // A missing picture must come back as null, not as an empty array.
            Assert.Null(read.UxSurveyAnswers[1].ImageValue);
        }
    }
}
