using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using MobileDatabase;
using MobileDatabase.Download;

namespace ralteVan
{
    public static partial class Program
    {
        static partial void AddSessionCommands(Dictionary<string, Action<Session, List<string>>> commands)
        {
            commands["set"] = Set;
            commands["settings"] = Settings;
            commands["ping"] = Ping;
            commands["sync"] = Sync;
            commands["upload"] = Upload;
            commands["inventory"] = Inventory;
            commands["backup"] = Backup;
            commands["restore"] = Restore;
            commands["login"] = Login;
            commands["clockin"] = ClockIn;
            commands["clockout"] = ClockOut;
            commands["customers"] = Customers;
            commands["items"] = Items;
            commands["route"] = Route;
            commands["customer"] = CustomerInfo;
        }

        /// <summary>
        /// set NAME VALUE: one config.txt setting under Config's own name (MobileWebSite, MobileWebSitePortNumber,
        /// MobileUserName, MobilePassword, PrinterType, PrinterCommPort, DEXCommPort ...). The pair is added to
        /// config.txt and read back through Config's loader, so a later line wins as on any load; then the file is
        /// saved again through Config. The password is stored encrypted, as config.txt holds it. config.txt keeps no line
        /// for a setting at its default, so a default value is taken when Config holds that setting at it.
        /// </summary>
        static void Set(Session session, List<string> args)
        {
            if (args.Count != 2)
                throw new ArgumentException("usage: set NAME VALUE");
            string name = args[0], value = args[1];
            if (name == "MobilePassword")
                value = Security.Encrypt(value);
            session.SaveConfig();
            File.AppendAllText(session.Folders.ConfigFileName, name + "\t" + value + "\r\n", Encoding.UTF8);
            session.LoadConfig();
            session.SaveConfig();
            var saved = File.ReadAllLines(session.Folders.ConfigFileName, Encoding.UTF8).Where(x => x.StartsWith(name + "\t")).ToList();
            foreach (var line in saved)
                session.Out.WriteLine(line.Replace('\t', ' '));
            if (saved.Any(x => string.Equals(x, name + "\t" + value, StringComparison.OrdinalIgnoreCase)))
                return;
            if (saved.Count > 0 || !IsDefaultSetting(name, value))
                throw new ArgumentException(name + " " + args[1] + " was not taken: not a setting, or a value Config cannot read");
            session.Out.WriteLine("{0} {1} (the default, which config.txt keeps no line for)", name, args[1]);
        }

        /// <summary>
        /// Whether Config has a setting NAME (Invoice.NAME for the invoice's) and VALUE is the value a new Config
        /// holds there, as config.txt writes it (1 or 0 for a flag, a number for a type).
        /// </summary>
        static bool IsDefaultSetting(string name, string value)
        {
            object blank = Config.LoadBlankConfig();
            foreach (string part in name.Split('.'))
            {
                var property = blank.GetType().GetProperty(part);
                if (property == null || !property.CanRead)
                    return false;
                blank = property.GetValue(blank, null);
            }
            string text = blank is bool ? ((bool)blank ? "1" : "0") : blank is Enum ? ((Enum)blank).ToString("D") : Convert.ToString(blank, CultureInfo.InvariantCulture);
            return string.Equals(text, value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// settings: the back office's address and login, the printer and the DEX port, as Config holds them.
        /// </summary>
        static void Settings(Session session, List<string> args)
        {
            var config = session.Config;
            session.Out.WriteLine("MobileWebSite {0}", config.MobileWebSite);
            session.Out.WriteLine("MobileWebSitePortNumber {0}", config.MobileWebSitePortNumber);
            session.Out.WriteLine("https {0}", config.https);
            session.Out.WriteLine("MobileUserName {0}", config.MobileUserName);
            session.Out.WriteLine("PrinterType {0} ({1})", (int)config.PrinterType, config.PrinterType);
            session.Out.WriteLine("PrinterCommPort {0}", config.PrinterCommPort);
            session.Out.WriteLine("DEXCommPort {0}", config.DEXCommPort);
            session.Out.WriteLine("config file {0}", session.Folders.ConfigFileName);
        }

        /// <summary>
        /// The application fields of the login every back-office call sends; a screen program sets them at its
        /// start.
        /// </summary>
        static void CheckConnectionSettings(Session session)
        {
            var device = MobileCache.MobileDevice;
            if (device.ApplicationName == null)
                device.ApplicationName = "ralteVan";
            if (device.ApplicationVersion == null)
                device.ApplicationVersion = typeof(Program).Assembly.GetName().Version.ToString();
            if (device.PlatformVersionString == null)
                device.PlatformVersionString = Environment.OSVersion.VersionString;
            var message = session.Config.GetWebServerConfigurationErrorMessage();
            if (message != null)
                throw new InvalidOperationException(message + " (set MobileWebSite and MobileUserName)");
        }

        /// <summary>
        /// ping: MobileSync.TestConnection with the settings' address, port and login.
        /// </summary>
        static void Ping(Session session, List<string> args)
        {
            CheckConnectionSettings(session);
            var config = session.Config;
            MobileSync.TestConnection(config.MobileWebSite, config.MobileWebSitePortNumber, config.MobileUserName, config.MobilePassword ?? "", config.https, session.Folders.TempFolder);
            session.Out.WriteLine("answered: {0}", H3.GetURL(config.MobileWebSite, config.MobileWebSitePortNumber, "Ping", config.https));
        }

        /// <summary>
        /// Runs one MobileSync operation on its worker thread and waits for it, printing each progress message;
        /// the new database is loaded into the session through the reload callback. A failed operation throws
        /// its exception.
        /// </summary>
        static MobileSync.CompletionEventArgs RunSync(Session session, Action<MobileSync> start)
        {
            CheckConnectionSettings(session);
            var sync = new MobileSync(session.Cache, session.Config, session.Folders, session.ReloadCache);
            MobileSync.CompletionEventArgs completion = null;
            var done = new ManualResetEvent(false);
            sync.NotificationHandler += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.Message))
                    session.Out.WriteLine("{0,3}% {1}", e.PctDone, e.Message);
            };
            sync.RunWorkerCompletedHandler += (sender, e) => { completion = e; done.Set(); };
            start(sync);
            done.WaitOne();
            if (completion.Exception != null)
                throw completion.Exception;
            if (!string.IsNullOrEmpty(completion.UploadResult))
                session.Out.WriteLine("upload result: {0}", completion.UploadResult);
            if (!string.IsNullOrEmpty(completion.ProgramUpgradeToVersion))
                session.Out.WriteLine("program update available: {0}", completion.ProgramUpgradeToVersion);
            return completion;
        }

        /// <summary>
        /// The computer's clock is not the program's to set: MobileSync reports that it could not reset it.
        /// </summary>
        static void SetHandheldClock(DateTime newTime)
        {
            throw new NotSupportedException("the start does not set the computer's clock");
        }

        /// <summary>
        /// sync [EMPNID]: MobileSync.FullSync (uploads first when there is something to send); the database the
        /// back office sends (for EMPNID: synced as that employee) replaces download.dat and the uploads and is
        /// loaded.
        /// </summary>
        static void Sync(Session session, List<string> args)
        {
            int? empNid = args.Count > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : (int?)null;
            RunSync(session, sync => sync.FullSync(SetHandheldClock, empNid));
            var download = session.RequireCache().MobileDownload;
            session.Out.WriteLine("database {0} from {1}, synced {2:yyyy-MM-dd HH:mm}", download.DatabaseName, download.ServerName, download.HandheldRecord.SyncTimestamp);
            session.Out.WriteLine("handheld {0}, route employee {1}", download.HandheldRecord.RecKey, download.HandheldRecord.RouteEmpNid);
            session.Out.WriteLine("{0} customers, {1} items, {2} employees", download.AllCustomers.Count(), download.AllItemRecords.Count(), download.AllEmployees.Count());
        }

        /// <summary>
        /// upload: MobileSync.UploadOnly: what was recorded goes to the back office, then the sellable inventory
        /// is refreshed.
        /// </summary>
        static void Upload(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            RunSync(session, sync => sync.UploadOnly(SetHandheldClock));
            foreach (var mobileUpload in cache.AllMobileUploads)
                session.Out.WriteLine("upload {0} {1}", mobileUpload.MobileUploadGUID, mobileUpload.UploadStatus);
        }

        /// <summary>
        /// inventory: MobileSync.RefreshInventory, then the route warehouse's sellable quantity of each item.
        /// </summary>
        static void Inventory(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            RunSync(session, sync => sync.RefreshInventory(SetHandheldClock));
            foreach (var item in cache.MobileDownload.AllItemRecords)
                session.Out.WriteLine("{0} {1} {2}", item.RecNid, item.RecKey, cache.GetSellableInventoryInRouteWhseNid(item.RecNid));
        }

        /// <summary>
        /// backup: copies the data folder to the Backup folder and verifies the copy.
        /// </summary>
        static void Backup(Session session, List<string> args)
        {
            if (!MobileCache.BackupEverythingNow(session.Folders, null))
                throw new InvalidOperationException("no backup folder");
            session.Out.WriteLine("backed up {0} files to {1}", Directory.GetFiles(session.Folders.BackupDataFolder).Length, session.Folders.BackupDataFolder);
            var result = MobileCache.VerifyBackupDataNow(session.Folders);
            session.Out.WriteLine(string.IsNullOrEmpty(result) ? "backup verified" : result);
        }

        /// <summary>
        /// restore: copies the Backup folder back over the data folder and loads what was restored.
        /// </summary>
        static void Restore(Session session, List<string> args)
        {
            if (!MobileCache.RestoreEverythingNow(session.Folders, null))
                throw new InvalidOperationException("no backup folder");
            session.Out.WriteLine("restored {0} files from {1}", Directory.GetFiles(session.Folders.DataFolder).Length, session.Folders.BackupDataFolder);
            session.LoadCache();
            if (session.Cache != null)
                session.Out.WriteLine("{0} uploads loaded", session.Cache.AllMobileUploads.Length);
        }

        /// <summary>
        /// login EMPNID PASSWORD: an employee this handheld offers for login, with the access password the
        /// download holds for them.
        /// </summary>
        static void Login(Session session, List<string> args)
        {
            if (args.Count < 1 || args.Count > 2)
                throw new ArgumentException("usage: login EMPNID PASSWORD");
            var cache = session.RequireCache();
            int empNid = int.Parse(args[0], CultureInfo.InvariantCulture);
            var employee = cache.MobileDownload.GetEmployeesWhoCanLogin(false).FirstOrDefault(x => x.RecNid == empNid);
            if (employee == null)
                throw new InvalidOperationException("employee " + empNid + " cannot log in on this handheld");
            string password = EmployeePasswordManager.GetPasswordToMatch(cache, ePasswordType.Access, empNid);
            if (!string.IsNullOrEmpty(password) && (args.Count < 2 || args[1] != password))
                throw new InvalidOperationException("wrong password for " + employee.RecKey);
            SharedCache.SetLoggedInEmpNid(cache, empNid, !string.IsNullOrEmpty(password));
            ePasswordType.Access.MarkPasswordAsEntered(empNid);
            session.Out.WriteLine("logged in: {0} {1} {2}", employee.RecNid, employee.RecKey, employee.RecName);
        }

        /// <summary>
        /// clockin [ODOMETER]: the clock-in record and the day's clock-in event.
        /// </summary>
        static void ClockIn(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            session.Out.WriteLine(cache.ClockIn());
            cache.MobileEventSummary.ClockInNow(args.Count > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 0);
            PrintClock(session, cache);
        }

        /// <summary>
        /// clockout [ODOMETER]: the clock-out record and the day's clock-out event.
        /// </summary>
        static void ClockOut(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            session.Out.WriteLine(cache.ClockOut());
            cache.MobileEventSummary.ClockOutNow(args.Count > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 0);
            PrintClock(session, cache);
        }

        static void PrintClock(Session session, MobileCache cache)
        {
            var summary = cache.MobileEventSummary;
            session.Out.WriteLine("clocked in: {0}", cache.IsClockedIn());
            session.Out.WriteLine("day: in {0:HH:mm:ss} (odometer {1}), out {2:HH:mm:ss} (odometer {3}), clocked in {4}", summary.StartTime, summary.StartMileage, summary.EndTime, summary.EndMileage, summary.IsClockedIn);
        }

        /// <summary>
        /// customers TEXT: the customers whose key or name holds TEXT, and the letters that could come next.
        /// </summary>
        static void Customers(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            Customer[] customers;
            char[] nextChars;
            cache.MobileDownload.SearchCustomers(string.Join(" ", args), out customers, out nextChars, null);
            foreach (var customer in customers)
                session.Out.WriteLine("{0} {1} {2}", customer.RecNid, customer.RecKey, customer.RecName);
            session.Out.WriteLine("{0} found; next letters: {1}", customers.Length, new string(nextChars));
        }

        /// <summary>
        /// items TEXT: a UPC finds its items through the barcode lookup; other text the items whose key or name
        /// holds it.
        /// </summary>
        static void Items(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            string text = string.Join(" ", args);
            if (text.Length >= 6 && new sollevik.UPC(text).IsValid)
            {
                var itemNids = cache.GetBarcodeItemNidsOrDefault(text) ?? new int[0];
                foreach (var itemNid in itemNids)
                    session.Out.WriteLine("{0} {1} {2}", itemNid, cache.GetItemRecKey(itemNid), cache.GetItemRecName(itemNid));
                session.Out.WriteLine("{0} found by barcode", itemNids.Length);
                return;
            }
            ItemRecord[] items;
            char[] nextChars;
            cache.MobileDownload.SearchItemRecords(text, out items, out nextChars, (sollevik.RecNidSet)null);
            foreach (var item in items)
                session.Out.WriteLine("{0} {1} {2}", item.RecNid, item.RecKey, item.RecName);
            session.Out.WriteLine("{0} found; next letters: {1}", items.Length, new string(nextChars));
        }

        /// <summary>
        /// route [yyyyMMdd]: the day's stops (today by default) in route sequence, with what is to do at each.
        /// </summary>
        static void Route(Session session, List<string> args)
        {
            var cache = session.RequireCache();
            var date = args.Count > 0 ? DateTime.ParseExact(args[0], "yyyyMMdd", CultureInfo.InvariantCulture) : DateTime.Today;
            var entries = cache.GetTodoEntries(date);
            session.Out.WriteLine("route for {0:yyyy-MM-dd} ({0:dddd}): {1} stops", date, entries.Length);
            foreach (var entry in entries)
            {
                var todo = TodoStatus.GetTodoStatusDescription(cache, entry).Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                session.Out.WriteLine("{0} {1} {2} {3}: {4}", entry.Sequence, entry.Customer.RecNid, entry.Customer.RecKey, entry.Customer.RecName, string.Join(", ", todo));
            }
        }

        /// <summary>
        /// customer CUSNID: the customer's orders by day with their items, the item history, and the receivables.
        /// </summary>
        static void CustomerInfo(Session session, List<string> args)
        {
            if (args.Count != 1)
                throw new ArgumentException("usage: customer CUSNID");
            var cache = session.RequireCache();
            int cusNid = int.Parse(args[0], CultureInfo.InvariantCulture);
            var customer = cache.MobileDownload.Customer(cusNid);
            session.Out.WriteLine("customer {0} {1} {2}", customer.RecNid, customer.RecKey, customer.RecName);
            foreach (var day in cache.GetCustomerOrderHistory(cusNid, 0, 10).Days)
            {
                session.Out.WriteLine("orders {0:yyyy-MM-dd} {1}: {2} {3}", day.Date, day.Status, day.OrderNumbers, day.CutsDescription);
                foreach (var item in day.Items)
                    session.Out.WriteLine("  {0} {1} ordered {2} delivered {3} at {4:0.00} total {5:0.00}", item.ItemNid, item.RecKey, item.QtyOrdered, item.QtyDelivered, item.UnitPrice, item.Total);
            }
            foreach (var sale in cache.GetCustomerItemHistoryForAllItems(cusNid, 0))
                session.Out.WriteLine("item {0} {1}: order {2} delivered {3:yyyy-MM-dd} shipped {4} of {5} at {6:0.00}", sale.ItemNid, cache.GetItemRecKey(sale.ItemNid), sale.OrderNumber, (DateTime)sale.DeliveryDate, sale.QtyShipped, sale.QtyOrdered, (decimal)sale.UnitPrice);
            var ar = new MobileAR(cache, customer, true);
            foreach (var record in ar.ExistingArInfoRecords)
                session.Out.WriteLine("receivable {0}, due {1:yyyy-MM-dd}", record, record.DueByDate);
            session.Out.WriteLine("balance owed {0:0.00}, open credit {1:0.00}", ar.ExistingARTotalOwed, ar.ExistingAROpenCredit);
        }
    }
}
