// Stand-in for FieldSoftware.PrinterCE_NetCF.BarcodeCE (FieldSoftware PrinterCE SDK, barcode printer object): only the
// members MobilePrinting's PrCEPrinter calls. A barcode is written as a text line, like everything drawn (see
// PrinterCE_Base.cs).
namespace FieldSoftware.PrinterCE_NetCF
{
    public class BarcodeCE : PrinterCE_Base
    {
        public enum TYPE_UPC { UPC_A, UPC_E, UPC_A_SHORT }
        public enum BARCODE_FONTSIZE { Normal }
        public enum BARCODE_FIT { Scale }

        public BarcodeCE(string licence)
            : base(licence)
        {
        }

        public void DrawCode128(string text, double x, double y)
        {
            Write("CODE128", Position(x, y) + " " + text);
        }

        /// <summary>
        /// The UPC as its number system digit, left and right halves (the right empty for the short forms) and an
        /// optional supplement; height is in the current units.
        /// </summary>
        public void DrawUPC(string leftDigits, string rightDigits, string supplement, double x, double y, BARCODE_FONTSIZE fontSize,
            TYPE_UPC type, int numberSystem, BARCODE_FIT fit, double height)
        {
            Write("UPC", Position(x, y) + " " + type + " " + numberSystem + " " + leftDigits + " " + rightDigits + " " + supplement
                + " " + ToInches(height).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
