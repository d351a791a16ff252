/*
 * Holds one promo-code qualification record for a customer and converts arrays of them to and from
 * a text blob. GetBlob writes the six fields in a fixed order, separated by commas, with the three
 * dates formatted as yyyyMMdd, and joins the records with semicolons. GetQualifiedPromos splits on
 * semicolons and passes each piece to GetQualifiedPromo, which reads the fields back by position.
 */
using System;
using System.Linq;
using sollevik.PricingLogic;
using System.Globalization;

namespace sollevik.PricingLogic
{
	public class QualifiedPromo
	{
		public int CusNid { get; set; }
		public int PromoCodeNid { get; set; }
		public ShortDate FromDate { get; set; }
		public ShortDate ThruDate { get; set; }

		public int EntryEmpNid { get; set; }
		public ShortDate EntryDate { get; set; }

		/// <summary>
		/// A zero EntryEmpNid is the only thing that makes a record count as not qualified.
		/// </summary>
		public bool IsQualified { get { return EntryEmpNid != 0; } }

		public static string GetBlob(QualifiedPromo qp)
		{
			return string.Format("{0},{1},{2:yyyyMMdd},{3:yyyyMMdd},{4},{5:yyyyMMdd}", qp.CusNid, qp.PromoCodeNid, qp.FromDate, qp.ThruDate, qp.EntryEmpNid, qp.EntryDate);
		}

		public static string GetBlob(QualifiedPromo[] QualifiedPromos)
		{
			// A null or empty array becomes an empty string, which GetQualifiedPromos turns back
			// into null rather than an empty array.
			if (QualifiedPromos == null || QualifiedPromos.Length == 0) return "";
			string[] x = new string[QualifiedPromos.Length];
			for (int i = 0; i < x.Length; i++)
				x[i] = GetBlob(QualifiedPromos[i]);
			return string.Join(";", x);
		}

		public static QualifiedPromo[] GetQualifiedPromos(string blob)
		{
			if (string.IsNullOrEmpty(blob)) return null;
			string[] plobs = blob.Split(';');
			QualifiedPromo[] ret = new QualifiedPromo[plobs.Length];
			for (int i = 0; i < plobs.Length; i++)
				ret[i] = GetQualifiedPromo(plobs[i]);
			return ret;
		}

		/// <summary>
		/// Expects exactly the field order GetBlob writes, with each date as an integer. Fewer than
		/// six fields throws IndexOutOfRangeException, and a non-numeric field throws
		/// FormatException.
		/// </summary>
		public static QualifiedPromo GetQualifiedPromo(string blob)
		{
			string[] x = blob.Split(',');
			return new QualifiedPromo
			{
				CusNid = int.Parse(x[0], CultureInfo.InvariantCulture),
				PromoCodeNid = int.Parse(x[1], CultureInfo.InvariantCulture),
				FromDate = new ShortDate(int.Parse(x[2], CultureInfo.InvariantCulture)),
				ThruDate = new ShortDate(int.Parse(x[3], CultureInfo.InvariantCulture)),
				EntryEmpNid = int.Parse(x[4], CultureInfo.InvariantCulture),
				EntryDate = new ShortDate(int.Parse(x[5], CultureInfo.InvariantCulture))
			};
		}
	}
}
