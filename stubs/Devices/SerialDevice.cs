// Stand-in device on the handheld's serial line: the part every device shares. It opens its end of the line (a pty
// of a socat pair, 9600 8N1, no handshake; Mono's SerialPort needs stubs/ptyshim on a pty), serves it on a thread
// of its own until Dispose, and writes one line per event to Log. `mono Devices.exe DEVICE PTYPATH [options]` starts
// one of the devices named in Main until the process is killed.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace Devices
{
    public abstract class SerialDevice : IDisposable
    {
        /// <summary>
        /// Each device by its command-line name: a starter taking the pty path and the options.
        /// </summary>
        static readonly Dictionary<string, Func<string, string[], SerialDevice>> Starters = new Dictionary<string, Func<string, string[], SerialDevice>>
        {
            { "dexstore", (path, options) => new DexStore(path, options) },
            { "vending", (path, options) => new VendingMachine(path, options) },
            { "printer", (path, options) => new Printer(path, options) },
        };

        public static int Main(string[] args)
        {
            Func<string, string[], SerialDevice> starter;
            if (args.Length < 2 || !Starters.TryGetValue(args[0], out starter))
            {
                Console.Error.WriteLine("usage: Devices.exe {0} PTYPATH [options]", string.Join("|", Starters.Keys));
                return 2;
            }
            var device = starter(args[1], args.Skip(2).ToArray());
            device.Log = Console.Out;
            device.Start();
            Console.WriteLine("{0} on {1}", device, args[1]);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        protected readonly SerialPort Port;
        private Thread _thread;
        private volatile bool _stopping;

        /// <summary>
        /// Where each event is written, one line each; null writes nothing.
        /// </summary>
        public TextWriter Log { get; set; }

        protected SerialDevice(string portName)
        {
            Port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
            Port.Handshake = Handshake.None;
            Port.Open();
            Port.DiscardInBuffer();
        }

        public bool Stopping { get { return _stopping; } }

        public void Start()
        {
            _thread = new Thread(Run) { IsBackground = true, Name = GetType().Name };
            _thread.Start();
        }

        private void Run()
        {
            while (!_stopping)
            {
                try
                {
                    Serve();
                }
                catch (Exception ex)
                {
                    if (!_stopping)
                        Write("error: {0}", ex.Message);
                }
            }
        }

        /// <summary>
        /// Serves the line once (one session, one request); called again until Dispose.
        /// </summary>
        protected abstract void Serve();

        protected void Write(string format, params object[] args)
        {
            var log = Log;
            if (log == null)
                return;
            lock (log)
            {
                log.WriteLine(format, args);
                log.Flush();
            }
        }

        /// <summary>
        /// One byte, or -1 when none came within the timeout (or the device is stopping).
        /// </summary>
        protected internal int ReadByte(int timeoutMs)
        {
            if (_stopping)
                return -1;
            Port.ReadTimeout = timeoutMs;
            try
            {
                return Port.ReadByte();
            }
            catch (TimeoutException)
            {
                return -1;
            }
        }

        protected internal void WriteBytes(params byte[] bytes)
        {
            Port.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// The value after "--name" in the options, or the default.
        /// </summary>
        protected static string Option(string[] options, string name, string defaultValue)
        {
            int i = Array.IndexOf(options, "--" + name);
            return i >= 0 && i + 1 < options.Length ? options[i + 1] : defaultValue;
        }

        public void Dispose()
        {
            _stopping = true;
            if (_thread != null)
                _thread.Join(5000);
            Port.Close();
        }
    }
}
