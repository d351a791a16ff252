// Stand-in for the mobile printer (none can be had here), for MobilePrinting, Zebra and AlveZo: it holds
// the device end of the handheld's serial line (a socat pty pair, see SerialDevice.cs) and, with --tcp PORT, its
// Bluetooth link as well: a loopback TCP port, where stubs/InTheHand connects the address 00:00:00:00:HH:LL (port
// 0xHHLL). Every byte it receives on either is appended to its record file (--record FILE, default printer.bin in the
// current folder). It prints nothing; what the printing code asks, it answers from its own state, as a printer would:
//   ~HM                     ZPL memory status: STX installed,maximum,available ETX CR LF, in KB (--memory KB, 1024)
//   ~HI                     ZPL host identification (Brother): STX model,firmware,dots per mm,memoryKB,options ETX CR LF
//   ESC h                   CPCL status byte, a bit set where not normal: 0 busy, 1 paper out, 2 latch open, 3 battery low
//   ! U1 getvar "NAME"      SGD: the setting's value in double quotes, "?" for one it does not have; setvar sets one
//   ESC {XX?}               O'Neil EZ status and configuration (ST, BT, MY, PH, CF): {XX!name:value;...}; {N} to others
// Its battery is low under 20 percent (power.percent_full). A Mute printer (set by its host) records on and answers
// nothing, as one that has hung.
// `mono Devices.exe printer PTYPATH [--record FILE] [--tcp PORT] [--memory KB]`
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Devices
{
    public class Printer : SerialDevice
    {
        const char ESC = '\x1B', STX = '\x02', ETX = '\x03';
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);
        static readonly Regex Sgd = new Regex("! U1 (getvar|setvar|do) \"([^\"]*)\"( \"([^\"]*)\")?$");
        static readonly Regex EzQuery = new Regex("\x1B\\{([A-Z]{2})\\?\\}$");

        readonly string _recordPath;
        readonly object _lock = new object();
        readonly Dictionary<string, string> _settings = new Dictionary<string, string>
        {
            { "device.languages", "line_print" },
            { "power.percent_full", "90" },
        };

        public int MemoryKB { get; set; }
        public bool Mute { get; set; }
        public int TcpPort { get; private set; }

        int PercentFull { get { return int.Parse(_settings["power.percent_full"], CultureInfo.InvariantCulture); } }
        bool BatteryLow { get { return PercentFull < 20; } }

        public Printer(string portName, string recordPath, int tcpPort, int memoryKB) : base(portName)
        {
            _recordPath = Path.GetFullPath(recordPath);
            MemoryKB = memoryKB;
            if (tcpPort < 0)
                return;
            var listener = new TcpListener(IPAddress.Loopback, tcpPort);
            listener.Start();
            TcpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() => Listen(listener)) { IsBackground = true, Name = "Printer TCP" }.Start();
        }

        public Printer(string portName, string[] options)
            : this(portName, Option(options, "record", "printer.bin"), int.Parse(Option(options, "tcp", "-1"), CultureInfo.InvariantCulture),
                  int.Parse(Option(options, "memory", "1024"), CultureInfo.InvariantCulture))
        {
        }

        public override string ToString()
        {
            return "printer recording to " + _recordPath + (TcpPort > 0 ? ", Bluetooth on 127.0.0.1:" + TcpPort : "");
        }

        /// <summary>
        /// Everything received so far, one character a byte.
        /// </summary>
        public string Received
        {
            get { lock (_lock) return File.Exists(_recordPath) ? Latin1.GetString(File.ReadAllBytes(_recordPath)) : ""; }
        }

        readonly StringBuilder _serialPending = new StringBuilder();

        protected override void Serve()
        {
            int b = ReadByte(250);
            if (b < 0)
                return;
            var bytes = new byte[1 + Port.BytesToRead];
            bytes[0] = (byte)b;
            int n = bytes.Length > 1 ? 1 + Port.Read(bytes, 1, bytes.Length - 1) : 1;
            Take(bytes, n, _serialPending, reply => WriteBytes(reply));
        }

        void Listen(TcpListener listener)
        {
            while (!Stopping)
            {
                if (!listener.Pending())
                {
                    Thread.Sleep(100);
                    continue;
                }
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var pending = new StringBuilder();
                    var buffer = new byte[4096];
                    Write("Bluetooth link from {0}", client.Client.RemoteEndPoint);
                    try
                    {
                        int n;
                        while (!Stopping && (n = stream.Read(buffer, 0, buffer.Length)) > 0)
                            Take(buffer, n, pending, reply => stream.Write(reply, 0, reply.Length));
                    }
                    catch (IOException)
                    {
                    }
                    Write("Bluetooth link closed");
                }
            }
            listener.Stop();
        }

        /// <summary>
        /// Records the bytes and answers each query they complete; pending holds the text since the last query.
        /// </summary>
        void Take(byte[] bytes, int count, StringBuilder pending, Action<byte[]> send)
        {
            lock (_lock)
            {
                using (var record = new FileStream(_recordPath, FileMode.Append, FileAccess.Write))
                    record.Write(bytes, 0, count);
                for (int i = 0; i < count; i++)
                {
                    pending.Append((char)bytes[i]);
                    string reply = Answer(pending);
                    if (reply == null)
                    {
                        if (pending.Length > 4096)
                            pending.Remove(0, pending.Length - 256);
                        continue;
                    }
                    pending.Length = 0;
                    if (reply.Length == 0)
                        continue;
                    Write(Mute ? "asked, and mute" : "answered {0}", Printable(reply));
                    if (!Mute)
                        send(Latin1.GetBytes(reply));
                }
            }
        }

        static bool EndsWith(StringBuilder text, string end)
        {
            if (text.Length < end.Length)
                return false;
            for (int i = 0; i < end.Length; i++)
                if (text[text.Length - end.Length + i] != end[i])
                    return false;
            return true;
        }

        /// <summary>
        /// The answer to the query the text ends with, "" for a setting taken, null when it ends with none.
        /// </summary>
        string Answer(StringBuilder text)
        {
            if (EndsWith(text, "~HM"))
                return STX + string.Format("{0},{0},{0}", MemoryKB) + ETX + "\r\n";
            if (EndsWith(text, "~HI"))
                return STX + string.Format("STANDIN,V1.00,8,{0}KB,X", MemoryKB) + ETX + "\r\n";
            if (EndsWith(text, ESC + "h"))
                return ((char)(BatteryLow ? 0x08 : 0x00)).ToString();
            char last = text[text.Length - 1];
            if (last == '"')
            {
                var sgd = Sgd.Match(text.ToString());
                if (!sgd.Success || (sgd.Groups[1].Value != "getvar" && !sgd.Groups[3].Success))
                    return null;
                string value;
                if (sgd.Groups[1].Value == "getvar")
                    return "\"" + (_settings.TryGetValue(sgd.Groups[2].Value, out value) ? value : "?") + "\"";
                if (sgd.Groups[1].Value == "setvar")
                    _settings[sgd.Groups[2].Value] = sgd.Groups[4].Value;
                Write("{0} {1} {2}", sgd.Groups[1].Value, sgd.Groups[2].Value, sgd.Groups[4].Value);
                return "";
            }
            if (last == '}')
            {
                var query = EzQuery.Match(text.ToString());
                if (query.Success)
                    return EzReply(query.Groups[1].Value);
            }
            return null;
        }

        string EzReply(string query)
        {
            string pairs;
            switch (query)
            {
                case "ST": pairs = string.Format("B:{0};E:N;J:N;L:D;P:P;R:{1};S:I", BatteryLow ? "V" : "O", MemoryKB); break;
                case "BT":
                    // A two-cell pack: 6.0 V empty, 8.4 V full.
                    pairs = "CH:N;PS:B;T:24.5;V:" + (6.0 + 0.024 * PercentFull).ToString("0.00", CultureInfo.InvariantCulture);
                    break;
                case "MY": pairs = string.Format("DR:{0};DT:{0};RS:{0}", MemoryKB); break;
                case "PH": pairs = "DD:203;M:STANDIN;PINS:832;T:30;TD:832;W:832"; break;
                case "CF": pairs = "B:096;D:5;F:Y;H:N;L:EZ;LT:1"; break;
                default: return "{N}";
            }
            return "{" + query + "!" + pairs + "}";
        }

        static string Printable(string text)
        {
            var sb = new StringBuilder();
            foreach (char c in text)
                sb.Append(c < ' ' ? string.Format("<{0:X2}>", (int)c) : c.ToString());
            return sb.ToString();
        }
    }
}
