// Stand-in device on the handheld's serial line: the device end of the DEX/UCS link (../shared/notes/dex.md), shared
// by the store's DEX receiver and the vending machine. The handheld opens every session: ENQ, answered DLE '0'; its
// header block DLE SOH <10-char comm ID><S|R>R01L01 DLE ETX crc crc, acked DLE '1', then EOT. The device answers
// with its own message "00"<its 10-char comm ID>R01L01 ("04" when it has nothing to send), then takes the
// handheld's data (flag S) or sends its own (flag R). Blocks are DLE STX|SOH <data> DLE ETB|ETX crcLo crcHi, at
// most 240 data bytes each, acked DLE '1', DLE '0', ... in turn; the CRC is CRC-16 (reflected 0xA001, start 0,
// sollevik.Crc16) over the data and the ETB/ETX byte. A block with a wrong CRC gets NAK and is expected again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sollevik;

namespace Devices
{
    public abstract class DexDevice : SerialDevice
    {
        public const byte SOH = 1, STX = 2, ETX = 3, EOT = 4, ENQ = 5, DLE = 0x10, NAK = 0x15, SYN = 0x16, ETB = 0x17;
        const string RevLevel = "R01L01";
        static readonly Crc16 Crc = new Crc16();

        /// <summary>
        /// The device's own 10-character DEX comm ID, sent in its answer to the handheld's header.
        /// </summary>
        public string CommId { get; set; }

        /// <summary>
        /// A noisy line: this many of the next good data blocks received get a NAK as if their CRC was wrong.
        /// </summary>
        public int BlocksToRefuse { get; set; }

        /// <summary>
        /// A receiver that has hung: it acks the handheld's header and then never answers.
        /// </summary>
        public bool Mute { get; set; }

        protected DexDevice(string portName, string commId) : base(portName)
        {
            CommId = commId;
        }

        /// <summary>
        /// The data the handheld sent in a session flagged S.
        /// </summary>
        protected abstract void Take(string peerId, string data);

        /// <summary>
        /// What the device sends in a session flagged R; null when it has nothing to send.
        /// </summary>
        protected abstract string Answer(string peerId);

        /// <summary>
        /// CRC-16 of a block's data and its end byte (ETB or ETX).
        /// </summary>
        public static ushort BlockCrc(IEnumerable<byte> data, byte end)
        {
            return Crc.ComputeChecksum(data.Concat(new[] { end }).ToArray());
        }

        /// <summary>
        /// A G85/G86 integrity check value: the CRC-16 of the text as four uppercase hex digits.
        /// </summary>
        public static string CheckValue(string text)
        {
            return Crc.ComputeChecksum(Encoding.ASCII.GetBytes(text)).ToString("X4");
        }

        protected override void Serve()
        {
            string header = Receive(true);
            if (header == null)
                return;
            if (header.Length != 17)
            {
                Write("header of {0} bytes refused: {1}", header.Length, header);
                Send("05" + CommId + RevLevel, SOH);
                return;
            }
            string peerId = header.Substring(0, 10);
            char flag = header[10];
            Write("session from {0}: {1}", peerId, flag == 'S' ? "handheld sends" : "handheld receives");
            if (Mute)
            {
                Write("no answer (mute)");
                return;
            }
            if (flag == 'S')
            {
                Send("00" + CommId + RevLevel, SOH);
                Take(peerId, Receive(false));
                return;
            }
            string data = Answer(peerId);
            if (data == null)
            {
                Write("nothing to send");
                Send("04" + CommId + RevLevel, SOH);
                return;
            }
            Send("00" + CommId + RevLevel, SOH);
            Send(data, STX);
            Write("sent {0} bytes", data.Length);
        }

        /// <summary>
        /// Receives one message: the ENQ (waiting for it as long as the device runs when waitForEnq), the blocks up
        /// to the one ending in ETX, then EOT. Null when the device is stopping.
        /// </summary>
        string Receive(bool waitForEnq)
        {
            int b;
            int waited = 0;
            while ((b = ReadByte(250)) != ENQ)
            {
                if (Stopping)
                    return null;
                if (b < 0 && !waitForEnq && (waited += 250) >= 3000)
                    throw new TimeoutException("no ENQ from the handheld");
            }
            WriteBytes(DLE, (byte)'0');
            var data = new List<byte>();
            byte ack = (byte)'1';
            bool gotLast = false;
            for (;;)
            {
                b = ReadByte(3000);
                if (b < 0)
                    throw new TimeoutException(gotLast ? "no EOT from the handheld" : "no block from the handheld");
                if (b == ENQ)
                {
                    // The handheld starts the message over.
                    data.Clear();
                    gotLast = false;
                    WriteBytes(DLE, (byte)'0');
                    ack = (byte)'1';
                    continue;
                }
                if (b == EOT && gotLast)
                    return Encoding.ASCII.GetString(data.ToArray());
                if (b != DLE || ((b = ReadByte(1000)) != SOH && b != STX))
                    continue;
                int start = b;
                byte end;
                var block = ReadBlock(out end);
                int lo = ReadByte(1000);
                int hi = ReadByte(1000);
                if (lo < 0 || hi < 0 || BlockCrc(block, end) != (ushort)(lo | hi << 8))
                {
                    Write("block with a wrong CRC: NAK");
                    WriteBytes(NAK);
                    continue;
                }
                if (BlocksToRefuse > 0 && start == STX)
                {
                    BlocksToRefuse--;
                    Write("block refused (noisy line): NAK");
                    WriteBytes(NAK);
                    continue;
                }
                data.AddRange(block);
                WriteBytes(DLE, ack);
                ack = ack == (byte)'0' ? (byte)'1' : (byte)'0';
                gotLast = end == ETX;
            }
        }

        List<byte> ReadBlock(out byte end)
        {
            var block = new List<byte>();
            for (;;)
            {
                int b = ReadByte(3000);
                if (b < 0)
                    throw new TimeoutException("block from the handheld cut off");
                if (b == SYN)
                    continue;
                if (b == DLE)
                {
                    b = ReadByte(1000);
                    if (b == ETX || b == ETB)
                    {
                        end = (byte)b;
                        return block;
                    }
                    if (b < 0 || b == SYN)
                        continue;
                }
                block.Add((byte)b);
            }
        }

        /// <summary>
        /// Sends one message: ENQ until DLE '0', the blocks (each again on NAK or no ack), then EOT.
        /// </summary>
        void Send(string text, byte start)
        {
            int enqs = 0;
            do
            {
                if (enqs++ == 6)
                    throw new TimeoutException("no answer to ENQ from the handheld");
                WriteBytes(ENQ);
            }
            while (ReadAck(2000) != '0');
            byte ack = (byte)'1';
            int index = 0;
            do
            {
                int n = Math.Min(240, text.Length - index);
                byte end = index + n == text.Length ? ETX : ETB;
                var data = Encoding.ASCII.GetBytes(text.Substring(index, n));
                ushort crc = BlockCrc(data, end);
                var frame = new[] { DLE, start }.Concat(data).Concat(new[] { DLE, end, (byte)crc, (byte)(crc >> 8) }).ToArray();
                for (int tries = 0; ; tries++)
                {
                    if (tries == 6)
                        throw new TimeoutException("block not acked by the handheld");
                    WriteBytes(frame);
                    if (ReadAck(3000) == ack)
                        break;
                    Write("block not acked: sent again");
                }
                ack = ack == (byte)'0' ? (byte)'1' : (byte)'0';
                index += n;
            }
            while (index < text.Length);
            WriteBytes(EOT);
        }

        /// <summary>
        /// '0' or '1' for DLE '0' or DLE '1', NAK, or -1 when nothing came in time.
        /// </summary>
        int ReadAck(int timeoutMs)
        {
            for (;;)
            {
                int b = ReadByte(timeoutMs);
                if (b < 0 || b == NAK)
                    return b;
                if (b == DLE && ((b = ReadByte(500)) == '0' || b == '1'))
                    return b;
            }
        }
    }
}
