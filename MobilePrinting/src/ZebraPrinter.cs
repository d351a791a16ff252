using System;
using System.IO.Ports;
using System.Linq;
using sollevik;

namespace MobilePrinting
{
    /// <summary>
    /// Static state is shared by every print call, so calls must not run concurrently or the byte
    /// counter and cancel flag will interleave.
    /// </summary>
    static class ZebraPrinter
    {
        /// <summary>
        /// Starts true so the first print after launch clears any job left on the printer; any
        /// failed print sets it again.
        /// </summary>
        static private bool _needsCancelAllSent = true;
        /// <summary>
        /// Counts bytes written since the last pause; once it reaches 1024 the send loop sleeps 200
        /// ms and resets it.
        /// </summary>
        static private int _totalBytesSent = 0;

        /// <summary>
        /// Print a request to a Zebra printer
        /// </summary>
        /// <param name="throwIfCancelled">This will be called periodically, and will throw an exception if cancelled</param>
        /// <returns>Status information about the printing process</returns>
        public static PrintResult Print(PrintRequest request, Action throwIfCancelled)
        {
            SerialPort port = null;
            var done = false;

            // Callback function for when printer is done printing
            SerialDataReceivedEventHandler finishCallback = (s, e) =>
            {
                // Set the singal
                done = true;
            };

            try
            {
                var commandBuilder = request.GetCommandBuilder();

                // Put the ZMODE command at the front, along with the other commands.
                var renderedComamnds = new[] { commandBuilder.GenerateFormatHeaderAfterRendering() }.Concat(commandBuilder.Render());

                // Open up the port to the printer
                port = request.PrintInfo.PrinterCommPort.Replace(":", "").OpenPort(request.PrintInfo.CommPortSpeed);

                // The cancel-all is only sent after startup or a failure, not before every job.
                if (_needsCancelAllSent)
                {
                    var cancelCommand = string.Join(commandBuilder.NewLine, commandBuilder.CancelCurrentPrintJob().ToArray());
                    port.WriteWithRetry(cancelCommand);

                    _needsCancelAllSent = false;
                    _totalBytesSent = 0; // Reset the counter
                }

                // Send the intro commands
                var prepareCmd = string.Join(commandBuilder.NewLine, commandBuilder.PreparePrinter().ToArray());
                port.WriteWithRetry(prepareCmd);

                // Brother printers answer a different status command, and their reply is parsed
                // differently below.
                var isBrotherPrinter = request.PrintInfo.PrinterType == ePrinterType.Brother;

                // Get the total RAM available on the printer
                var totalBytesAvailableOnPrinter = ZebraRamStatus.GetPrinterBufferBytesAvailable(port, isBrotherPrinter);

                // Send each rendered command (in text hex format)
                foreach (var commandLine in renderedComamnds)
                {
                    throwIfCancelled();

                    // Each rendered line is hex text; it is converted to raw bytes before it is
                    // written to the port.
                    var commandBytes = Hex.GetBytesFromHexString(commandLine);

                    var remainingBytesToSend = commandBytes.Length;
                    // Back-off state: it doubles on each empty-buffer poll, 50 to 100, 200, 400,
                    // 800, 1600, 3200, and the next empty poll after passing 2000 ms throws.
                    var sleepTime = 50;

                    // Keep sending sub-commands (in binary format) until we send them all
                    while (remainingBytesToSend > 0)
                    {
                        throwIfCancelled();

                        // Every 1024 bytes the loop pauses 200 ms; this also raises the back-off
                        // base, so a later empty buffer times out sooner.
                        if (_totalBytesSent >= 1024)
                        {
                            System.Threading.Thread.Sleep(sleepTime = 200);
                            _totalBytesSent = 0; // Reset the counter
                        }

                        // If the printer cannot accept any data at the moment, sleep a while, then ask for another update
                        if (totalBytesAvailableOnPrinter == 0)
                        {
                            if (sleepTime > 2000)
                            {
                                throw new TimeoutException();
                            }

                            System.Threading.Thread.Sleep(sleepTime *= 2);
                            totalBytesAvailableOnPrinter = ZebraRamStatus.GetPrinterBufferBytesAvailable(port, isBrotherPrinter);
                        }
                        else
                        {
                            // Never writes more than the printer last reported free, e.g. 4096
                            // free and 10000 left gives a 4096-byte chunk, then a new poll.
                            var bytesToWriteNow = Math.Min(totalBytesAvailableOnPrinter, remainingBytesToSend);

                            // Send the chunk to the printer
                            port.WriteWithRetry(commandBytes, commandBytes.Length - remainingBytesToSend, bytesToWriteNow, throwIfCancelled);

                            remainingBytesToSend -= bytesToWriteNow;
                            // Tracks the free space locally so the printer is only re-polled once
                            // this reaches zero.
                            totalBytesAvailableOnPrinter -= bytesToWriteNow;
                            _totalBytesSent += bytesToWriteNow;
                        }
                    }
                }

                // Register for a callback
                port.DataReceived += finishCallback;
                // Mono's SerialPort never raises DataReceived; there a byte arriving after this point ends the wait.
                var bytesWaiting = port.BytesToRead;

                // send the host status command
                port.WriteWithRetry(GetStatusCommand(isBrotherPrinter));

                // Wait for the printer to finish
                var lapCount = 0;
                // lapCount counts milliseconds slept, so this waits about 300 seconds for any
                // reply to the status command.
                while (!done && lapCount < 300000)
                {
                    throwIfCancelled();
                    lapCount += 20;

                    System.Threading.Thread.Sleep(20);
                    done = done || port.BytesToRead > bytesWaiting;
                }

                if (!done)
                {
                    throw new TimeoutException();
                }

                return new PrintResult(request);
            }
            catch (Exception e)
            {
                // If there is ANY error, consider the request "failed"
                _needsCancelAllSent = true;

                return new PrintResult(request, e);
            }
            finally
            {
                if (port != null)
                {
                    port.DataReceived -= finishCallback;
                }

                // Runs on success and failure so the port is never left open for the next job.
                port.SafeCloseAndDispose();
            }
        }

        private static string GetStatusCommand(bool isBrother)
        {
            return isBrother ? "~HI" : "~HM";
        }

        class ZebraRamStatus
        {
            internal readonly Int32 RamInstalled;
            internal readonly Int32 RamAvailable;
            internal readonly Int32 MaximumRamAvailable;

            private ZebraRamStatus(string msg)
            {
                try
                {
                    // Remove leading/trailing characters and split
                    msg = new string(msg.Where(x => x > ' ').ToArray()); // Trim
                    // Expects comma-separated integers; the first three are installed, maximum and
                    // available RAM, and anything shorter or non-numeric throws.
                    var parts = msg.Split(',');

                    // Parse
                    var status = parts.Select(x => int.Parse(x)).ToArray();

                    // Extract
                    RamInstalled = status[0];
                    MaximumRamAvailable = status[1];
                    RamAvailable = status[2];
                }
                catch
                {
                    // Throw
                    throw new Exception(string.Concat("Unrecognized status response from printer: ", msg));
                }
            }

            internal static int GetPrinterBufferBytesAvailable(SerialPort port, bool isBrotherPrinter)
            {
                // NOTE: We almost never report out the full space on the printer, 
                //       there is a problem with teh 1st page after power-off.
                //       Move the files Store\Formats to Flash and avoid the bug
                var ramAvailableKB = isBrotherPrinter
                           ? GetBrotherPrinterBufferKBAvailable(port)
                           : GetZebraPrinterStatus(port).RamAvailable;

                // Values are in KB; anything under 2 KB counts as full, so 1 KB becomes 0 bytes
                // and 5 KB becomes 5120 bytes.
                return (ramAvailableKB < 2 ? 0 : ramAvailableKB) * 1024;
            }

            private static ZebraRamStatus GetZebraPrinterStatus(SerialPort port)
            {
                // Send the command
                port.WriteWithRetry(ZebraPrinter.GetStatusCommand(false));

                // Read for follow
                var msg = port.GetUtf8Response('\n');

                return new ZebraRamStatus(msg);
            }

            private static int GetBrotherPrinterBufferKBAvailable(SerialPort port)
            {
                // The first three comma-separated fields of the Brother reply are skipped; the
                // free KB value ends with 'K'.
                const int SEGMENTS_TO_SKIP = 3;

                // Send the command
                port.WriteWithRetry(ZebraPrinter.GetStatusCommand(true));

                // Skip the answers for word buffers
                for (int i = 0; i < SEGMENTS_TO_SKIP; i++)
                {
                    port.GetUtf8Response(',');
                }

                // Read the response
                var response = port.GetUtf8Response('K');

                try
                {
                    // Remove the trailing K
                    return int.Parse(response.Substring(0, response.Length - 1));
                }
                catch
                {
                    throw new Exception("Unrecognized status response from printer");
                }
            }
        }
    }
}
