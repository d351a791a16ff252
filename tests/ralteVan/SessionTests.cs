/*
 * The tests run the command loop against data folders of their own, some made without a route so
 * they can check behaviour before a sync. The constructor asks the operating system for a free
 * loopback port by binding a TcpListener to port 0. It then releases that port and starts the
 * back-office server on it. RunConnected puts the set commands that name this server ahead of each
 * test's own commands. xUnit calls Dispose after each test, which disposes that test's server.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using BackOffice;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// The start's session and sync jobs, each on a data folder of its own; the sync jobs talk to the back-office
    /// stand-in on a free loopback port, serving a copy of the sample route.
    /// </summary>
    [Collection("MoneyX.Decimals")] // loading the route sets MoneyX.Decimals
    public class SessionTests : IDisposable
    {
        /// <summary>
        /// The parent of a fresh Data folder, filled with copies of every sample file. Tests can
        /// then add files such as inventory.txt, or read the received upload files, without
        /// touching the shared sample folder.
        /// </summary>
        readonly string _backOfficeFolder;
        readonly BackOfficeServer _backOffice;
        readonly string[] _connect;

        public SessionTests()
        {
            _backOfficeFolder = Path.GetDirectoryName(Route.NewDataFolder(false));
            foreach (var file in Directory.GetFiles(Route.SampleFolder))
                File.Copy(file, Path.Combine(_backOfficeFolder, Path.GetFileName(file)));
            // Port 0 lets the operating system pick a free port. The listener is stopped before
            // the server starts so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _backOffice = BackOfficeServer.Start(port, _backOfficeFolder);
            // Host, port and credentials the server jobs need; RunConnected sends them before each
            // test's commands.
            _connect = new[] { "set MobileWebSite 127.0.0.1", "set MobileWebSitePortNumber " + port, "set MobileUserName route1", "set MobilePassword pw" };
        }

        public void Dispose()
        {
            _backOffice.Dispose();
        }

        string RunConnected(string dataFolder, params string[] commands)
        {
            return Route.Run(dataFolder, _connect.Concat(commands).ToArray());
        }

        [Fact]
        public void SetKeepsConfigSettingsInConfigTxtAndRefusesWhatConfigDoesNotTake()
        {
            var dataFolder = Route.NewDataFolder(false);
            // A non-numeric port, an unknown key and a non-numeric PrinterType are refused, which
            // makes exactly three errors. PrinterType 1 followed by 0 leaves 0.
            var printed = Route.Run(dataFolder, "set MobileWebSite backoffice.example", "set DEXCommPort /dev/ttyS3", "set MobileWebSitePortNumber x81", "set Bogus 1",
                "set PrinterType 1", "set PrinterType 0", "set PrinterType abc");
            Assert.Contains("error: MobileWebSitePortNumber x81 was not taken", printed);
            Assert.Contains("error: Bogus 1 was not taken", printed);
            Assert.Contains("PrinterType 0 (the default", printed);
            Assert.Contains("error: PrinterType abc was not taken", printed);
            Assert.Equal(3, printed.Split('\n').Count(x => x.StartsWith("error:")));
            // A second run on the same folder shows what config.txt kept: the refused port leaves
            // 80 in place.
            printed = Route.Run(dataFolder, "settings");
            Assert.Contains("PrinterType 0 (ZEBRA_IMZ)", printed);
            Assert.Contains("MobileWebSite backoffice.example", printed);
            Assert.Contains("MobileWebSitePortNumber 80", printed);
            Assert.Contains("DEXCommPort /dev/ttyS3", printed);
        }

        [Fact]
        public void PingNeedsTheServerSettingsAndReachesTheServerTheyName()
        {
            var dataFolder = Route.NewDataFolder(false);
            // Without the server settings, ping fails at once. With them, it reaches the server's
            // Ping address, and pointing the port at 1 makes it fail again.
            Assert.StartsWith("error: Please use eoTouch Settings", Route.Run(dataFolder, "ping"));
            Assert.Contains("answered: http://127.0.0.1:" + _backOffice.Port + "/eonetservice/h3.asmx/Ping", RunConnected(dataFolder, "ping"));
            Assert.Contains("error:", Route.Run(dataFolder, "set MobileWebSitePortNumber 1", "ping"));
        }

        [Fact]
        public void SyncInstallsTheServersDatabaseAndReloadsTheCache()
        {
            var dataFolder = Route.NewDataFolder(false);
            // The customers command fails before the sync because there is no database. After the
            // full sync, download.dat matches the server's file byte for byte and the search finds
            // Harbor Deli.
            var printed = RunConnected(dataFolder, "customers HARBOR", "sync", "customers HARBOR");
            Assert.Contains("error: no database: sync first", printed);
            Assert.Contains("FULL SYNC COMPLETED OK", printed);
            Assert.Contains("3 customers, 6 items, 2 employees", printed);
            Assert.Contains("102 HARBOR Harbor Deli", printed);
            Assert.Equal(File.ReadAllBytes(Path.Combine(_backOfficeFolder, "download.dat")), File.ReadAllBytes(Path.Combine(dataFolder, "download.dat")));
        }

        [Fact]
        public void UploadSendsTheClosedUploadAndFinalizesIt()
        {
            var dataFolder = Route.NewDataFolder(true);
            // The crash log is sent with the upload. The server stores what it receives as "upload
            // <guid>.txt", and that guid must be the one reported Finalized.
            File.WriteAllText(Path.Combine(dataFolder, "crash.txt"), "CRASH AT 1/15/2024 9:00:00 AM  test crash 4711");
            var printed = RunConnected(dataFolder, "upload");
            var received = Directory.GetFiles(_backOfficeFolder, "upload *.txt").Single();
            var guid = Path.GetFileNameWithoutExtension(received).Substring("upload ".Length);
            Assert.Contains("test crash 4711", File.ReadAllText(received));
            Assert.Contains("upload result: ", printed);
            Assert.Contains("upload " + guid + " Finalized", printed);
        }

        [Fact]
        public void InventoryShowsTheServersSellableQuantities()
        {
            // Tab-separated lines served as sellable quantities. The -2 for 1004 comes back
            // unchanged.
            File.WriteAllText(Path.Combine(_backOfficeFolder, "inventory.txt"), "1\t1003\t17\n1\t1004\t-2\n");
            var dataFolder = Route.NewDataFolder(true);
            var printed = RunConnected(dataFolder, "inventory");
            Assert.Contains("1003 LEMLIME20 17", printed);
            Assert.Contains("1004 WATER24 -2", printed);
            Assert.True(File.Exists(Path.Combine(dataFolder, "SellableInventory.txt")));
        }

        [Fact]
        public void RestorePutsBackWhatWasBackedUp()
        {
            var dataFolder = Route.NewDataFolder(true);
            // Backup sits beside Data, not inside it.
            var backupFolder = Path.Combine(Path.GetDirectoryName(dataFolder), "Backup");
            Route.Run(dataFolder, "backup");
            Assert.True(File.Exists(Path.Combine(backupFolder, "download.dat")));
            // Deleting one file and adding another checks both directions: restore brings back
            // what was backed up and removes what was not.
            File.Delete(Path.Combine(dataFolder, "download.dat"));
            File.WriteAllText(Path.Combine(dataFolder, "stray.txt"), "x");
            var printed = Route.Run(dataFolder, "restore", "customers CORNER");
            Assert.False(File.Exists(Path.Combine(dataFolder, "stray.txt")));
            Assert.Contains("101 CORNER Corner Market", printed);
        }

        [Fact]
        public void LoginTakesOnlyTheAccessPasswordOfAnEmployeeWhoCanLogIn()
        {
            // Employee 8 with the wrong password is refused, employee 99 is refused outright, and
            // the right password logs 8 in.
            var printed = Route.Run(Route.NewDataFolder(true), "login 8 1234", "login 99 1234", "login 8 5678");
            Assert.Contains("error: wrong password for MJONES", printed);
            Assert.Contains("error: employee 99 cannot log in", printed);
            Assert.Contains("logged in: 8 MJONES Mary Jones", printed);
            // SharedCache is static, so it holds the last run's login. The collection keeps this
            // class from running alongside the other route-loading test classes.
            Assert.Equal(8, MobileDatabase.SharedCache.LoggedInEmpNid);
        }

        [Fact]
        public void ClockEventsAreKeptForTheDay()
        {
            var dataFolder = Route.NewDataFolder(true);
            // Clock in and clock out are separate runs on one folder, so the second run must find
            // the first run's clock-in saved.
            Assert.Contains("clocked in: True", Route.Run(dataFolder, "clockin 1200"));
            var printed = Route.Run(dataFolder, "clockout 1250");
            Assert.Contains("clocked in: False", printed);
            Assert.Matches(@"in \d\d:\d\d:\d\d \(odometer 1200\), out \d\d:\d\d:\d\d \(odometer 1250\), clocked in False", printed);
        }

        [Fact]
        public void SearchesFindCustomersAndItemsByTextAndItemsByBarcode()
        {
            // Lowercase text finds capitalised names, and the long number is matched as a barcode,
            // which gives the cola.
            var printed = Route.Run(Route.NewDataFolder(true), "customers deli", "items diet", "items 049000050103");
            Assert.Contains("102 HARBOR Harbor Deli\n1 found", printed.Replace("\r", ""));
            Assert.Contains("1002 DCOLA24 Diet Cola", printed);
            Assert.Contains("1001 COLA24 Cola 12oz can 24pk\n1 found by barcode", printed.Replace("\r", ""));
        }

        [Fact]
        public void RouteListsTheDaysStopsInSequence()
        {
            // The date selects the day's stops in sequence order; 103 is both a presell and a
            // vending stop.
            var printed = Route.Run(Route.NewDataFolder(true), "route 20240115").Replace("\r", "");
            Assert.Contains("3 stops\n1 102 HARBOR Harbor Deli: presell\n2 101 CORNER Corner Market: presell\n3 103 WESTOFF Westside Office: presell, vending\n", printed);
        }

        [Fact]
        public void CustomerShowsHistoryAndReceivablesBalance()
        {
            // Harbor Deli's open invoices 870 (80.00) and 875 (40.00) make the 120.00 owed.
            var printed = Route.Run(Route.NewDataFolder(true), "customer 102");
            Assert.Contains("orders 2024-01-10 Delivered: 875", printed);
            Assert.Contains("item 1003 LEMLIME20: order 875 delivered 2024-01-10 shipped 3 of 3 at 24.00", printed);
            Assert.Contains("balance owed 120.00, open credit 0.00", printed);
        }
    }
}
