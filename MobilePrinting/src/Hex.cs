using System.Collections.Generic;
using System.Linq;

namespace MobilePrinting
{
    /// <summary>
    /// Printer commands are built as "hex text": strings holding one byte per character, the command text itself
    /// and any binary data (images) put in with GetHexString. Image rows inside ZPL go as hexadecimal digits.
    /// </summary>
    internal static class Hex
    {
        /// <summary>
        /// The bytes the text's characters stand for; a character above 0xFF, which no byte stands for, becomes '?'.
        /// </summary>
        internal static byte[] GetBytesFromHexString(string hexText)
        {
            return hexText.Select(c => c > 0xFF ? (byte)'?' : (byte)c).ToArray();
        }

        internal static string GetHexString(this byte[] bytes)
        {
            return new string(bytes.Select(b => (char)b).ToArray());
        }

        /// <summary>
        /// Two upper case hexadecimal digits per byte, high nibble first: { 0x0F, 0xA0 } gives "0FA0".
        /// </summary>
        internal static IEnumerable<char> GetHexDigits(this byte[] bytes)
        {
            foreach (byte b in bytes)
            {
                yield return "0123456789ABCDEF"[b >> 4];
                yield return "0123456789ABCDEF"[b & 0x0F];
            }
        }
    }
}
