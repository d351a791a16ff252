/*
 * Writes two saved forms and reads them back to check that they round-trip. A company items blob
 * must still give the default company's number after ToBlob and the blob constructor. A goals file
 * written under the de-DE culture, which uses a decimal comma, must read back with the same
 * creation time, compute time and customer coordinates.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using sollevik.PricingLogic;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// 007's own saved forms read back as they were written: the company items blob and the goals file.
    /// </summary>
    public class SavedFormsTests
    {
        [Fact]
        public void DefaultCompanySurvivesTheBlob()
        {
            // The single item carries 5 as its third argument, and the blob read back must give it
            // as the default item with CompanyNid 5.
            var blob = new CompanyItems(new[] { new CompanyItem(0, 0, 5) }).ToBlob();
            Assert.Equal(5, new CompanyItems(blob).GetDefaultCompanyItem().CompanyNid);
        }

        [Fact]
        public void GoalsFileWrittenUnderADecimalCommaCultureReadsBack()
        {
            var customer = new GoalProgress.GoalCustomer { CusNid = 101, RecKey = "CORNER", RecName = "Corner Market", ShipAdr2 = "", ShipLatitude = 45.5, ShipLongitude = -122.25 };
            var written = new GoalProgress("1.0.0.0", new DateTime(2024, 1, 15, 13, 45, 0), 1.5, new GoalProgress.GoalEmployee { RecKey = "JSMITH" }, new[] { customer }, new GoalProgress.Goal[0]);
            // Culture is per thread, so it is saved here and restored in finally; otherwise later
            // tests on this thread would run under de-DE.
            var saved = Thread.CurrentThread.CurrentCulture;
            var stream = new MemoryStream();
            try
            {
                // Under de-DE, culture-sensitive formatting writes 1.5 as "1,5", so the asserts
                // below pass only if the goals file's text does not depend on the current culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                var writer = new StreamWriter(stream);
                written.Serialize(writer);
                // StreamWriter buffers its output, and without Flush the stream could still be
                // empty or partial when it is read.
                writer.Flush();
                stream.Position = 0;
                var read = GoalProgress.Deserialize(new StreamReader(stream));
                Assert.Equal(written.CreationTime, read.CreationTime);
                Assert.Equal(1.5, read.TimeToComputeProgress);
                // Customers is indexed by CusNid, so 101 is the customer built above.
                Assert.Equal(new[] { 45.5, -122.25 }, new[] { read.Customers[101].ShipLatitude, read.Customers[101].ShipLongitude });
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = saved;
            }
        }
    }
}
