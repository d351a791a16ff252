/*
 * Plays a Zebra printer on a loopback TCP port so that Comm, Printer and
 * CpclPrinterStatusAndConfiguration can be checked by the exact bytes they send.
 * LoopbackZebraPrinter.Run listens on a free port and starts a task that accepts one connection.
 * That task reads a fixed-length request, sends an optional reply, and then records everything
 * until the client closes. Meanwhile the test's job runs on a connected Comm, which is then
 * closed. Printing tests pass a request length of 0 and no reply, status tests pass the status
 * request length and one reply byte, and the burst test runs its own listener because it needs
 * timed writes.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using Zebra.Communication;
using Zebra.Configuration;
using Zebra.Printing;

namespace ralteVan.Tests
{
    /// <summary>
    /// A printer on a loopback TCP port: it reads the first request bytes, answers them with the
    /// given reply (if any), and records everything it is sent until the connection closes.
    /// </summary>
    internal static class LoopbackZebraPrinter
    {
        /// <summary>
        /// requestLength is the number of bytes read before the reply is written; with 0, the
        /// reply, if any, goes out as soon as the client connects. The returned array holds every
        /// byte received, the request included.
        /// </summary>
        internal static byte[] Run(int requestLength, byte[] reply, Action<Comm> job)
        {
            // Port 0 lets the system pick a free port, which the client later reads back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // The task is started before Connect, and AcceptTcpClient blocks until the Comm
                // connects. Because the listener is already started, the connection is queued even
                // if the accept has not been reached yet.
                Task<byte[]> printer = Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        MemoryStream received = new MemoryStream();
                        byte[] buffer = new byte[4096];
                        int n;
                        // Each read asks for at most the bytes still missing from the request, so
                        // the reply goes out right after the request. Anything the client sends
                        // later is picked up by the second loop. A Read returning 0 means the
                        // client closed early and ends the loop.
                        while (received.Length < requestLength && (n = stream.Read(buffer, 0, (int)(requestLength - received.Length))) > 0)
                            received.Write(buffer, 0, n);
                        // With a null reply nothing is written, so a job that waits for an answer
                        // runs into the receive timeout.
                        if (reply != null)
                            stream.Write(reply, 0, reply.Length);
                        while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                            received.Write(buffer, 0, n);
                        return received.ToArray();
                    }
                });

                Comm comm = new Comm(new CommConfig { CommunicationMode = (int)CommConfig.ConnectionMode.TCPIP });
                // A short timeout keeps the no-reply status test from waiting long.
                comm.ReceiveTimeout = 500;
                Assert.True(comm.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString()));
                job(comm);
                // Closing the client makes the printer's Read return 0, which ends the second loop
                // and lets the task return.
                comm.Close();
                // The bounded wait turns a close that never arrives into a failed assert instead
                // of a hung test.
                Assert.True(printer.Wait(10000), "the printer end did not see the connection close");
                return printer.Result;
            }
            finally
            {
                // Stopping in finally frees the port even when the job or an assert throws.
                listener.Stop();
            }
        }
    }

    public class CpclLabelTests
    {
        /// <summary>
        /// The header carries the label height, 210. Text and barcode arguments appear in the order
        /// they were passed: font "4", size 0, x 30, y 40, and 1 1 50 30 90 before the data. The
        /// 90-degree case uses TEXT90 and VBARCODE, and with FormFeed false it has no FORM line.
        /// </summary>
        [Theory]
        [InlineData(CpclTextOrientation._0_Degrees, CpclBarcodeOrientation._0_Degrees, true,
            "! 0 200 200 210 1\r\nTEXT 4 0 30 40 Hello\r\nBARCODE 128 1 1 50 30 90 12345\r\nFORM\r\nPRINT\r\n")]
        [InlineData(CpclTextOrientation._90_Degrees, CpclBarcodeOrientation._90_Degrees, false,
            "! 0 200 200 210 1\r\nTEXT90 4 0 30 40 Hello\r\nVBARCODE 128 1 1 50 30 90 12345\r\nPRINT\r\n")]
        public void LabelWithTextAndBarcodeSendsExactCpcl(CpclTextOrientation textOrientation,
            CpclBarcodeOrientation barcodeOrientation, bool formFeed, string expected)
        {
            CpclLabel label = new CpclLabel();
            label.Height = 210;
            label.FormFeed = formFeed;
            label.AddTextItem(textOrientation, "4", 0, 30, 40, "Hello");
            label.AddBarcodeItem(CpclBarcodeItem.Symbology.C128, barcodeOrientation, 1, 1, 50, 30, 90, "12345");

            bool printed = false;
            // A request length of 0 and no reply make the printer a pure recorder; Print's result
            // is captured through the closure.
            byte[] sent = LoopbackZebraPrinter.Run(0, null, comm => printed = new Printer(comm).Print(label));

            Assert.True(printed);
            Assert.Equal(expected, Encoding.ASCII.GetString(sent));
        }

        [Fact]
        public void LinePrintSendsTheTextOfAStringDataSource()
        {
            CpclLinePrint receipt = new CpclLinePrint();
            CpclPrintDataSourceItem text = new CpclPrintDataSourceItem();
            // The test expects the source text to be sent exactly as given, with nothing added
            // before or after it.
            text.SetSource("Invoice 42\r\n");
            receipt.Add(text);

            bool printed = false;
            byte[] sent = LoopbackZebraPrinter.Run(0, null, comm => printed = new Printer(comm).Print(receipt));

            Assert.True(printed);
            Assert.Equal("Invoice 42\r\n", Encoding.ASCII.GetString(sent));
        }
    }

    public class CpclPrinterStatusTests
    {
        // Each bit clear means normal (ready, paper, latch closed, battery OK); bit 4 set means reset.
        [Theory]
        [InlineData(0x05, false, true, false, true, false)]
        [InlineData(0x1A, true, false, true, false, true)]
        public void UpdateStatusDecodesTheStatusByte(int statusByte, bool ready, bool paper, bool latchClosed, bool batteryOk, bool reset)
        {
            // Worked bits: 0x05 sets bits 0 and 2, giving not ready, paper present, latch open,
            // battery OK and no reset. 0x1A sets bits 1, 3 and 4, giving ready, no paper, latch
            // closed, low battery and reset.
            CpclPrinterStatusAndConfiguration printer = null;
            bool updated = false;
            byte[] request = LoopbackZebraPrinter.Run(2, new[] { (byte)statusByte }, comm =>
            {
                printer = new CpclPrinterStatusAndConfiguration(comm);
                updated = printer.UpdateStatus();
            });

            // The request must be exactly the two bytes ESC and 'h'. The printer end reads only
            // these before answering with the status byte.
            Assert.Equal(new byte[] { 0x1b, (byte)'h' }, request);
            Assert.True(updated);
            Assert.Equal(ready, printer.Status.IsReady);
            Assert.Equal(paper, printer.Status.HasPaper);
            Assert.Equal(latchClosed, printer.Status.LatchClosed);
            Assert.Equal(batteryOk, printer.Status.BatteryOK);
            Assert.Equal(reset, printer.Status.ResetBit);
        }

        [Fact]
        public void UpdateStatusWithoutAReplyFailsAndKeepsTheStatus()
        {
            CpclPrinterStatusAndConfiguration printer = null;
            bool updated = true;
            // No reply is sent, so UpdateStatus times out and returns false. The test expects the
            // status to stay as it was: HasPaper set to false before the call and IsReady at its
            // initial true.
            LoopbackZebraPrinter.Run(2, null, comm =>
            {
                printer = new CpclPrinterStatusAndConfiguration(comm);
                printer.Status.HasPaper = false;
                updated = printer.UpdateStatus();
            });

            Assert.False(updated);
            Assert.False(printer.Status.HasPaper);
            Assert.True(printer.Status.IsReady);
        }
    }

    public class ZebraCommTests
    {
        [Fact]
        public void SendingPartOfAStreamSendsThatSlice()
        {
            MemoryStream data = new MemoryStream(Encoding.ASCII.GetBytes("0123456789"));
            bool sentOk = false;
            // Offset 2 and count 3 over "0123456789" select "234". Only that slice reaches the
            // printer.
            byte[] sent = LoopbackZebraPrinter.Run(0, null, comm => sentOk = comm.Send(data, 2, 3));

            Assert.True(sentOk);
            Assert.Equal("234", Encoding.ASCII.GetString(sent));
        }

        [Fact]
        public void AReplyArrivingInBurstsIsReadWhole()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // Four bursts with 600 ms pauses: each pause is within the 1000 ms intercharacter
                // timeout, together they are not.
                Task.Run(() =>
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        foreach (string burst in new[] { "AB", "CD", "EF", "GH" })
                        {
                            stream.Write(Encoding.ASCII.GetBytes(burst), 0, 2);
                            System.Threading.Thread.Sleep(600);
                        }
                        // Reading one byte keeps the connection open until the client closes it,
                        // so the last burst is not followed by a close that would end the reply
                        // early.
                        stream.Read(new byte[1], 0, 1);
                    }
                });

                Comm comm = new Comm(new CommConfig { CommunicationMode = (int)CommConfig.ConnectionMode.TCPIP });
                comm.ReceiveTimeout = 3000;
                Assert.True(comm.Connect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port.ToString()));
                byte[] reply = new byte[8];
                // FixedLength with 8 keeps reading until eight bytes have arrived or the timeout
                // passes. The returned count bounds the decoded text, so a short read fails the
                // comparison.
                int count = comm.Receive(ref reply, Comm.ReceiveType.FixedLength, 8);
                comm.Close();

                Assert.Equal("ABCDEFGH", Encoding.ASCII.GetString(reply, 0, count));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
