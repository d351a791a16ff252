using System;
using System.Text;

namespace sollevik
{
    /// <summary>
    /// The DEX/UCS CRC-16 (reflected polynomial 0xA001, start value 0, as Crc16 computes it) of
    /// a DEX block or of the text a G85/G86 check value covers. A new instance holds 0.
    /// </summary>
    public class Crc16Fast
    {
        private static readonly Crc16 table = new Crc16();

        public ushort crc;

        public Crc16Fast()
        {
        }

        /// <summary>
        /// The CRC as it came off the wire, high and low byte.
        /// </summary>
        public Crc16Fast(byte hi, byte lo)
        {
            crc = (ushort)((hi << 8) | lo);
        }

        public byte LowByte { get { return (byte)(crc & 0xFF); } }

        public byte HighByte { get { return (byte)(crc >> 8); } }

        public static Crc16Fast GetCrc16(byte[] bytes, int offset, int length)
        {
            byte[] part = new byte[length];
            Array.Copy(bytes, offset, part, 0, length);
            return new Crc16Fast { crc = table.ComputeChecksum(part) };
        }

        /// <summary>
        /// The CRC of the text from start to its end, as four uppercase hex digits.
        /// </summary>
        public static string GetCrc16ForDEXG85(string text, int start)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text.Substring(start));
            return GetCrc16(bytes, 0, bytes.Length).crc.ToString("X4");
        }
    }
}
