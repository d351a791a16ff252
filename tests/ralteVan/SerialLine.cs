using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace ralteVan.Tests
{
    /// <summary>
    /// A serial line for a test: a socat pty pair linked as A (the handheld's end) and B (the
    /// device's end) in a temp folder of its own. Mono's SerialPort opens either end only with the
    /// stubs/ptyshim shim preloaded (test.sh sets LD_PRELOAD). Dispose ends socat.
    /// </summary>
    public sealed class SerialLine : IDisposable
    {
        public readonly string A;
        public readonly string B;
        readonly string _folder;
        readonly Process _socat;

        public SerialLine()
        {
            _folder = Path.Combine(Path.GetTempPath(), "ralteVanLine" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_folder);
            A = Path.Combine(_folder, "A");
            B = Path.Combine(_folder, "B");
            _socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,link={0},raw,echo=0 pty,link={1},raw,echo=0", A, B)) { UseShellExecute = false });
            for (int waited = 0; !(File.Exists(A) && File.Exists(B)); waited += 50)
            {
                if (waited > 5000 || _socat.HasExited)
                    throw new InvalidOperationException("socat made no pty pair");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            if (!_socat.HasExited)
                _socat.Kill();
            _socat.WaitForExit();
            Directory.Delete(_folder, true);
        }
    }
}
