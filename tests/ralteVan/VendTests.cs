using System.IO;
using System.Linq;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// The vend job on machine 501 of the sample route (column 1 COLA24: level 12, par 20 @ 1.50;
    /// column 3 LEMLIME20: level 10, par 16 @ 2.00).
    /// </summary>
    [Collection("MoneyX.Decimals")] // loading the route sets MoneyX.Decimals
    public class VendTests
    {
        [Fact]
        public void VendSavesTheTicketWithItsCashExpectedAndRefusesOneWithErrors()
        {
            var dataFolder = Route.NewDataFolder(true);
            // Column 1: 12 + 10 = 22 is 2 over par, so 2 sold at 1.50; column 3 is filled to par.
            // Column 4: 15 - 20 leaves -5, an error preventing posting.
            var printed = Route.Run(dataFolder, "login 7 1234", "vend 103 501 1=10 3=6", "vend 103 501 4=-20");
            Assert.Contains("column 1 COLA24: level 12, fill 10, sold 2 @ 1.50, new level 20, par 20", printed);
            Assert.Contains("cash expected 3.00", printed);
            Assert.Contains("error preventing posting: Invalid closing inventory (-5) - must be from 0 to 999\nnot saved", printed.Replace("\r", ""));
            var ticket = File.ReadAllLines(Path.Combine(dataFolder, "upload01.txt")).Single(x => x.StartsWith("@V"));
            Assert.Contains("\td501\te103\tf7\t", ticket);
            Assert.Contains("\tC1\tD1001\tG2\tE10\tK150\t", ticket);
            Assert.Contains("\tC3\tD1003\tG0\tE6\tK200\t", ticket);
        }
    }
}
