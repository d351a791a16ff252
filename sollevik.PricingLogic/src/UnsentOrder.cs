/*
 * Encodes single-item sales records as text for web transmission and parses them back. Each record
 * starts with '@' and holds slash-separated fields in a fixed order: shipped date as yyyyMMdd,
 * customer, item, qty shipped, unit price, qty discounted, unit discount, sales employee and host
 * warehouse. WhseNid is not part of the encoding. Parsing splits on '@', skips empty or malformed
 * records and returns the rest.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace sollevik.PricingLogic
{
    public class UnsentOrder
    {
        public const char FieldSeparator = '/';
        public const char ObjectHeader = '@';

        public ShortDate ShippedDate { get; set; }
        public int CusNid { get; set; }
        public int ItemNid { get; set; }
        public int WhseNid { get; set; }
        public int HostWhseNid { get; set; }
        public int SlsEmpNid { get; set; }
        public int QtyShipped { get; set; }
        public Money4Long UnitPrice { get; set; }
        public int QtyDiscounted { get; set; }
        public Money4Long UnitDisc { get; set; }

        /// <summary>
        /// The field order here must match the indexes read in FromWebTransmittedBlob.
        /// </summary>
        public static string ToStringForWebTransmission(UnsentOrder ord)
        {
            var sb = new StringBuilder();
            sb.Append(ObjectHeader);
            sb.Append(ord.ShippedDate.yyyyMMdd);
            sb.Append(FieldSeparator);
            sb.Append(ord.CusNid);
            sb.Append(FieldSeparator);
            sb.Append(ord.ItemNid);
            sb.Append(FieldSeparator);
            sb.Append(ord.QtyShipped);
            sb.Append(FieldSeparator);
            sb.Append(ord.UnitPrice.ToString());
            sb.Append(FieldSeparator);
            sb.Append(ord.QtyDiscounted);
            sb.Append(FieldSeparator);
            sb.Append(ord.UnitDisc);
            sb.Append(FieldSeparator);
            sb.Append(ord.SlsEmpNid);
            sb.Append(FieldSeparator);
            sb.Append(ord.HostWhseNid);

            return sb.ToString();
        }

        public static List<UnsentOrder> FromWebTransmittedBlob(string incomming)
        {
            var results = new List<UnsentOrder>();

            // e.g.:
            // "@20130328/14/100/34/11.4000/0/0.0000/0/0/"

            var lines = incomming.Split(new[] { ObjectHeader });

            foreach (string line in lines)
            {
                // The leading '@' makes the first split piece empty, and that piece is skipped
                // here.
                if (string.IsNullOrEmpty(line)) continue;

                var parms = line.Split(new[] { FieldSeparator });
                // Records split into fewer than seven pieces are skipped without an attempt to
                // parse them.
                if (parms == null || parms.Length < 7) continue;

                try
                {
                    // The date is read as an integer such as 20130328 and handed to ShortDate.
                    var shippedDate = int.Parse(parms[0], CultureInfo.InvariantCulture);
                    var cusNid = int.Parse(parms[1], CultureInfo.InvariantCulture);
                    var itemNid = int.Parse(parms[2], CultureInfo.InvariantCulture);
                    var QtyShipped = int.Parse(parms[3], CultureInfo.InvariantCulture);
                    // Invariant culture means '.' is always the decimal point, whatever the local
                    // settings.
                    var UnitPrice = decimal.Parse(parms[4], CultureInfo.InvariantCulture);
                    var QtyDiscounted = int.Parse(parms[5], CultureInfo.InvariantCulture);
                    var UnitDisc = decimal.Parse(parms[6], CultureInfo.InvariantCulture);

                    var SlsEmpNid = int.Parse(parms[7], CultureInfo.InvariantCulture);

                    var HostWhseNid = 0;
                    // A missing or unreadable ninth field sets the host warehouse to 0 instead of
                    // dropping the record.
                    try
                    {
                        HostWhseNid = int.Parse(parms[8], CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        HostWhseNid = 0;
                    }

                    var ord = new UnsentOrder
						{
							ShippedDate = new ShortDate(shippedDate),
							CusNid = cusNid,
							ItemNid = itemNid,
							SlsEmpNid = SlsEmpNid,
							HostWhseNid = HostWhseNid,
							QtyDiscounted = QtyDiscounted,
							QtyShipped = QtyShipped,
							UnitPrice = new Money4Long(UnitPrice),
							UnitDisc = new Money4Long(UnitDisc),
						};

                    // Any parse failure above is caught below, so only that record is dropped and
                    // parsing goes on with the next.
                    results.Add(ord);
                }
                catch
                {

                }
            }

            return results;
        }
    }
}
