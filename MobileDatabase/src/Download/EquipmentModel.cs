/*
 * Downloaded equipment model that keeps its image as encoded text and decodes it only when
 * ImageValue is read.
 */
using System;

namespace MobileDatabase.Download
{
  public class EquipmentModel : PlusOptionRecord
  {
    private string imageValueAsHexString;

    public bool   VendFillsAreInCases { get; private set; }
    public bool   VendFillsAreByCount { get; private set; }
    public string InfoURL             { get; private set; }
    /// <summary>
    /// Decoded again on each read with Convert.FromBase64String, so each read returns a new array.
    /// Null or empty text gives null, and malformed text throws FormatException here rather than
    /// during parsing.
    /// </summary>
    public byte[] ImageValue
    {
      get
      { return (imageValueAsHexString != null && imageValueAsHexString.Length > 0) ? GetImageBytesFromString(imageValueAsHexString) : null; }
    }

    public EquipmentModel() { }

    internal EquipmentModel(FieldScanner rr) : base(rr)
    {
      InfoURL = rr.FetchNullableString();
      imageValueAsHexString = rr.FetchNullableString();
      VendFillsAreInCases = rr.FetchBool();
      VendFillsAreByCount = rr.FetchBool();
    }

    private static byte[] GetImageBytesFromString(string hexString)
    { return Convert.FromBase64String(hexString); }
  }
}
