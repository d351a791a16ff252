using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using MobileDatabase;
using MobileDatabase.Download;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// The download file reader (marker, header, table directory, records with short rows, the
    /// encodings) and the upload file's status line, through the first commit's own loaders.
    /// </summary>
    public class MobileDatabaseTests : IDisposable
    {
        const string T = "\t", L = "\n", F = "\f";

        readonly string _folder = Path.Combine(Path.GetTempPath(), "ralteVan004_" + Guid.NewGuid().ToString("N"));

        public MobileDatabaseTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A route database in the download format: a handheld row and an employee row cut short
        /// after a few fields, and a table the reader does not know, which it must skip by count.
        /// </summary>
        static string SampleDownload(bool withHandheld = true)
        {
            string directory = (withHandheld ? "Handhelds" + T + "1" + T + "1" + T + "1" + L : "")
                + "Bogus" + T + "2" + T + "2" + T + "1" + L
                + "Employees" + T + "3" + T + "3" + T + "1" + L
                + "Warehouses" + T + "4" + T + "4" + T + "1" + L;
            return "SollevikMobileDatabase" + L + F
                + "2024-01-15 05:00:00" + T + "2024-01-15 05:01:00" + T + "SRV1" + T + "DEMO_DB" + T + (withHandheld ? "4" : "3") + T + "4" + T + "1" + L + F
                + directory + F
                + "RecNid" + T + "RecKey" + T + "RecName" + L
                + (withHandheld ? "1" + T + "HH01" + T + "Route 1 handheld" + T + "0101" + T + "7" + T + "1" + L : "")
                + "9" + T + "JUNK" + T + "Unknown table row" + T + "x" + T + "y" + L
                + "7" + T + "JSMITH" + T + "John Smith" + L
                + "1" + T + "MAIN" + T + "Main warehouse" + L + F;
        }

        string WriteDownload(byte[] bytes)
        {
            string path = Path.Combine(_folder, "download.dat");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        static byte[] Deflate(string text)
        {
            var compressed = new MemoryStream();
            using (var deflate = new DeflateStream(compressed, CompressionMode.Compress))
            {
                byte[] utf8 = Encoding.UTF8.GetBytes(text);
                deflate.Write(utf8, 0, utf8.Length);
            }
            return compressed.ToArray();
        }

        public static TheoryData<string> Encodings => new TheoryData<string> { "utf8", "utf8bom", "utf16", "deflate" };

        [Theory]
        [MemberData(nameof(Encodings))]
        public void DownloadIsReadInEachOfItsEncodings(string encoding)
        {
            string text = SampleDownload();
            byte[] bytes =
                encoding == "utf8" ? new UTF8Encoding(false).GetBytes(text)
                : encoding == "utf8bom" ? Encoding.UTF8.GetPreamble().Concat(Encoding.UTF8.GetBytes(text)).ToArray()
                : encoding == "utf16" ? Encoding.Unicode.GetPreamble().Concat(Encoding.Unicode.GetBytes(text)).ToArray()
                : Deflate(text);

            MobileDownload download = MobileDownload.LoadFromZippedOrUnzippedFile(WriteDownload(bytes));

            Assert.Equal("SRV1", download.ServerName);
            Assert.Equal("DEMO_DB", download.DatabaseName);
            Assert.True(download.IsLive);
            // The handheld row stops after its route warehouse; the fields after it read as empty.
            Assert.Equal("HH01", download.HandheldRecord.RecKey);
            Assert.Equal(7, download.HandheldRecord.HandheldEmpNid);
            Assert.Equal(1, download.HandheldRecord.RouteWhseNid);
            // The unknown table's row is skipped, so the next table starts on its own row.
            var employee = download.AllEmployees.Single();
            Assert.Equal(7, employee.RecNid);
            Assert.Equal("JSMITH", employee.RecKey);
            Assert.Equal("John Smith", employee.RecName);
            Assert.Equal("Main warehouse", download.Warehouse(1).RecName);
        }

        [Fact]
        public void DownloadWithoutAHandheldRowIsRejected()
        {
            string path = WriteDownload(new UTF8Encoding(false).GetBytes(SampleDownload(withHandheld: false)));

            Exception ex = Record.Exception(() => MobileDownload.LoadFromZippedOrUnzippedFile(path));

            Assert.NotNull(ex);
        }

        /// <summary>
        /// Machine 501 at customer 12 has a setup line still to put in, and its inventory blob
        /// holds the customer's number 12 on its own, so it needs vend setup.
        /// </summary>
        [Fact]
        public void EquipmentWithSetupLinesAtACustomerItsBlobNamesNeedsVendSetup()
        {
            string text = "SollevikMobileDatabase" + L + F
                + "2024-01-15 05:00:00" + T + "2024-01-15 05:01:00" + T + "SRV1" + T + "DEMO_DB" + T + "2" + T + "2" + T + "1" + L + F
                + "Handhelds" + T + "1" + T + "1" + T + "1" + L
                + "Equipment" + T + "2" + T + "2" + T + "1" + L + F
                + "RecNid" + T + "RecKey" + T + "RecName" + L
                + "1" + T + "HH01" + T + "Route 1 handheld" + T + "0101" + T + "7" + T + "1" + L
                + "501" + T + "VM-501" + T + "Drink machine" + T + "1" + T + "1" + T + "1" + T + "Lobby" + T + "" + T
                + "\bNids\bta501\btS1/1001/20/12/150\bt" + T + "0" + T + "" + T + "" + T + "" + T + "7" + T + "" + T + "1" + T + "12" + L + F;

            MobileDownload download = MobileDownload.LoadFromZippedOrUnzippedFile(WriteDownload(new UTF8Encoding(false).GetBytes(text)));

            Assert.Equal(12, download.EquipmentRecord(501).CusNid);
            Assert.True(download.EquipmentRecord(501).NeedsVendSetup);
        }

        /// <summary>
        /// Each password type but None has a password to match, so a prompt may be asked for it.
        /// </summary>
        [Fact]
        public void EveryPasswordTypeHasAPromptCaption()
        {
            foreach (var passwordType in Enum.GetValues(typeof(ePasswordType)).Cast<ePasswordType>().Where(x => x != ePasswordType.None))
                Assert.NotEmpty(EmployeePasswordManager.GetPasswordPromptCaption(passwordType));
        }

        public static TheoryData<string> Endings => new TheoryData<string> { "close", "finalize" };

        /// <summary>
        /// The status is written in place over the saved file's first line, behind its byte-order
        /// mark; a reload must find the same upload, with its GUID, in the new status, and open a
        /// fresh upload beside it.
        /// </summary>
        [Theory]
        [MemberData(nameof(Endings))]
        public void UploadReadsBackWithItsStatusAndGuid(string ending)
        {
            var folders = new MobileFolders(_folder);
            WriteDownload(new UTF8Encoding(false).GetBytes(SampleDownload()));
            MobileCache cache = MobileCache.LoadFromDisk(folders);
            MobileUpload upload = cache.MobileUpload;
            upload.AddSessionLogEntry("Started the route");
            string guid = upload.MobileUploadGUID;

            if (ending == "close")
                cache.CloseMobileUpload(upload);
            else
                cache.FinalizeMobileUpload(upload);
            MobileCache reloaded = MobileCache.LoadFromDisk(folders);

            MobileUpload readBack = reloaded.AllMobileUploads.Single(x => x.PrimaryMobileUploadFileName == upload.PrimaryMobileUploadFileName);
            Assert.Equal(guid, readBack.MobileUploadGUID);
            Assert.Equal(ending == "close" ? eMobileUploadStatus.Closed : eMobileUploadStatus.Finalized, readBack.UploadStatus);
            Assert.Contains(readBack.SessionLogEntries, x => x.Description == "Started the route");
            Assert.Equal(eMobileUploadStatus.Open, reloaded.MobileUpload.UploadStatus);
            Assert.NotEqual(guid, reloaded.MobileUpload.MobileUploadGUID);
        }
    }
}
