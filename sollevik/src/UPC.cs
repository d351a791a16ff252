/*
 * Parses a digit string into country, manufacturer and product codes, choosing the split from the
 * string's length. Six- or eight-digit UPC-E input is expanded into the five-digit manufacturer
 * and product codes used by UPC-A. Null, empty, non-digit or unsupported-length input is kept as
 * InvalidUPC, which IsValid tests and ToString returns. The formatting methods rebuild 12-digit
 * strings from the stored codes, while the static methods convert UPC-A and UPC-E strings directly
 * and share CalculateCheckDigit with ToStringUPC12Formatted.
 */
namespace sollevik {
  /// <summary>
  /// Takes a string of any lenth and converts it to a UPC or Invalid UPC
  /// </summary>
  public class UPC {
    /// <summary>
    /// The constructor sets InvalidUPC to a non-null value for every rejected input, null included,
    /// so it alone decides validity.
    /// </summary>
    public bool IsValid { get { return InvalidUPC == null; } }
    public string InvalidUPC { get; private set; }

    public int CountryCode { get; private set; }
    public int ManufacturerCode { get; private set; }
    public int ProductCode { get; private set; }

    public override string ToString() {
      if (!IsValid) { return InvalidUPC; }
      // The country code is left out; for example, manufacturer 36000 and product 29145 print as
      // '36000 29145'.
      return string.Format("{0:00000} {1:00000}", this.ManufacturerCode, this.ProductCode);
    }

    /// <summary>
    /// UPC12 converted from UPCA
    /// and formatted for DEX 4010 593 which is 10 digits only
    /// which means no UPC check digit and 0 in front.
    /// </summary>
    public string ToStringUPC12FormattedForDEX4010() {
      if (!IsValid) { return null; }
      // The country must fit in one digit. Example: country 0, manufacturer 36000, product 29145
      // gives 003600029145.
      if (CountryCode > 9) { return null; }
      var display = "0{0}{1:00000}{2:00000}";
      return string.Format(display, this.CountryCode, this.ManufacturerCode, this.ProductCode);
    }

    /// <summary>
    /// UPCA converte from UPCA
    /// and then display as UPC12 with the proper UPC check digit.
    /// </summary>
    public string ToStringUPC12Formatted() {
      if (!IsValid) { return null; }
      var display = "{0}{1:00000}{2:00000}";
      if (CountryCode > 9) { return null; }
      var withoutCheckDigit = string.Format(display, this.CountryCode, this.ManufacturerCode, this.ProductCode);

      // Example: 03600029145 gets check digit 2, giving 036000291452.
      return withoutCheckDigit + CalculateCheckDigit(withoutCheckDigit);
    }

    public override bool Equals(object obj) {
      var that = obj as UPC;
      if (that == null) { return false; }
      // InvalidUPC takes part, so two invalid UPCs, whose codes are all zero, are equal only when
      // their raw strings match.
      return this.ProductCode == that.ProductCode
        && this.ManufacturerCode == that.ManufacturerCode
        && this.CountryCode == that.CountryCode
        && this.InvalidUPC == that.InvalidUPC;

    }
    public override int GetHashCode() {
      // Consistent with Equals, since equal instances always share ProductCode; every invalid UPC
      // hashes to 0.
      return this.ProductCode;
    }

    static bool IsAllDigits(string upc) {
      foreach (var c in upc) {
        if (!char.IsDigit(c)) { return false; }
      }
      return true;
    }

    /// <summary>
    /// Reads length digits starting at position i as one number. Example: GetInt("012345", 1, 3)
    /// reads 1, 2, 3 and returns 123.
    /// </summary>
    private int GetInt(string upc, int i, int length) {
      var result = 0;
      while (--length >= 0) {
        result = result * 10 + (upc[i++] - '0');
      }
      return result;
    }

    public UPC(string upc) {
      if (string.IsNullOrEmpty(upc) || !IsAllDigits(upc)) {
        this.InvalidUPC = upc ?? "";
        return;
      }
      // Only the length picks the layout; the leading digits are never checked.
      switch (upc.Length) {
        case 14:
          this.CountryCode = GetInt(upc, 0, 3);
          this.ManufacturerCode = GetInt(upc, 3, 5);
          this.ProductCode = GetInt(upc, 8, 5);
          break;
        case 13:
          this.CountryCode = GetInt(upc, 0, 2);
          this.ManufacturerCode = GetInt(upc, 2, 5);
          this.ProductCode = GetInt(upc, 7, 5);
          break;
        // Twelve and eleven digits split alike, so a twelfth digit is dropped. Example:
        // 036000291452 gives country 0, manufacturer 36000, product 29145.
        case 12:
          this.CountryCode = GetInt(upc, 0, 1);
          this.ManufacturerCode = GetInt(upc, 1, 5);
          this.ProductCode = GetInt(upc, 6, 5);
          break;
        case 11:
          this.CountryCode = GetInt(upc, 0, 1);
          this.ManufacturerCode = GetInt(upc, 1, 5);
          this.ProductCode = GetInt(upc, 6, 5);
          break;
        case 10:
          this.CountryCode = 0;
          this.ManufacturerCode = GetInt(upc, 0, 5);
          this.ProductCode = GetInt(upc, 5, 5);
          break;
        case 8:
        case 6:
          // An 8-digit input loses its first and last digits, leaving six digits whose last one
          // picks the layout below.
          var upcx = (upc.Length == 8) ? upc.Substring(1, 6) : upc;
          this.CountryCode = 0;
          switch (upcx[5]) {
            case '0':
            case '1':
            case '2':
              // Example: 425261 gives manufacturer 421 times 100 = 42100 and product 526, the same
              // codes ConvertUPCEToUPCA yields for it.
              this.ManufacturerCode = int.Parse(upcx.Substring(0, 2) + upcx[5]);
              this.ProductCode = GetInt(upcx, 2, 3);
              this.ManufacturerCode = this.ManufacturerCode * 100;
              break;
            case '3':
              // Example: 123453 gives manufacturer 12300 and product 45.
              this.ManufacturerCode = GetInt(upcx, 0, 3);
              this.ProductCode = GetInt(upcx, 3, 2);
              this.ManufacturerCode = this.ManufacturerCode * 100;
              break;
            case '4':
              this.ManufacturerCode = GetInt(upcx, 0, 4);
              this.ProductCode = GetInt(upcx, 4, 1);
              this.ManufacturerCode = this.ManufacturerCode * 10;
              break;
            case '5':
            case '6':
            case '7':
            case '8':
            case '9':
              // Here the last digit is the product code itself: 123456 gives manufacturer 12345
              // and product 6.
              this.ManufacturerCode = GetInt(upcx, 0, 5);
              this.ProductCode = GetInt(upcx, 5, 1);
              break;
            default:
              this.InvalidUPC = upc;
              break;
          }
          break;
        default:
          this.InvalidUPC = upc;
          break;

      }
    }
    
    public static string ConvertUPCAToUPCE(string upcA) {
      // A 12-digit input loses its last digit; the first digit is never looked at and is not part
      // of the result.
      if (upcA.Length == 12) { upcA = upcA.Substring(0, 11); }
      if (upcA.Length != 11) { return null; }
      string upcE = "";
      string manufacturerCode = upcA.Substring(1, 5);
      string productCode = upcA.Substring(6, 5);
      // int.Parse throws FormatException if the product part is not a number.
      int nProductCode = int.Parse(productCode, System.Globalization.CultureInfo.InvariantCulture);
      // Rules are tried in this order and the first match wins. Example: manufacturer 12000 with
      // product 50 matches here as 120500, before the 00 rule below could give 120503.
      if (manufacturerCode.Substring(2) == "000" || manufacturerCode.Substring(2) == "100" || manufacturerCode.Substring(2) == "200") {
        if (nProductCode <= 999) {
          upcE = manufacturerCode.Substring(0, 2) + productCode.Substring(2, 3) + manufacturerCode.Substring(2, 1);
          return upcE;
        }
      }
      if (manufacturerCode.Substring(3, 2) == "00" && nProductCode <= 99) {
        upcE = manufacturerCode.Substring(0, 3) + productCode.Substring(3, 2) + "3";
      } else if (manufacturerCode.Substring(4, 1) == "0" && nProductCode <= 9) {
        upcE = manufacturerCode.Substring(0, 4) + productCode.Substring(4, 1) + "4";
      } else if (nProductCode <= 9 && nProductCode >= 5) {
        // Only products 5 to 9 fit here, since a last digit from 0 to 4 would read back as one of
        // the layouts above.
        upcE = manufacturerCode + productCode.Substring(4);
      } else {
        // Null means this UPC-A has no UPC-E form.
        upcE = null;
      }

      return upcE;
    }
    
    public static string ConvertUPCEToUPCA(string upcE, bool includeCheckDigit) {
      if (upcE.Length == 8) {upcE = upcE.Substring(1, 6); }
      if (upcE.Length != 6) { return null; }
      string manufacturerCode;
      string productCode;
      switch (upcE[5]) {
        case '0':
        case '1':
        case '2':
          manufacturerCode = (upcE.Substring(0, 2) + upcE[5]);
          productCode = upcE.Substring(2, 3);
          break;
        case '3':
          manufacturerCode = upcE.Substring(0, 3);
          productCode = upcE.Substring(3, 2);
          break;
        case '4':
          manufacturerCode = upcE.Substring(0, 4);
          productCode = upcE.Substring(4, 1);
          break;
        case '5':
        case '6':
        case '7':
        case '8':
        case '9':
          manufacturerCode = upcE.Substring(0, 5);
          productCode = upcE.Substring(5, 1);
          break;
        default:
          return null;
      }
      // The leading digit is always 0; the manufacturer is padded on the right and the product on
      // the left, so 425261 becomes 04210000526.
      var upcA = '0' + manufacturerCode.PadRight(5, '0') + productCode.PadLeft(5, '0');
      if (!includeCheckDigit) { return upcA; }
      return upcA + CalculateCheckDigit(upcA);
    }

    public static char CalculateCheckDigit(string upcA) {
      // http://www.gs1.org/barcodes/support/check_digit_calculator

      // what makes GS1 CheckDigit? I think Gs1 uses same algorithm as UPC
      // but limits UPC at 3 and UPCE to 8.

      // all valid UPC are GS1 code retail consumer
      // not all GS1 codes are UPC codes
      // GS1 likes to think a UPC code is an AI code with a package indicator
      // GS1 code can be 2 through 8 for retail
      // 1 is special code for coupon
      int digit1 = upcA[0] - '0';
      int digit3 = upcA[2] - '0';
      int digit5 = upcA[4] - '0';
      int digit7 = upcA[6] - '0';
      int digit9 = upcA[8] - '0';
      int digit11 = upcA[10] - '0';
      // Only the first 11 characters are read, so a string that already ends in a check digit
      // works too; shorter strings throw IndexOutOfRangeException.
      int sum3 = (digit1 + digit3 + digit5 + digit7 + digit9 + digit11);

      int digit2 = upcA[1] - '0';
      int digit4 = upcA[3] - '0';
      int digit6 = upcA[5] - '0';
      int digit8 = upcA[7] - '0';
      int digit10 = upcA[9] - '0';
      int sum1 = (digit2 + digit4 + digit6 + digit8 + digit10);
      // Odd positions weigh 3 and even positions 1, and the result brings the total up to a
      // multiple of 10. Example: 03600029145 has odd sum 14 and even sum 16; 42 + 16 = 58,
      // remainder 8, check digit 2.
      int checkDigitI = (3 * sum3 + sum1) % 10;
      if (checkDigitI != 0) {
        checkDigitI = 10 - checkDigitI;
      }
      return (char)('0' + checkDigitI);
    }
  }
}
