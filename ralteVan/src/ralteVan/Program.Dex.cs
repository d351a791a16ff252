using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DEXLib;
using MobileDatabase;
using MobileDatabase.Upload;
using sollevik;
using sollevik.PricingLogic;
using sollevik.VendLib;

namespace ralteVan
{
    public static partial class Program
    {
        static partial void AddDexCommands(Dictionary<string, Action<Session, List<string>>> commands)
        {
            commands["dexvend"] = DexVend;
            commands["dex"] = Dex;
        }

        /// <summary>
        /// What a screen shows while DEX runs; the start shows nothing until the job's result.
        /// </summary>
        class DexProgress : DexEcho
        {
            public void Reset() { }
            public void echoProgressCharacter(char chr) { }
            public void echoDexDump(DexDump DexDump) { }
        }

        /// <summary>
        /// dexvend EQUIPNID: reads the vending machine's audit on the DEX port, compares it with the
        /// machine's last audit (the last one read into this upload, else the download's) and hands
        /// the vends per column to the machine's vend entry as its DEX quantities; the audit is kept
        /// in the upload, and the vend entry is saved as vend saves it.
        /// </summary>
        static void DexVend(Session session, List<string> args)
        {
            if (args.Count != 1)
                throw new ArgumentException("usage: dexvend EQUIPNID");
            MobileCache cache = session.RequireCache();
            int equipNid = int.Parse(args[0], CultureInfo.InvariantCulture);
            var equipment = cache.MobileDownload.EquipmentRecord(equipNid);
            if (equipment == null || !equipment.IsVendingMachine)
                throw new ArgumentException("no vending machine " + args[0]);
            var customer = cache.MobileDownload.Customer(equipment.CusNid);
            VendMachine machine;
            VendEntryController controller = GetVendEntry(cache, customer.RecNid, equipNid, out machine);

            string text = new DexInterface(new DexInterface.DexInterfaceData(cache, null, customer, null, session.Config.DEXCommPort, 0), 0, new RS232(session.Config.DEXCommPort, DexInterface.BaudRate)).ReceiveVendingMachineString(new DexProgress());
            var audit = new VendDexData(text, DateTime.Now);
            var last = cache.MobileUpload.VendingMachineDEXDumpEntries.LastOrDefault(x => x.EquipNid == equipNid);
            VendDexData prior = last != null ? new VendDexData(last.DEXFileText, last.EntryTime)
                : equipment.DEXData != null ? new VendDexData(equipment.DEXData, null) : null;
            cache.MobileUpload.AddVendingMachineDEXDumpEntry(new VendingMachineDEXDump(customer.RecNid, equipNid, SharedCache.LoggedInEmpNid, audit.InterfaceTime, text));

            session.Out.WriteLine("audit of {0} {1} serial {2}: cash sales {3:0.00}, {4} columns", machine.RecName, audit.VendMachineName, audit.MachineSerialNumber,
                audit.CumulativeVendedCash / 100m, audit.NumberOfColumns);
            if (prior == null)
                session.Out.WriteLine("no earlier audit of machine {0}", equipNid);
            VendDexData.DexSale[] sales = VendDexData.GetDexSales(prior, audit).ToArray();
            foreach (var sale in sales)
                session.Out.WriteLine("  column {0}: vended {1} (vends {2} -> {3})", sale.ColumnID, (object)sale.QtyDexed ?? "-", (object)sale.PriorQty ?? "-", (object)sale.CurrentQty ?? "-");

            controller.SetQtyDexed(sales.Where(x => x.QtyDexed != null).Select(x => new DexResults.DexQtyPair(x.QtyDexed.Value, x.ColumnID)).ToArray(), controller.VendFillsAreInCases);
            foreach (VendItemController item in controller.ItemControllers)
                session.Out.WriteLine("  column {0} {1}: level {2}, dexed {3}, counted {4}", item.ColumnIDs, item.ItemRecKey, item.OldClosing, item.QtyDexed, item.QtyCounted);
            SaveVendEntry(session, cache, controller, customer.RecNid);
        }

        /// <summary>
        /// dex ORDERNO: sends the order to the customer's DEX receiver on the DEX port (894), reads the
        /// store's reply (895), applies the store's adjustments to the order and answers (the
        /// distributor's 895), reading the store's last reply when the answer asks for one; prints
        /// the adjustments and the order after them, and saves it. Each exchange is logged in the data folder.
        /// </summary>
        static void Dex(Session session, List<string> args)
        {
            if (args.Count != 1)
                throw new ArgumentException("usage: dex ORDERNO");
            MobileCache cache = session.RequireCache();
            int orderNumber = int.Parse(args[0], CultureInfo.InvariantCulture);
            Order order = cache.GetMobileOrder(orderNumber);
            if (order == null)
                throw new ArgumentException("no order " + args[0]);
            var customer = cache.MobileDownload.Customer(order.ToCusNid);
            var commInfo = new DEXCommInfoForMobileCache(cache, cache.MobileDownload, customer, order);
            string[] errors = commInfo.GetErrors().ToArray();
            if (errors.Length > 0)
                throw new DEXException(string.Join(" ", errors), false, true);
            var data = new DexInterface.DexInterfaceData(cache, new[] { order }, customer, commInfo, session.Config.DEXCommPort, cache.MobileDownload.HandheldRecord.SigKey);
            if (data.Orders.Length == 0)
                throw new ArgumentException(string.Format("order {0} cannot be sent by DEX", orderNumber));

            string dexCommID = commInfo.GetDistributorDEXCommID(order.CompanyNid);
            var progress = new DexProgress();
            // The order number serves as the transmission control number: one transmission an order.
            var dex = new DexInterface(data, orderNumber, new RS232(session.Config.DEXCommPort, DexInterface.BaudRate));
            dex.Send(dexCommID, progress);
            DEXOrderChange[] changes = dex.Receive(dexCommID, progress);
            DEXOrderChange.ApplyChanges(order, changes);
            session.Out.WriteLine(DEXOrderChange.GetAdjustmentSummary(cache, changes).TrimEnd());
            if (dex.Respond(dexCommID, changes, progress))
            {
                changes = dex.Receive(dexCommID, progress);
                DEXOrderChange.ApplyChanges(order, changes);
                session.Out.WriteLine(DEXOrderChange.GetAdjustmentSummary(cache, changes).TrimEnd());
            }
            order.OrderDEXStatus = eOrderDEXStatus.Succeeded;
            order.Recompute();
            cache.SaveOrderAndUpdateRetailPrices(order, false);

            session.Out.WriteLine("order {0} for {1} {2} after DEX", order.OrderNumber, customer.RecNid, customer.RecName);
            foreach (var line in order.OrderLines)
                session.Out.WriteLine("  {0} {1} x {2} price {3:0.00}", line.ItemNid, line.ItemRecName, line.QtyShipped, line.UnitPrice);
            session.Out.WriteLine("total {0:0.00}", order.InvoiceTotal);
            session.Out.WriteLine("DEX log: {0}", session.Folders.GetDEXFileName(cache.MobileUpload.MobileUploadGUID));
        }
    }
}
