/*
 * Converts learned barcodes to and from a TokenBlob string, tagging each value with a
 * single-letter token. Each barcode is written as its barcode, status and item nid, in that order,
 * and the parser relies on that order.
 */
namespace MobileDatabase.Upload
{
    public static class MobileBarcodeParser
    {
        // Tokens must be alpha!
        public enum eToken
        {
            EnteredByNid = 'E',
            EnteredTime = 'T',
            ItemNid = 'I',
            Barcode = 'B',
            Status = 'S',
        }

        public static string ToBlob(LearnedBarcodes learnedBarcodes)
        {
            var builder = new TokenBlob();


            // The entering employee and time are written once, ahead of all barcodes.
            builder.AddInt((char)eToken.EnteredByNid, learnedBarcodes.EnteredByNid);
            builder.AddDateTime((char)eToken.EnteredTime, learnedBarcodes.EnteredTime);
            foreach (LearnedBarcode learnedBarcode in learnedBarcodes.Barcodes)
            {
                builder.AddString((char)eToken.Barcode, learnedBarcode.Barcode);
                builder.AddInt((char)eToken.Status, learnedBarcode.Status);
                // ItemNid must stay last for each barcode, because FromBlob emits a LearnedBarcode
                // when it reads this token.
                builder.AddInt((char)eToken.ItemNid, learnedBarcode.ItemNid);
            }

            return builder.ToString();
        }

        public static LearnedBarcodes FromBlob(string blob)
        {
            var learnedBarcodes = new LearnedBarcodes();
            var barcode = "";
            int status = 0;
            foreach (TokenBlob.Field token in TokenBlob.Tokens(blob, null))
            {
                switch ((eToken)token.Token)
                {
                    case eToken.EnteredByNid:
                        learnedBarcodes.EnteredByNid = token.IntValue;
                        break;

                    case eToken.EnteredTime:
                        learnedBarcodes.EnteredTime = token.DateTimeValue;
                        break;

                    case eToken.Barcode:
                        barcode = token.StringValue;
                        break;

                    case eToken.Status:
                        status = token.IntValue;
                        break;

                    case eToken.ItemNid:
                        // Combines the barcode and status read since the previous item with this
                        // nid, then resets them; an item with neither before it gets an empty
                        // barcode and status 0. For example, Barcode "123", Status 2, ItemNid 45
                        // yields item 45 with barcode "123" and status 2.
                        learnedBarcodes.Barcodes.Add(new LearnedBarcode(token.IntValue, barcode, status));
                        barcode = "";
                        status = 0;
                        break;
                }
            }
            return learnedBarcodes;
        }
   }
}
