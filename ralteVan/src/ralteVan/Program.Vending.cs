using System;
using System.Collections.Generic;
using System.Linq;
using MobileDatabase;
using sollevik;
using sollevik.VendLib;

namespace ralteVan
{
    public static partial class Program
    {
        static partial void AddVendingCommands(Dictionary<string, Action<Session, List<string>>> commands)
        {
            commands["vend"] = Vend;
        }

        /// <summary>
        /// vend CUSNID EQUIPNID COLUMN=FILL ...: the vend service ticket for a machine at the customer's
        /// stop (the one already in the upload, or a new one), with the fill of the item in each column
        /// named (in cases when the machine's model fills in cases). Prints each item's level, fill
        /// and sales; a ticket with errors preventing posting is not saved, otherwise its cash
        /// expected is printed and it is saved to the upload.
        /// </summary>
        static void Vend(Session session, List<string> args)
        {
            if (args.Count < 2)
                throw new ArgumentException("usage: vend CUSNID EQUIPNID COLUMN=FILL ...");
            MobileCache cache = session.RequireCache();
            int cusNid = int.Parse(args[0]);
            int equipNid = int.Parse(args[1]);
            VendMachine machine;
            VendEntryController controller = GetVendEntry(cache, cusNid, equipNid, out machine);
            foreach (string arg in args.Skip(2))
            {
                string[] pair = arg.Split('=');
                if (pair.Length != 2)
                    throw new ArgumentException("expected COLUMN=FILL: " + arg);
                VendItemController item = controller.ItemControllers.FirstOrDefault(x => x.ContainsColumn(pair[0]));
                if (item == null)
                    throw new ArgumentException("no item in column " + pair[0]);
                item.SetQtyFilled(int.Parse(pair[1]), controller.VendFillsAreInCases);
            }

            session.Out.WriteLine("vend machine {0} {1} at customer {2}", equipNid, machine.RecName, cusNid);
            foreach (VendItemController item in controller.ItemControllers)
                session.Out.WriteLine("  column {0} {1}: level {2}, fill {3}, sold {4} @ {5:0.00}, new level {6}, par {7}",
                    item.ColumnIDs, item.ItemRecKey, item.OldClosing, item.QtyFilled ?? 0, item.QtySold ?? 0, item.OldPrice, item.NewClosing, item.NewPar);
            SaveVendEntry(session, cache, controller, cusNid);
        }

        /// <summary>
        /// Saves the vend entry's ticket to the upload with its cash expected, unless it has errors
        /// preventing posting: those are printed and nothing is saved.
        /// </summary>
        static void SaveVendEntry(Session session, MobileCache cache, VendEntryController controller, int cusNid)
        {
            string[] errors = controller.GetErrorsPreventingPosting(cache).ToArray();
            foreach (string error in errors)
                session.Out.WriteLine("error preventing posting: {0}", error);
            if (errors.Length > 0)
            {
                // GetTicket would write the lines into the ticket the upload holds.
                session.Out.WriteLine("not saved");
                return;
            }

            VendTicket ticket = controller.GetTicket();
            session.Out.WriteLine("cash expected {0:0.00}", ticket.ComputeCashExpected());
            VendStop.SaveVendTicket(cache, SharedCache.LoggedInEmpNid, cusNid, ticket, controller.ReplenishmentOrder);
            session.Out.WriteLine("saved vend ticket {0}: {1} lines", ticket.TicketNumber, ticket.Lines.Count);
        }

        /// <summary>
        /// The machine at the customer's vend stop for the logged-in employee, and its vend entry
        /// (the ticket already in the upload, or a new one) set up on the machine.
        /// </summary>
        static VendEntryController GetVendEntry(MobileCache cache, int cusNid, int equipNid, out VendMachine machine)
        {
            int empNid = SharedCache.LoggedInEmpNid;
            VendStop stop = VendStop.GetVendStopOrNull(cache, cusNid, ShortDate.Today, true);
            machine = stop == null ? null : stop.IncludedVendMachines.FirstOrDefault(x => x.EquipNid == equipNid);
            if (machine == null)
                throw new ArgumentException(string.Format("no vending machine {0} at customer {1} for employee {2}", equipNid, cusNid, empNid));
            VendEntryController controller = stop.GetOrCreateVendEntryController(cache, cusNid, empNid, equipNid);
            VendStop.InitializeVendEntryController(cache, controller, machine);
            return controller;
        }
    }
}
