using System.Diagnostics;
using System.Linq;
using System.Threading;
using DEXLib;
using Devices;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// The handheld's DEX link (DexDataComm over its RS232 class) on a pty pair, with the store's
    /// DEX receiver of stubs/Devices on the other end.
    /// </summary>
    public class DexSerialLineTests
    {
        class Echo : DexEcho
        {
            public string Progress = "";
            public void Reset() { }
            public void echoProgressCharacter(char chr) { Progress += chr; }
            public void echoDexDump(DexDump DexDump) { }
        }

        static RS232Error Transmit(SerialLine line, string text, Echo echo)
        {
            return new DexDataComm("SOLLEVIK01", new DexLog(echo), new RS232(line.A, DexInterface.BaudRate)).dex_initiate_transmit(text);
        }

        /// <summary>
        /// The store refuses the first data block of a 360-byte document (two blocks): it is sent
        /// again at once rather than after the 3 s wait for an ack, and the store gets the
        /// document once.
        /// </summary>
        [Fact]
        public void NakedBlockIsSentAgainAtOnce()
        {
            string text = string.Concat(Enumerable.Range(0, 30).Select(i => string.Format("LINE{0:000}ABC\r\n", i)));
            using (var line = new SerialLine())
            using (var store = new DexStore(line.B, "STORE00001", 1, 1) { BlocksToRefuse = 1 })
            {
                store.Start();
                var watch = Stopwatch.StartNew();

                Assert.Equal(RS232Error.DEX_SUCCEEDED, Transmit(line, text, new Echo()));

                Assert.InRange(watch.ElapsedMilliseconds, 0, 2500);
                Assert.Equal(0, store.BlocksToRefuse);
                Assert.True(SpinWait.SpinUntil(() => store.Received.Count > 0, 2000));
                Assert.Equal(text, store.Received.Single());
            }
        }

        /// <summary>
        /// A store that acks the handheld's header and never answers it: the handheld waits 2 s
        /// for the store's ENQ and ends with RS232_TIMEOUT, echoing 'F' last.
        /// </summary>
        [Fact]
        public void ReceiverThatNeverAnswersEndsInTimeout()
        {
            using (var line = new SerialLine())
            using (var store = new DexStore(line.B, "STORE00001", 1, 1) { Mute = true })
            {
                store.Start();
                var echo = new Echo();

                Assert.Equal(RS232Error.RS232_TIMEOUT, Transmit(line, "ST*894*0100\r\n", echo));
                Assert.EndsWith("F", echo.Progress);
            }
        }
    }

    public class VendAuditFormatTests
    {
        /// <summary>
        /// One machine's state as two makes write it: one record a line with the model in ID1 (as
        /// stubs/Devices does); '~' between records, no model (the machine is named by its DXS comm
        /// ID), a product name after each price and each PA2 ahead of its PA1.
        /// </summary>
        [Theory]
        [InlineData("DXS*0000000501*VA*V0/6*1\r\nST*001*0001\r\nID1*0000501*VM-CS30*0001**0000501\r\nCA2*40600*323*725*6\r\n"
            + "PA1*1*125\r\nPA2*123*15375*3*375\r\nPA1*3*150\r\nPA2*60*9000*0*0\r\nG85*1234\r\nSE*8*0001\r\nDXE*1*1\r\n", "VM-CS30")]
        [InlineData("DXS*RST0000501*VA*V1/1*1~ST*001*0001~ID1*0000501**0001~CA2*40600*323*725*6~"
            + "PA2*123*15375*3*375~PA1*1*125*COLA~PA2*60*9000*0*0~PA1*3*150*LEMLIME~SE*8*0001~DXE*1*1", "RST0000501")]
        public void AuditsOfTwoMakesReadAlike(string audit, string name)
        {
            var data = new VendDexData(audit, null);

            Assert.Equal(new object[] { name, "0000501", 40600L, 725L }, new object[] { data.VendMachineName, data.MachineSerialNumber, data.CumulativeVendedCash, data.IntervalVendedCash });
            Assert.Equal(new[] { "[Column: 1 Price=1.25 CumulativeVends=123 IntervalVends=3]", "[Column: 3 Price=1.50 CumulativeVends=60 IntervalVends=0]" },
                data.Columns.Select(x => x.ToString()));
        }
    }
}
