/*
 * Computes a 16-bit CRC over a byte array with the reflected polynomial 0xA001. The constructor
 * fills a 256-entry lookup table once, so each input byte costs one lookup, one shift and one XOR.
 * The register starts at zero and gets no final XOR, so an empty array yields 0.
 * ComputeChecksumBytes returns the two bytes in the platform's BitConverter byte order.
 */
using System;

namespace sollevik
{
    public class Crc16
    {
        const ushort polynomial = 0xA001;
        ushort[] table = new ushort[256];

        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = 0;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // Only the low byte of the register meets the input byte; the cast drops the high
                // byte, leaving a table index from 0 to 255.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            return BitConverter.GetBytes(crc);
        }

        public Crc16()
        {
            ushort value;
            ushort temp;
            for (ushort i = 0; i < table.Length; ++i)
            {
                value = 0;
                temp = i;
                for (byte j = 0; j < 8; ++j)
                {
                    // value starts at 0 and temp at i, so this tests the same low bit that plain
                    // bitwise CRC division would test.
                    if (((value ^ temp) & 0x0001) != 0)
                    {
                        value = (ushort)((value >> 1) ^ polynomial);
                    }
                    else
                    {
                        value >>= 1;
                    }
                    temp >>= 1;
                }
                table[i] = value;
            }
        }
    }
}
