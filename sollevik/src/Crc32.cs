/*
 * Computes the common reflected CRC-32 (polynomial 0xEDB88320) over a byte array, using a
 * 256-entry table built once in the constructor. The register starts at all ones and is inverted
 * on return, so an empty array yields 0. ComputeChecksumBytes returns the four bytes in the
 * platform's BitConverter byte order.
 */
using System;

namespace sollevik
{
    public class Crc32
    {
        uint[] table;

        public uint ComputeChecksum(byte[] bytes)
        {
            uint crc = 0xffffffff;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The low byte of the register is XORed with the input byte to select the table
                // entry for this step.
                byte index = (byte)(((crc) & 0xff) ^ bytes[i]);
                crc = (uint)((crc >> 8) ^ table[index]);
            }
            // The final complement undoes the all-ones start; without it, results would not match
            // other CRC-32 implementations.
            return ~crc;
        }

        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            return BitConverter.GetBytes(ComputeChecksum(bytes));
        }

        public Crc32()
        {
            uint poly = 0xedb88320;
            table = new uint[256];
            uint temp = 0;
            for (uint i = 0; i < table.Length; ++i)
            {
                temp = (uint)i;
                for (int j = 8; j > 0; --j)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = (uint)((temp >> 1) ^ poly);
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }
                table[i] = temp;
            }
        }
    } // class Crc32
}
//END Crc32.cs
