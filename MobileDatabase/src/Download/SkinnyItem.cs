/*
 * Builds a compact item record from the download stream, turning its encoded alternate-pack text
 * and scaled integer size into per-item factors for primary packs, case equivalents and gallons.
 * GetQty multiplies a raw count by one of those factors, and the monthly-sales parser applies it
 * to each quantity it decodes. The nested MonthlyCustomerSales holds one customer's quantities
 * over a window of month slots. Its GetBlob writes the same text the parser reads, so whole
 * positive quantities round-trip under eConversion.Item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MobileDatabase.Download
{
	public class SkinnyItem : PlusOptionRecord
    {
        public SkinnyItem()
        {
        }

        /// <summary>
        /// Sizes and case equivalents arrive as integers scaled by this factor, so 25000 becomes
        /// 2.5.
        /// </summary>
        const double X4Scale = 10000.0;

		/// <summary>
		/// Fields must be read in exactly this order, because each Fetch call consumes the next
		/// field of the stream.
		/// </summary>
		internal SkinnyItem(FieldScanner rr) : base (rr)
		{
			// Padding to 10 lets the index read succeed on a short or empty flag field. Only the
			// first character is used, and '1' means active.
			var flags = rr.FetchField().PadRight(10);
			var ix = 0;
			ActiveFlag = flags[ix++] == '1';

            _monthlySalesBlob = rr.FetchNullableByteArray();

			var encodedAltPack = rr.FetchNullableString();

			int primaryPackMultipler = 1;
			bool oneIsSecondaryPack = false;

			AltPackFamilyNid = RecNid;
			if (encodedAltPack!=null)
			{
				var packNid = 0;
				// Digits build a number, and each '*' or '/' stores the number before it as the
				// family id and starts a new one. The final number is the multiplier: "512*6"
				// gives family 512 and multiplier 6, and "6" alone keeps RecNid as the family. An
				// empty string leaves the multiplier at 0 and throws below.
				foreach(var ch in encodedAltPack)
				{
					if (ch>='0' && ch<='9')
					{
						packNid = packNid*10 + ch - '0';
						continue;
					}
					if (ch == '/')
						oneIsSecondaryPack = true;
					else if (ch != '*')
						throw new Exception(string.Format("ItemNid={0} bad EncodedAltPack='{1}'", RecNid, encodedAltPack));
					AltPackFamilyNid = packNid;
					packNid = 0;
				}
				primaryPackMultipler = packNid;

				if (AltPackFamilyNid==0 || primaryPackMultipler==0)
					throw new Exception(string.Format("ItemNid={0} bad EncodedAltPack='{1}'", RecNid, encodedAltPack));
			}

			BrandNid = rr.FetchInt();
			var size128oz = rr.FetchInt();
			SupNid = rr.FetchInt();
			CaseUPC = new sollevik.UPC(rr.FetchNullableString());
			RetailUPC = new sollevik.UPC(rr.FetchNullableString());

			// Size is gallons times X4Scale, and integer division truncates: a size of 10000 (one
			// gallon) gives 1280000 / 288 = 4444, so CaseEquiv is 0.4444 before any multiplier.
			var cases36 = size128oz * 128 / 288;

			if (primaryPackMultipler>1)
			{
				if (oneIsSecondaryPack)
				{
					// Here the divisions remove the X4Scale as in the other branches, and keep
					// the remainder.
					QtyOfPrimaryPacks = 1.0 / primaryPackMultipler;
					CaseEquiv = cases36 / (primaryPackMultipler * X4Scale);
					Gallons = size128oz / (primaryPackMultipler * X4Scale);
				}
				else
				{
					// Each item holds the multiplier's count of packs. With 6 and size 10000,
					// CaseEquiv is 4444 * 6 / 10000 = 2.6664 and Gallons is 6.0.
					QtyOfPrimaryPacks = primaryPackMultipler;
					CaseEquiv = cases36 * primaryPackMultipler / X4Scale;
					Gallons = size128oz * primaryPackMultipler / X4Scale;
				}
			}
			else
			{
				QtyOfPrimaryPacks = 1.0;
				CaseEquiv = cases36 / X4Scale;
				Gallons = size128oz / X4Scale;
			}
		}

		/// <summary>
		/// Returns the qty in the conversion units requested
		/// </summary>
		public double GetQty(eConversion conversion, int qty)
		{
			// Item returns the raw count, the other units multiply it by the factors fixed in the
			// constructor, and any value outside the enum throws.
			switch(conversion)
			{
				case eConversion.Item: return qty;
				case eConversion.PrimaryPack: return QtyOfPrimaryPacks * qty;
				case eConversion.CaseEquiv: return CaseEquiv * qty;
				case eConversion.Gallon: return Gallons * qty;
				default: throw new ArgumentException();
			}
		}

		public enum eConversion {Item, PrimaryPack, Gallon, CaseEquiv}

		public readonly bool ActiveFlag;
		public readonly int BrandNid;
		public readonly int SupNid;
        private readonly IEnumerable<byte> _monthlySalesBlob;
		public readonly int AltPackFamilyNid;
		public readonly double QtyOfPrimaryPacks;

		public readonly double Gallons;
		public readonly double CaseEquiv;

		public readonly sollevik.UPC CaseUPC;
		public readonly sollevik.UPC RetailUPC;

        public IEnumerable<MonthlyCustomerSales> GetMonthlyCustomerSales(eConversion conversion)
        {
            return GetMonthlyCustomerSales(conversion, _monthlySalesBlob);
        }

        public MonthlyCustomerSales GetMonthlyCustomerSales(eConversion conversion, int cusNid)
        {
            // SingleOrDefault gives null when the customer is absent and throws if the blob lists
            // the same customer twice. The whole blob is decoded again on every call.
            return GetMonthlyCustomerSales(conversion, _monthlySalesBlob).SingleOrDefault(x => x.CusNid == cusNid);
        }

        /// <summary>
        /// Unlike the byte overload, a null blob here returns null rather than an empty sequence;
        /// each char is narrowed to a byte.
        /// </summary>
        public IEnumerable<MonthlyCustomerSales> GetMonthlyCustomerSales(eConversion conversion, IEnumerable<char> blob)
        {
            if (blob == null) return null;
            return GetMonthlyCustomerSales(conversion, blob.Select(x => (byte)x));
        }

        /// <summary>
        /// This is a lazy parser: digits build a number, a month letter stores that number as the
        /// converted quantity for its slot, and '!' closes a customer, using the number just before
        /// it as the customer id. For example, "5a12B77!" yields customer 77 with slot 0 = 5 and
        /// slot 25 = 12. A customer with no months is not yielded.
        /// </summary>
        private IEnumerable<MonthlyCustomerSales> GetMonthlyCustomerSales(eConversion conversion, IEnumerable<byte> blob)
        {
            if (blob != null)
            {
                int dot = 0;
                double[] dots = null;
                int firstOffset = 0;
                int lastOffset = 0;

                foreach (var token in blob)
                {
                    if (token >= '0' && token <= '9')
                    {
                        dot = dot * 10 + token - '0';
                    }
                    else if (token == (byte)'!')  // end of customer
                    {
                        if (dots != null)
                        {
                            yield return new MonthlyCustomerSales(dot, firstOffset, lastOffset, dots);
                            dots = null;
                        }

                        dot = 0;
                    }
                    else
                    {
                        // A character with no number before it, or after a zero, is skipped
                        // without being checked, so a bad character there does not throw.
                        if (dot != 0)
                        {
                            int index;
                            // Lowercase a to x map to slots 0 to 23, and uppercase from A onward
                            // maps to 24 and up, matching GetBlob.
                            if (token >= 'a' && token < 'a' + 24)
                            {
                                index = token - 'a';
                            }
                            else if (token >= 'A' && token < 'A' + 24)
                            {
                                index = 24 + token - 'A';
                            }
                            else
                            {
                                throw new Exception("MonthlySales history cannot be decoded");
                            }

                            // The window starts at the first slot seen and only grows upward, so
                            // it relies on slots arriving in ascending order, as GetBlob writes
                            // them.
                            if (dots == null)
                            {
                                dots = new double[36];
                                firstOffset = index;
                                lastOffset = index;
                            }
                            else if (index > lastOffset)
                            {
                                lastOffset = index;
                            }

                            dots[index] = GetQty(conversion, dot);
                        }
                        dot = 0;
                    }
                }
            }
            else
            {
                yield break;
            }
        }

        public static string GetMonthlyCustomerSalesBlob(IEnumerable<MonthlyCustomerSales> customers)
        {
            return string.Join("", customers.Select(x => x.GetBlob()).ToArray());
        }

        /// <summary>
        /// Holds one customer's monthly quantities, stored only for slots _minIndex to _maxIndex.
        /// An empty window is _minIndex 0, _maxIndex -1 and null _qtys.
        /// </summary>
        public class MonthlyCustomerSales : sollevik.IRecNid
        {
            public int RecNid { get { return CusNid; } }
            public readonly int CusNid;
            private readonly int _minIndex;
            private readonly int _maxIndex;
            private readonly double[] _qtys;

            public double GetMonthQty(int yearOffset, int month)
            {
                // Slot 24 is January of year offset 0, so March of offset -1 is 24 - 12 + 2 = 14.
                // Slots outside the stored window read as 0.
                var index = 24 + 12 * yearOffset + (month - 1);
                if (index >= _minIndex && index <= _maxIndex)
                {
                    return _qtys[index - _minIndex];
                }
                return 0;
            }

            public double GetAverageMonthlyQtyFromPriorThreeMonths(int yearOffset, int month)
            {
                var index = 24 + 12 * yearOffset + (month - 1);       // index of the month we are sitting on
                var monthsCounted = index >= 3 ? 3 : index;            // at most 3 months back (before listed little a) but not less than zero
                if (monthsCounted == 0) return 0;

                var firstIndex = index - monthsCounted;                 // back 3 months, or fewer, but not less than zero
                var lastIndex = index - 1;                              // previous month, may be year -1
                var sum = GetTotal(firstIndex, lastIndex);
                // The divisor is the count of months asked for, not the count of months with
                // sales, so missing months pull the average down.
                return sum / monthsCounted;
            }

            public double GetYTD(int yearOffset, int thruMonth)     // thruMonth: 1=January, e.g. to August is 1 + 7
            {
                var yearStart = 24 + 12 * yearOffset;
                var thruMonthIndex = yearStart + thruMonth - 1;

                return GetTotal(yearStart, thruMonthIndex);
            }

            private double GetTotal(int fromMonthIndex, int thruMonthIndex)
            {
                if (fromMonthIndex <= _minIndex) fromMonthIndex = _minIndex;        // melt the beginning
                if (thruMonthIndex >= _maxIndex) thruMonthIndex = _maxIndex;        // melt the end

                double sum = 0;
                for (int i = fromMonthIndex; i <= thruMonthIndex; i++)
                {
                    if (i >= _minIndex && i <= _maxIndex) sum += _qtys[i - _minIndex];
                }
                return sum;
            }


            public MonthlyCustomerSales(int cusNid)
            {
                CusNid = cusNid;
                _minIndex = 0;
                _maxIndex = -1;
                _qtys = null;
            }

            /// <summary>
            /// Trims leading and trailing non-positive entries but keeps those in between:
            /// [0,0,3,0,5,0] gives a window of 2 to 4 holding 3, 0, 5. An all non-positive array
            /// gives an empty window.
            /// </summary>
            public MonthlyCustomerSales(int cusNid, int[] qtys)
            {
                CusNid = cusNid;

                bool any = false;
                int firstNonZeroIndex = -1;
                int lastNonZeroIndex = -1;

                for (int i = 0; i < qtys.Length; i++)
                {
                    if (qtys[i] > 0)
                    {
                        if (!any)
                        {
                            firstNonZeroIndex = i;
                            lastNonZeroIndex = i;
                            any = true;
                        }
                        else
                        {
                            lastNonZeroIndex = i;
                        }
                    }
                }

                if (any)
                {
                    var len = lastNonZeroIndex - firstNonZeroIndex + 1;
                    _minIndex = firstNonZeroIndex;
                    _maxIndex = lastNonZeroIndex;
                    _qtys = new double[len];
                    for (int i = 0; i < len; i++)
                    {
                        _qtys[i] = qtys[i + firstNonZeroIndex];
                    }
                }
                else
                {
                    _minIndex = 0;
                    _maxIndex = -1;
                    _qtys = null;
                }
            }

            /// <summary>
            /// qtys is indexed by absolute slot rather than from zero, so it must reach maxIndex.
            /// Only that span is copied, and a maxIndex below minIndex gives an empty window.
            /// </summary>
            public MonthlyCustomerSales(int cusNid, int minIndex, int maxIndex, double[] qtys)
            {
                CusNid = cusNid;
                var len = maxIndex - minIndex + 1;
                if (len > 0)
                {
                    _minIndex = minIndex;
                    _maxIndex = maxIndex;
                    _qtys = new double[len];
                    for (int i = 0; i < len; i++)
                    {
                        _qtys[i] = qtys[i + minIndex];
                    }
                }
                else
                {
                    _minIndex = 0;
                    _maxIndex = -1;
                    _qtys = null;
                }
            }
            /// <summary>
            /// Writes each positive quantity, truncated to an int, then its slot letter, and ends
            /// with the customer id and '!'. Values under 1, such as converted fractions, drop out,
            /// and an empty window returns "" with no customer id.
            /// </summary>
            public string GetBlob()
            {
                if (_qtys == null) return "";
                var sb = new StringBuilder();
                for (int i = _minIndex; i <= _maxIndex; i++)
                {
                    int q = (int)_qtys[i - _minIndex];
                    if (q > 0)
                    {
                        sb.Append(q.ToString());

                        char month;
                        if (i < 24)
                        {
                            month = (char)('a' + i);
                        }
                        else
                        {
                            month = (char)('A' + i - 24);
                        }

                        sb.Append(month);
                    }
                }

                sb.Append(CusNid.ToString());
                sb.Append('!');
                return sb.ToString();
            }
        }
    }
}
