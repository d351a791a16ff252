/*
 * Adds to Encoding a GetString overload that decodes a whole byte array.
 */
using System.Text;

namespace System.Text {
  public static class MobileExtensions {

    public static string GetString(this System.Text.Encoding encoding, byte[] bytes) {
      return encoding.GetString(bytes, 0, bytes.Length);
    }
  }
}
