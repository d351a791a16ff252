using System.IO;
using System.Text.RegularExpressions;
using Devices;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// The dex and dexvend jobs with the store's DEX receiver or a vending machine on a pty pair
    /// (stubs/Devices), the program's DEX port set to the other end.
    /// </summary>
    [Collection("MoneyX.Decimals")]
    public class DexJobTests
    {
        static string DataFolderOn(SerialLine line)
        {
            var dataFolder = Route.NewDataFolder(true);
            File.WriteAllText(Path.Combine(dataFolder, "config.txt"), "DEXCommPort\t" + line.A + "\n");
            return dataFolder;
        }

        static string OrderNumber(string printed)
        {
            return Regex.Match(printed, @"order (\d+) for").Groups[1].Value;
        }

        /// <summary>
        /// Corner Market (101) is set up for DEX and the store counts line 1 (Cola, 5 delivered) one
        /// short: 4 x (15.99 - 1.00 + 1.20) + 3 x 16.19 = 113.33, plus 7.25% tax on 104.93 = 120.94.
        /// Harbor Deli (102) has no DEX setup.
        /// </summary>
        [Fact]
        public void DexAppliesTheStoresAdjustmentAndRefusesACustomerWithoutDex()
        {
            using (var line = new SerialLine())
            using (var store = new DexStore(line.B, "STORE00001", 1, 1))
            {
                store.Start();
                var dataFolder = DataFolderOn(line);

                string printed = Route.Run(dataFolder, "dex " + OrderNumber(Route.Run(dataFolder, "order 101 1001=5 1002=3")));
                string refused = Route.Run(dataFolder, "dex " + OrderNumber(Route.Run(dataFolder, "order 102 1001=2")));

                Assert.Contains("Item COLA24 (Cola 12oz can 24pk) Qty changed from 5 to 4", printed);
                Assert.Contains("  1001 Cola 12oz can 24pk x 4 price 15.99\n  1002 Diet Cola 12oz can 24pk x 3 price 15.99\ntotal 120.94", printed.Replace("\r", ""));
                Assert.Single(store.AcceptedFinals);
                Assert.Contains("DEX data received", File.ReadAllText(Regex.Match(printed, "DEX log: (.*)").Groups[1].Value.Trim()));
                Assert.StartsWith("error: No DUNS number has been set for this customer, so DEXing cannot continue.", refused);
            }
        }

        /// <summary>
        /// Machine 501 (Cola, Diet Cola, Lemon-lime, Water in columns 1-4) sells 3, 2, 0 and 1
        /// between two reads; the vend entry counts each column's opening level less its vends and
        /// is saved, so the next vend of the machine starts from them: 3 x 1.50 + 2 x 1.50 + 1 x 1.25.
        /// </summary>
        [Fact]
        public void DexVendSavesTheVendsBetweenTwoAuditsInTheVendEntry()
        {
            using (var line = new SerialLine())
            using (var machine = new VendingMachine(line.B, "0000501", "VM-CS30", "1=125:120,2=125:95,3=150:60,4=100:40", "1=3,2=2,4=1"))
            {
                machine.Start();

                string[] reads = Regex.Split(Route.Run(DataFolderOn(line), "login 7 1234", "dexvend 501", "dexvend 501", "vend 103 501 1=5 2=4").Replace("\r", ""), "(?m)(?=^audit of)");

                Assert.Equal(3, reads.Length);
                Assert.Contains("no earlier audit of machine 501", reads[1]);
                Assert.Contains("  column 1: vended 3 (vends 120 -> 123)\n  column 2: vended 2 (vends 95 -> 97)\n"
                    + "  column 3: vended - (vends 60 -> 60)\n  column 4: vended 1 (vends 40 -> 41)\n", reads[2]);
                Assert.Contains("  column 1 COLA24: level 12, dexed 3, counted 9\n", reads[2]);
                Assert.Contains("  column 4 WATER24: level 15, dexed 1, counted 14\n", reads[2]);
                string vend = reads[2].Substring(reads[2].IndexOf("vend machine 501"));
                Assert.Contains("  column 1 COLA24: level 12, fill 5, sold 3 @ 1.50, new level 14, par 20\n", vend);
                Assert.Contains("  column 2 DCOLA24: level 9, fill 4, sold 2 @ 1.50, new level 11, par 20\n", vend);
                Assert.Contains("cash expected 8.75\n", vend);
            }
        }
    }
}
