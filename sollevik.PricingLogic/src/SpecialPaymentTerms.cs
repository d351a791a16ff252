/*
 * Holds one special payment terms row for a customer and product set, and parses such rows from a
 * text blob.
 */
using System;
using System.Collections.Generic;

namespace sollevik.PricingLogic
{
    public class SpecialPaymentTerms
    {
        public int CusNid { get; set; }
        public int ProductSetNid { get; set; }
        public int PaymentTermsNid { get; set; }
        public string POPrefix { get; set; }
        public int Seq { get; set; }

        public static Version POPrefixSchemaDate { get { return new Version("15.2.17.0"); } }

        public SpecialPaymentTerms Clone()
        {
            // A shallow copy of all five properties.
            return (SpecialPaymentTerms)MemberwiseClone();
        }

        /// <summary>
        /// Rows are separated by newlines and columns by tabs. Empty rows, such as after a trailing
        /// newline, are skipped, the first column is never read, and CusNid comes from the argument
        /// rather than the blob. Rows are parsed lazily as the result is enumerated, so a
        /// non-numeric value makes int.Parse throw, and a row with fewer than four columns throws
        /// an index error, only at that point.
        /// </summary>
        public static IEnumerable<SpecialPaymentTerms> FromBlob(int cusNid, string specialPaymentTermsBlob)
        {
            if (!string.IsNullOrEmpty(specialPaymentTermsBlob))
            {
                foreach (string row in specialPaymentTermsBlob.Split('\n'))
                    if (!string.IsNullOrEmpty(row))
                    {
                        SpecialPaymentTerms specialPaymentTerms = new SpecialPaymentTerms();
                        string[] columnValues = row.Split('\t');
                        specialPaymentTerms.ProductSetNid = int.Parse(columnValues[1]);
                        specialPaymentTerms.Seq = int.Parse(columnValues[2]);
                        specialPaymentTerms.PaymentTermsNid = int.Parse(columnValues[3]);
                        if (columnValues.Length > 4) // version of blob after 15.2.17 has POPrefix in it.
                            specialPaymentTerms.POPrefix = columnValues[4];
                        specialPaymentTerms.CusNid = cusNid;
                        yield return specialPaymentTerms;
                    }
            }
        }
    }
}
