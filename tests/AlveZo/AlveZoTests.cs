/*
 * Tests the AlveZo printer library end to end. The two document builders take text, lines and
 * barcodes, and the bytes they produce are compared with expected command strings. Status,
 * configuration and battery queries go over a real TCP connection to a loopback listener thread
 * that answers each query from a table. List replies are parsed straight from strings. A UDP
 * server connection reads from two peers and answers the latest one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using AlveZo.Connection;
using AlveZo.Printer;
using AlveZo.Printer.Configuration;
using Xunit;

namespace ralteVan.Tests
{
    public class AlveZoDocumentTests
    {
        const string ESC = "\u001B";

        /// <summary>
        /// ISO-8859-1 turns each byte into the char with the same code, so ESC and the raw count
        /// bytes after "C" and "R" compare one for one with the expected string.
        /// </summary>
        static string Text(byte[] data) { return Encoding.GetEncoding("ISO-8859-1").GetString(data); }

        [Fact]
        public void LinePrintJobWrapsStyledLinesInHeaderSettingsAndFooter()
        {
            DocumentLP doc = new DocumentLP("1");
            doc.PageLength = 66;
            doc.CharacterRemap = DocumentLP.CharacterSet.Germany;
            doc.WriteText("Invoice 42");
            doc.WriteText("TOTAL", new ParametersLP { IsInverse = true, HorizontalMultiplier = 2 });

            // The expected job starts with the header. The page length 66 follows "C" as a raw
            // byte and the character set follows "R" as byte 2. Each line opens with ESC w1 and
            // ends with CRLF. The inverse, double-width line turns on I1 and "!" 0x20 before its
            // text and turns both off after it. ESC @ closes the job.
            Assert.Equal(
                ESC + "EZ{}{LP}" + ESC + "w1" + ESC + "C" + (char)66 + ESC + "R" + (char)2
                + ESC + "w1Invoice 42\r\n"
                + ESC + "w1" + ESC + "I1" + ESC + "!" + (char)0x20 + "TOTAL" + ESC + "I0" + ESC + "!" + (char)0 + "\r\n"
                + ESC + "@",
                Text(doc.GetDocumentData()));
        }

        [Fact]
        public void PageModeJobPutsSettingsInPrintHeadAndEachCommandOnItsLine()
        {
            DocumentEZ doc = new DocumentEZ("MF204");
            doc.PrintQuantity = 2;
            doc.PageLength = 400;
            doc.WriteText("Invoice 42", 10, 20);
            doc.WriteHorizontalLine(40, 0, 384, 2);
            doc.WriteText("TOTAL", 50, 20, new ParametersEZ { Align = ParametersEZ.Alignment.Center, HorizontalMultiplier = 2 });
            doc.WriteBarCode("UPC-A", "012345678905", 60, 20);

            // The settings ride on the first line after "{PRINT,". Each item is its own
            // "@row,column:" line with fields split by "|". Text carries the font named in the
            // constructor. The barcode gets W2,H10 even though the call gave neither.
            Assert.Equal(
                ESC + "EZ{PRINT,QUANTITYNOPT2,STOP400:\r\n"
                + "@10,20:MF204|Invoice 42|\r\n"
                + "@40,0:HLINE,L384,T2|\r\n"
                + "@50,20:MF204,CENTER,HM2|TOTAL|\r\n"
                + "@60,20:UPC-A,W2,H10|012345678905|\r\n"
                + "}\r\n",
                Text(doc.GetDocumentData()));
        }
    }

    /// <summary>
    /// Query tests run over real sockets against a listener thread in this process. The list tests
    /// only parse strings.
    /// </summary>
    public class AlveZoPrinterStateTests
    {
        // A stand-in printer on a loopback port: answers each query (ESC + "{XX?}") from its table.
        static void ServePrinter(TcpListener listener, Dictionary<string, string> replies, List<string> received)
        {
            // Serves one client only. The loop ends when that client closes and ReadByte returns
            // -1.
            using (TcpClient client = listener.AcceptTcpClient())
            {
                NetworkStream stream = client.GetStream();
                StringBuilder query = new StringBuilder();
                int b;
                while ((b = stream.ReadByte()) != -1)
                {
                    query.Append((char)b);
                    // A query is complete at its closing brace.
                    if (b != '}') continue;
                    // The query is recorded before the reply is written, so it is in the list by
                    // the time the client has read the answer.
                    lock (received) received.Add(query.ToString());
                    // The table keys have no ESC, so it is trimmed for the lookup. The recorded
                    // query keeps the ESC, which lets the test check that it was sent.
                    byte[] reply = Encoding.ASCII.GetBytes(replies[query.ToString().TrimStart('\u001B')]);
                    stream.Write(reply, 0, reply.Length);
                    // Empties the buffer so the next query starts fresh on the same connection.
                    query.Length = 0;
                }
            }
        }

        [Fact]
        public void StatusAndConfigurationRepliesAreParsedOverTcp()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            List<string> received = new List<string>();
            // The configuration reply opens with CRLF, so the test also shows that line breaks
            // before the brace are accepted.
            Dictionary<string, string> replies = new Dictionary<string, string>
            {
                { "{ST?}", "{ST!B:O;E:N;J:N;L:D;P:P;R:1024;S:I}" },
                { "{CF?}", "\r\n{CF!B:096;D:5;F:Y;H:H;L:EZ;LT:1}" },
            };
            Thread printer = new Thread(() => ServePrinter(listener, replies, received)) { IsBackground = true };
            printer.Start();

            Connection_TCP connection = Connection_TCP.CreateClient("127.0.0.1", port);
            try
            {
                Assert.True(connection.Open());
                GeneralStatus status = new GeneralStatus();
                status.Update(connection, 3000);
                GeneralConfiguration config = new GeneralConfiguration();
                config.Update(connection, 3000);

                // The two queries arrive in call order, each with the ESC prefix.
                Assert.Equal(new[] { "\u001B{ST?}", "\u001B{CF?}" }, received.ToArray());
                Assert.True(status.Valid);
                Assert.Equal(GeneralStatus.BatteryStatusValue.AllOK, status.BatteryTempandVoltageStatus);
                Assert.Equal(GeneralStatus.ErrorStatusValue.None, status.ErrorStatus);
                Assert.False(status.PaperJam);
                Assert.True(status.HeadLeverDown);
                Assert.True(status.PaperPresent);
                Assert.Equal(1024, status.RemainingRAM);
                Assert.Equal(GeneralStatus.PrinterStatusValue.Idle, status.PrinterStatus);

                Assert.True(config.Valid);
                // Likewise "B:096" reads as 9600 baud, "H:H" as RTS handshake and "L:EZ" as the EZ
                // protocol.
                Assert.Equal(GeneralConfiguration.BaudValue.Baud_9600, config.BaudRate);
                Assert.Equal(5, config.DarknessAdjustment);
                Assert.True(config.FormFeed);
                Assert.Equal(Handshake.RequestToSend, config.RS232Handshake);
                Assert.Equal(GeneralConfiguration.EmulationProtocolValue.EZ, config.DefaultProtocol);
                Assert.Equal(1, config.SelfTestPrintLanguage);
            }
            finally
            {
                connection.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void BatteryVoltageWithADecimalPointIsReadUnderACommaCulture()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            List<string> received = new List<string>();
            Dictionary<string, string> replies = new Dictionary<string, string>
            {
                { "{BT?}", "{BT!CH:Y;PS:A;V:7.42}" },
            };
            Thread printer = new Thread(() => ServePrinter(listener, replies, received)) { IsBackground = true };
            printer.Start();

            // The culture is saved so the finally block can put it back for later tests on this
            // thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Connection_TCP connection = Connection_TCP.CreateClient("127.0.0.1", port);
            try
            {
                // fr-FR writes decimals with a comma. The reply's "7.42" still has to come out as
                // 7.42, so the parse cannot follow the thread culture.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
                Assert.True(connection.Open());
                BatteryCondition battery = new BatteryCondition();
                battery.Update(connection, 3000);

                Assert.True(battery.VoltageBatterySingle_IsPresent);
                Assert.Equal(7.42, battery.VoltageBatterySingle);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                connection.Close();
                listener.Stop();
            }
        }

        // A list reply ending in ';' has no blank entry after its last one.
        [Fact]
        public void ListRepliesEndingInASeparatorGiveNoBlankEntry()
        {
            // Each Update takes a whole reply. Every entry ends with ';', including the last.
            FormatList formats = new FormatList();
            formats.Update("{FM!L:F,N1:A;L:F,N1:B;}");
            GraphicList graphics = new GraphicList();
            graphics.Update("{GR!L:F,N1:G;}");
            ListFilesLong files = new ListFilesLong();
            files.Update("{LL!N:a.txt,S:12;}");

            Assert.Equal(new[] { "A", "B" }, formats.Formats.Select(x => x.OneCharacterName));
            Assert.Equal(new[] { "G" }, graphics.Graphics.Select(x => x.OneCharacterName));
            Assert.Equal(new[] { "a.txt" }, files.Files.Select(x => x.Name));
        }
    }

    public class AlveZoConnectionTests
    {
        [Fact]
        public void UdpServerReadsAndAnswersEachPeerInTurn()
        {
            int port;
            // A throwaway socket finds a free port and releases it, so the server can bind that
            // port number.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                port = ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            IPEndPoint serverEnd = new IPEndPoint(IPAddress.Loopback, port);
            Connection_UDP server = Connection_UDP.CreateServer(port);
            UdpClient first = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            UdpClient second = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            try
            {
                Assert.True(server.Open());
                first.Send(Encoding.ASCII.GetBytes("one}"), 4, serverEnd);
                // Read returns once "}" arrives, and the terminator is included in the result.
                Assert.Equal("one}", server.Read("}", 3000));

                second.Send(Encoding.ASCII.GetBytes("two}"), 4, serverEnd);
                Assert.Equal("two}", server.Read("}", 3000));
                // The reply goes to the peer of the last datagram read, which is second, not
                // first.
                server.Write("ok");
                // The timeout makes Receive fail instead of hanging if the answer never reaches
                // second.
                second.Client.ReceiveTimeout = 3000;
                IPEndPoint from = null;
                Assert.Equal("ok", Encoding.ASCII.GetString(second.Receive(ref from)));
            }
            finally
            {
                // Closing every socket frees the ports even when an assert above has failed.
                server.Close();
                first.Close();
                second.Close();
            }
        }
    }
}
