using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DEXLib;
using MobileDatabase;
using sollevik;
using sollevik.PricingLogic;
using Xunit;

namespace ralteVan.Tests
{
    /// <summary>
    /// The store or vending-machine end of a DEX link, in memory: it acks the handheld's ENQ with
    /// DLE '0' and its blocks with DLE '1', DLE '0', ..., and answers each EOT of the handheld with
    /// the next of its answers. Everything the handheld writes is recorded.
    /// </summary>
    internal class DexPeer : ISerialPort, DexEcho
    {
        readonly Queue<byte> toRead = new Queue<byte>();
        readonly Queue<byte[]> answers;
        byte ack = (byte)'1';
        public readonly List<byte> Written = new List<byte>();
        public readonly StringBuilder Progress = new StringBuilder();

        public DexPeer(params byte[][] answers) { this.answers = new Queue<byte[]>(answers); }

        public void Initialize() { }
        public void Close() { }
        public void Cancel() { }
        public void flushReceiveBuffer() { toRead.Clear(); }

        public void WriteBytes(byte[] b, Action<byte> traceByte)
        {
            foreach (byte x in b)
                traceByte(x);
            Written.AddRange(b);
            byte[] reply = new byte[0];
            if (b.Length == 1 && b[0] == DexDataComm.ENQ)
            {
                reply = new byte[] { DexDataComm.DLE, (byte)'0' };
                ack = (byte)'1';
            }
            else if (b.Length > 4 && b[0] == DexDataComm.DLE)
            {
                reply = new byte[] { DexDataComm.DLE, ack };
                ack = ack == (byte)'1' ? (byte)'0' : (byte)'1';
            }
            else if (b.Length == 1 && b[0] == DexDataComm.EOT && answers.Count > 0)
                reply = answers.Dequeue();
            foreach (byte x in reply)
                toRead.Enqueue(x);
        }

        public RS232Error ReadByte(out byte chr, int timeoutInMilliseconds)
        {
            bool any = toRead.Count > 0;
            chr = any ? toRead.Dequeue() : (byte)0;
            return any ? RS232Error.DEX_SUCCEEDED : RS232Error.RS232_TIMEOUT;
        }

        public void Reset() { }
        public void echoProgressCharacter(char chr) { Progress.Append(chr); }
        public void echoDexDump(DexDump DexDump) { }

        /// <summary>
        /// ENQ, DLE and the start byte, the text, DLE ETX, the CRC low byte first (by default the
        /// DEX CRC-16 of the text and ETX), EOT.
        /// </summary>
        public static byte[] Block(byte start, string text, int? crc = null)
        {
            var b = new List<byte> { DexDataComm.ENQ, DexDataComm.DLE, start };
            b.AddRange(Encoding.ASCII.GetBytes(text));
            int c = crc ?? new Crc16().ComputeChecksum(Encoding.ASCII.GetBytes(text + "\x03"));
            b.AddRange(new byte[] { DexDataComm.DLE, DexDataComm.ETX, (byte)c, (byte)(c >> 8), DexDataComm.EOT });
            return b.ToArray();
        }

        /// <summary>
        /// The text of the data blocks the handheld sent after the given point of what it wrote.
        /// </summary>
        public string SentText(int from)
        {
            var text = new StringBuilder();
            byte[] w = Written.Skip(from).ToArray();
            for (int i = 0; i + 1 < w.Length; i++)
                if (w[i] == DexDataComm.DLE && w[i + 1] == DexDataComm.STX)
                    for (i += 2; !(w[i] == DexDataComm.DLE && (w[i + 1] == DexDataComm.ETX || w[i + 1] == DexDataComm.ETB)); i++)
                        text.Append((char)w[i]);
            return text.ToString();
        }
    }

    public class DexLinkTests
    {
        const string Audit = "ID1*SN123\r\nPA1*10*125\r\n";

        /// <summary>
        /// CRC-16/ARC values worked out apart from the program: "0123456789RR01L01" ETX gives 930A,
        /// "00VENDMACH01R01L01" ETX 84F1, the audit text ETX 52BD. A block with a bad CRC is NAKed
        /// and not kept.
        /// </summary>
        [Theory]
        [InlineData(0x52BD, Audit)]
        [InlineData(0x53BD, "")]
        public void ReceiveChecksTheBlockCrc(int auditCrc, string stored)
        {
            var peer = new DexPeer(DexPeer.Block(DexDataComm.SOH, "00VENDMACH01R01L01", 0x84F1).Concat(DexPeer.Block(DexDataComm.STX, Audit, auditCrc)).ToArray());
            var received = new BufferAccumulator();

            RS232Error result = new DexDataComm("0123456789", new DexLog(peer), peer).dex_initiate_receive(received);

            Assert.Equal(RS232Error.DEX_SUCCEEDED, result);
            byte[] header = new byte[] { DexDataComm.DLE, DexDataComm.SOH }.Concat(Encoding.ASCII.GetBytes("0123456789RR01L01"))
                .Concat(new byte[] { DexDataComm.DLE, DexDataComm.ETX, 0x0A, 0x93 }).ToArray();
            Assert.Equal(header, peer.Written.Skip(1).Take(header.Length).ToArray());
            Assert.Equal(stored, received.GetString());
            Assert.Equal(stored == "", peer.Written.Contains(DexDataComm.NAK));
        }

        /// <summary>
        /// The handheld's ack of the first data block is lost on a noisy line: the store sends that
        /// block again, first garbled (NAKed), then whole. The block is kept once.
        /// </summary>
        [Fact]
        public void ABlockSentAgainAfterALostAckIsKeptOnce()
        {
            string first = "ST*895*0001\r\nG87*R*D*1234*AB12*0\r\n", last = "G85*AB12\r\nSE*4*0001\r\n";
            var crc = new Crc16();
            var b = new List<byte> { DexDataComm.ENQ };
            foreach (var block in new[] { new { Text = first, End = DexDataComm.ETB, Garbled = false }, new { Text = first, End = DexDataComm.ETB, Garbled = true },
                new { Text = first, End = DexDataComm.ETB, Garbled = false }, new { Text = last, End = DexDataComm.ETX, Garbled = false } })
            {
                byte[] text = Encoding.ASCII.GetBytes(block.Text);
                int c = crc.ComputeChecksum(text.Concat(new[] { block.End }).ToArray()) ^ (block.Garbled ? 0x0100 : 0);
                b.AddRange(new byte[] { DexDataComm.DLE, DexDataComm.STX });
                b.AddRange(text);
                b.AddRange(new byte[] { DexDataComm.DLE, block.End, (byte)c, (byte)(c >> 8) });
            }
            b.Add(DexDataComm.EOT);
            var peer = new DexPeer(DexPeer.Block(DexDataComm.SOH, "00VENDMACH01R01L01", 0x84F1).Concat(b).ToArray());
            var received = new BufferAccumulator();

            Assert.Equal(RS232Error.DEX_SUCCEEDED, new DexDataComm("0123456789", new DexLog(peer), peer).dex_initiate_receive(received));
            Assert.Equal(first + last, received.GetString());
        }
    }

    public class DexResponseTests
    {
        // The store's 895 for invoice 1234: line 1 shipped as 10 at 12.50 with a 0.75 discount,
        // line 2 removed by the store, a 5.00 delivery charge on the invoice.
        const string Reply = "ST*895*0001\r\nG87*R*{0}*1234*AB12*1*PO55\r\nLS*0100\r\n"
            + "G89*1*10*CA*012345678905***012345678912*12.50\r\nG72*97*02***0.75\r\nG89*2*0*CA*012345678929\r\nG72*96*12\r\nLE*0100\r\n"
            + "G72*516*02***5.00\r\nG85*AB12\r\nSE*10*0001\r\n";

        [Theory]
        [InlineData("D", 10)]
        [InlineData("C", -10)]
        public void ParsesAnAdjustedInvoice(string deliveryOrCredit, int qty)
        {
            DEXResponse r = DEXResponseParser.ParseResponse(string.Format(Reply, deliveryOrCredit)).Single();

            Assert.False(r.IsAcknowledgement);
            Assert.Equal(new object[] { "1234", 1, "PO55", "AB12" }, new object[] { r.OrderNumber, r.AdjustmentNumber, r.RetailerOrderNumber, r.IntegrityCheckValue });
            var line = r.LineLevelChanges[0];
            Assert.Equal(new object[] { 1, qty, 12.50m, "CA", "012345678905", "012345678912" },
                new object[] { line.SequenceNumber, line.ChangeQtyTo, line.ChangePriceTo, line.DEXPackName, line.RetailUPC, line.CaseUPC });
            var discount = line.AdjustmentChanges.Single();
            Assert.Equal(new object[] { "97", 0.75m, true }, new object[] { discount.AdjustmentType, discount.ChangeAdjustmentTo, discount.IsDiscount });
            Assert.Equal("REMOVE", r.LineLevelChanges[1].AdjustmentChanges.Single().AdjustmentType);
            var delivery = r.InvoiceLevelChange.AdjustmentChanges.Single();
            Assert.Equal(new object[] { "516", 5.00m, false }, new object[] { delivery.AdjustmentType, delivery.ChangeAdjustmentTo, delivery.IsDiscount });
        }

        [Fact]
        public void ReadsAnAcknowledgementAndRefusesOtherSets()
        {
            DEXResponse ack = DEXResponseParser.ParseResponse("ST*895*0002\nG87*R*D*1234*AB12*0\nG85*AB12\nSE*4*0002\n").Single();
            Assert.True(ack.IsAcknowledgement);
            Assert.Empty(ack.LineLevelChanges);

            Assert.Throws<DEXException>(() => DEXResponseParser.ParseResponse("ST*894*0001\n").ToArray());
        }

        /// <summary>
        /// The store answers with line changes for an invoice the handheld did not send: it is
        /// reported as unexpected, and reading the changes goes on.
        /// </summary>
        [Fact]
        public void AReplyToAnInvoiceNotSentIsReportedAsUnexpected()
        {
            DEXResponse[] replies = DEXResponseParser.ParseResponse(string.Format(Reply, "D")).ToArray();

            DEXOrderChange[] changes = DEXResponseParser.GetOrderChanges(replies, new Order[0], new DEXSequenceMap[0], new sollevik.HashSet<int>(),
                false, false, false, msg => { }, itemNid => "CA", itemNid => true, itemNid => 1).ToArray();

            Assert.Equal(new[] { "UnexpectedOrderNumberNeedingResponse 1234" }, changes.Select(x => x.AdjustmentType + " " + x.OrderNumber));
        }
    }

    public class VendDexDataTests
    {
        static string Audit(int vends10)
        {
            return "DXS*RST7654321*VA*V0/6*1~ST*001*0001~ID1*SN123*MODEL9~CA1*CH998877~CA2*12500*100*2500*20~"
                + "CA3*3000*1500*1500*2000*60000*30000*30000*40000~DA2*5000*40*1000*8~"
                + "PA1*10*125~PA2*" + vends10 + "*10000*20*2500~PA1*11*150~PA2*20*3000*5*750~SE*11*0001~DXE*1*1";
        }

        [Fact]
        public void ReadsTheEvaDtsAuditAndTheVendsSinceTheLastOne()
        {
            var prior = new VendDexData(Audit(80), null);
            var current = new VendDexData(Audit(95).Replace("~", "\r\n"), null);

            Assert.Equal(new object[] { "MODEL9", "SN123", "CH998877" }, new object[] { current.VendMachineName, current.MachineSerialNumber, current.ChangerSerialNumber });
            Assert.Equal(new long[] { 12500, 2500, 30000, 1500, 40000, 2000, 5000, 1000 },
                new long[] { current.CumulativeVendedCash, current.IntervalVendedCash, current.CumulativeCashToCoinBox, current.IntervalCashToCoinBox,
                    current.CumulativeBillsToStacker, current.IntervalBillsToStacker, current.CumulativeDebitCardAmount, current.IntervalDebitCardAmount });
            Assert.Equal(new[] { "[Column: 10 Price=1.25 CumulativeVends=95 IntervalVends=20]", "[Column: 11 Price=1.50 CumulativeVends=20 IntervalVends=5]" },
                current.Columns.Select(x => x.ToString()).ToArray());
            Assert.Equal(new int?[] { 15, null }, VendDexData.GetDexSales(prior, current).Select(x => x.QtyDexed).ToArray());
        }
    }

    /// <summary>
    /// DEXing a delivery of the sample route to Corner Market (101, DEX ID MARKET0101) from
    /// handheld SOLLEVIK01 (signature key 4321).
    /// </summary>
    [Collection("MoneyX.Decimals")] // loading the route sets MoneyX.Decimals
    public class DexDeliveryTests
    {
        readonly MobileCache _cache = MobileCache.LoadFromDisk(new MobileFolders(Route.NewDataFolder(true)));

        /// <summary>
        /// The handheld sends the 894 for Cola x2 (1.00 off, 1.20 deposit) and Water x3; the store
        /// answers Cola as 1, a 0.50 discount on Water and a charge code it does not know; the two
        /// changes go on the order and the refused one back to the store in the handheld's 895.
        /// </summary>
        [Fact]
        public void DeliveryIsSentAdjustedByTheStoreAndAnswered()
        {
            var customer = _cache.MobileDownload.Customer(101);
            Order order = OrderCreator.PrepareNewOrder(_cache, customer, 0, 7, false, true, true);
            order.AddOrderLine(1001, 2, 2);
            order.AddOrderLine(1004, 3, 3);
            var info = new DEXCommInfoForMobileCache(_cache, _cache.MobileDownload, customer, order);
            Assert.Empty(info.GetErrors());
            Assert.True(info.SendTotalsInFinalDEXAckToRetailer); // as set for the store's trading partner
            var data = new DexInterface.DexInterfaceData(_cache, new[] { order }, customer, info, "COM1", 4321);
            string storeHeader = "00MARKET0101R01L01";
            string reply = "ST*895*0001\r\nG87*R*D*1000*A38C*1\r\nLS*0100\r\nG89*1*1*CA\r\nG89*2*3*CA\r\nG72*97*02***0.50\r\nG72*1*02***0.10\r\n"
                + "LE*0100\r\nG85*1234\r\nSE*9*0001\r\n";
            var peer = new DexPeer(DexPeer.Block(DexDataComm.SOH, storeHeader), new byte[0],
                DexPeer.Block(DexDataComm.SOH, storeHeader).Concat(DexPeer.Block(DexDataComm.STX, reply)).ToArray(), DexPeer.Block(DexDataComm.SOH, storeHeader));
            var dex = new DexInterface(data, 7, peer);

            dex.Send("SOLLEVIK01", peer);

            string st = "ST*894*0100\r\nG82*D*1000*123456789*0101*987654321*0001*" + DateTime.Today.ToString("yyyyMMdd") + "**\r\nLS*0100\r\n"
                + "G83*1*2*CA**UP*049000000443**15.99*1*Cola 12oz can 24pk*UP*104900000044*24\r\nG72*97*02***-1.00*2*CA\r\nG72*525*02***1.20*2*CA\r\n"
                + "G83*2*3*CA**UP*012000001291**6.99*1*Spring Water 16.9oz *UP*101200000125*24\r\nLE*0100\r\nG72*501*02***3.69\r\nG84*5*5704*240\r\nG86*B7FD*10E1\r\n";
            string g85 = new Crc16().ComputeChecksum(Encoding.ASCII.GetBytes(st)).ToString("X4");
            Assert.Equal("DXS*SOLLEVIK01*DX*005010UCS*7*MARKET0101*P\r\n" + st + "G85*" + g85 + "\r\nSE*13*0100\r\nDXE*7*1\r\n", peer.SentText(0));

            DEXOrderChange[] changes = dex.Receive("SOLLEVIK01", peer);

            Assert.Equal(new[] { "QtyChange 1 False", "DiscountChange 2 False", "UnknownAllowanceOrChargeType 2 True" },
                changes.Select(x => x.AdjustmentType + " " + x.DexSeqNum + " " + x.RejectChange));
            DEXOrderChange.ApplyChanges(order, changes);
            Assert.Equal(new[] { 1, 3 }, order.OrderLines.Select(x => x.QtyShipped));
            Assert.Equal(new[] { 1.00m, 0.50m }, order.OrderLines.Select(x => x.UnitDisc));

            int sentBefore = peer.Written.Count;
            Assert.True(dex.Respond("SOLLEVIK01", changes, peer));
            string answer = peer.SentText(sentBefore);
            Assert.StartsWith("DXS*SOLLEVIK01*DX*005010UCS*8*MARKET0101*P\r\nST*895*0100\r\nG87*S*D*1000*1234*2*\r\nLS*0100\r\nG89*2*3******6.99\r\n", answer);
            Assert.EndsWith("SE*11*0100\r\nDXE*8*1\r\n", answer);
            Assert.Equal("KKK", new string(peer.Progress.ToString().Where(x => x == 'K' || x == 'F').ToArray()));
        }
    }
}
