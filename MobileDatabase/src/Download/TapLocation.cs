/*
 * Reads a customer Nid, a survey employee Nid and a nullable survey time, in that order, after the
 * base record fields.
 */
using System;

#region Disambiguations

using Decimal2 = sollevik.Decimal2;

#endregion

namespace MobileDatabase.Download {
	public class TapLocation : PlusOptionRecord
		{
		#region Properties

		public int CusNid { get; private set; }
		public int MostRecentSurveyEmpNid { get; private set; }
		public DateTime? MostRecentSurveyEntryTime { get; private set; }

		#endregion

		#region Construction/Destruction

		public TapLocation()
			{
			}
		internal TapLocation(FieldScanner rr)
			: base(rr)
			{
			this.CusNid = rr.FetchInt();
			this.MostRecentSurveyEmpNid = rr.FetchInt();
			this.MostRecentSurveyEntryTime = rr.FetchNullableDateTime();

			// A minimum DateTime is treated like a missing time, so callers only ever see null for
			// an absent survey time.
			if (this.MostRecentSurveyEntryTime == DateTime.MinValue)
				this.MostRecentSurveyEntryTime = null;
			}

		#endregion

		}}
