/*
 * Exercises the vend ticket rules on machine 501. Each test sets fills, meter readings or ticket
 * lines and checks the cash the ticket expects. Most tests then apply the ticket to the machine's
 * inventory with VendCalculator, and some undo it to get the starting levels and meters back. The
 * constructor builds a fresh route folder, cache, machine and controller for every test. Each test
 * sets its column changes before it calls GetTicket.
 */
using System.IO;
using System.Linq;
using MobileDatabase;
using sollevik;
using sollevik.VendLib;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// The rules the vend jobs rest on, through VendEntryController and VendCalculator on machine 501
    /// of the sample route as the program's MobileCache loads it: columns 1-4 hold COLA24 12 of par
    /// 20 @ 1.50, DCOLA24 9/20 @ 1.50, LEMLIME20 10/16 @ 2.00, WATER24 15/24 @ 1.25; a cash meter at
    /// 45250 cents and a unit meter at 3120 vends @ 1.50.
    /// </summary>
    [Collection("MoneyX.Decimals")] // loading the route sets MoneyX.Decimals
    public class VendLibTests
    {
        readonly MobileCache _cache;
        readonly VendInventory _machine;
        readonly VendEntryController _controller;

        public VendLibTests()
        {
            var dataFolder = Route.NewDataFolder(true);
            // SetFolders fills the MobileFolders.Singleton that LoadFromDisk reads next. The
            // backup folder sits beside the new data folder.
            MobileCache.SetFolders(dataFolder, Path.Combine(Path.GetDirectoryName(dataFolder), "Backup"));
            _cache = MobileCache.LoadFromDisk(MobileFolders.Singleton);
            _machine = _cache.GetVendInventory(501);
            // The controller edits one ticket, for customer 103 and machine 501, against the
            // machine's downloaded planogram or one built from its vend setup lines.
            _controller = new VendEntryController(_cache, _machine, _cache.GetDownloadedVendPlanogramOrPlanogramFromVendSetupLines(501),
                new VendTicket { CusNid = 103, EquipNid = 501, TicketNumber = 100 });
        }

        VendItemController Column(string columnID)
        {
            // Single throws unless exactly one item controller holds the column.
            return _controller.ItemControllers.Single(x => x.ContainsColumn(columnID));
        }

        [Fact]
        public void FillsAboveParAreSoldAtTheOldPriceAndTheMetersCountTheirOwnSales()
        {
            Column("1").QtyFilled = 10;     // 12 + 10 is 2 over par 20: 2 sold @ 1.50
            Column("4").QtyFilled = 12;     // 15 + 12 is 3 over par 24: 3 sold @ 1.25
            VendTicket ticket = _controller.GetTicket();
            // Index 0 picks the first meter of each type: cash starts at 45250 and unit at 3120.
            VendTicketMeter cash = ticket.GetMeter(eVendTicketMeterType.Cash, 0), unit = ticket.GetMeter(eVendTicketMeterType.Unit, 0);
            cash.NewReading = 45925;
            unit.NewReading = 3126;
            // The single test vend is taken off the unit meter's 6 clicks.
            VendInventory.RecordMeterTestVends(ticket, eVendTicketMeterType.Unit, 0, 1);

            // 2 @ 1.50 + 3 @ 1.25 = 6.75, the over-par sales of the two fills.
            Assert.Equal((Money2)6.75m, ticket.ComputeCashExpected());
            Assert.Equal((Money2)6.75m, cash.Sales);        // 675 cents
            Assert.Equal((Money2)7.50m, unit.Sales);        // 6 vends less 1 test vend @ 1.50

            VendInventory after = VendCalculator.ApplyVendTicket(_machine, ticket);
            // Levels are capped at par: 12 + 10 gives 20, and 15 + 12 gives 24.
            Assert.Equal(new[] { 20, 9, 10, 24 }, after.VendLevels.Select(x => x.Level));
            Assert.Equal(new int?[] { 45925, 3126 }, after.Meters.Select(x => x.MeterReading));
            VendInventory undone = VendCalculator.UndoVendTicket(after, ticket);
            Assert.Equal(new[] { 12, 9, 10, 15 }, undone.VendLevels.Select(x => x.Level));
            Assert.Equal(new int?[] { 45250, 3120 }, undone.Meters.Select(x => x.MeterReading));
        }

        [Fact]
        public void UndoingAMeterPullPutsTheMeterBackAsItWas()
        {
            VendTicket ticket = _controller.GetTicket();
            VendTicketMeter unit = ticket.GetMeter(eVendTicketMeterType.Unit, 0);
            unit.MeterStatus = eVendTicketMeterStatus.Pull;
            unit.NewReading = 3126;
            unit.NewPrice = (Money2)1.75m;

            VendInventory after = VendCalculator.ApplyVendTicket(_machine, ticket);
            // After a pull only the cash meter is left on the machine.
            Assert.Equal(new int?[] { 45250 }, after.Meters.Select(x => x.MeterReading));
            VendInventory undone = VendCalculator.UndoVendTicket(after, ticket);
            // Undo restores the pulled unit meter with its old reading and old price, not the new
            // 1.75.
            Assert.Equal(new object[] { 3120, (Money2)1.50m }, new object[] { undone.Meters[1].MeterReading, undone.Meters[1].MeterPrice });
        }

        [Fact]
        public void AUnitMeterThatRollsOverCountsTheVendsPastItsTop()
        {
            var unit = new VendTicketMeter { MeterType = eVendTicketMeterType.Unit, MeterStatus = eVendTicketMeterStatus.Roll, OldPrice = (Money2)1.50m, OldReading = 9990, NewReading = 6 };

            Assert.Equal(16, unit.Clicks);          // 9991 to 9999, 0 and 1 to 6
            // 16 clicks @ 1.50.
            Assert.Equal((Money2)24.00m, unit.Sales);
        }

        [Fact]
        public void ACloseoutSellsEverythingLeftAndTurnsInTheChangeFund()
        {
            // This fill is dropped by the closeout, so the expected cash counts the 12 cases the
            // column held, not 17.
            Column("1").QtyFilled = 5;
            _controller.CloseoutMachine((Money2)20m);
            VendTicket ticket = _controller.GetTicket();

            // 12 @ 1.50 + 9 @ 1.50 + 10 @ 2.00 + 15 @ 1.25 = 70.25, and the change fund of 20.00
            Assert.Equal((Money2)90.25m, ticket.ComputeCashExpected());
            Assert.DoesNotContain(ticket.Lines, x => x is VendFill);
            Assert.All(VendCalculator.ApplyVendTicket(_machine, ticket).VendLevels, x => Assert.Equal(0, x.Level));
        }

        [Fact]
        public void AColumnSwapIsReversedBySwappingBack()
        {
            var ticket = new VendTicket { CusNid = 103, EquipNid = 501, TicketNumber = 100 };
            ticket.Lines.Add(VendSwapColumn.GetVendSwapColumn(_machine, "1", "2"));

            // Reversing a swap of 1 with 2 gives a single swap of 2 with 1.
            var swap = Assert.IsType<VendSwapColumn>(ticket.GetReversalTicket(7).Lines.Single());
            Assert.Equal(new object[] { eVendTicketLineType.SwapColumn, "2", "1" }, new object[] { swap.LineType, swap.ColumnID, swap.SwapWithColumnID });
        }

        [Fact]
        public void APriceAndParChangeTakesEffectAfterTheTicketAndThePlanogramAsksForItBack()
        {
            VendItemController lemonLime = Column("3");
            lemonLime.NewPar = 20;
            lemonLime.NewPrice = (Money2)2.25m;
            lemonLime.QtyFilled = 12;       // 10 + 12 is 2 over the new par: 2 sold at the old 2.00
            VendTicket ticket = _controller.GetTicket();

            // 2 over-par cases at the old 2.00, not the new 2.25.
            Assert.Equal((Money2)4.00m, ticket.ComputeCashExpected());
            VendInventory after = VendCalculator.ApplyVendTicket(_machine, ticket);
            VendColumn column = after.GetVendColumn("3");
            Assert.Equal(20, column.Par);
            Assert.Equal((Money2)2.25m, column.VendPrice);
            // GetLevel(1003) reads the same level of 20 as column 3.
            Assert.Equal(20, after.GetLevel(1003));

            // Planogram PLAN-A still has par 16 @ 2.00 in column 3; only the par is put back
            // automatically, since the machine prices its columns by item.
            Assert.StartsWith("Column 3: change par from 20 to 16, change price from ", _cache.GetVendPlanogramTodo(after).Single());
            var change = Assert.IsType<VendParChange>(_cache.GetAutomaticPlanogramChanges(after).Single());
            Assert.Equal(new[] { 20, 16 }, new[] { change.OldPar, change.NewPar });
        }
    }
}
