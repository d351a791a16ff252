/*
 * Converts a MobileVisit to and from a TokenBlob string in which each field is tagged by one
 * character from eToken. ToBlob writes all six fields. FromBlob reads them back by tag, so the
 * order of fields in the string does not matter.
 */
using CommonTypes;

namespace MobileDatabase.Upload
{
	public static class MobileVisitParser
	{
		/// <summary>
		/// These tag characters are part of the string format, so both sides of the exchange must
		/// use the same ones.
		/// </summary>
		private enum eToken
		{
			VisitNumber				= 'a',
			CusNid					= 'b',
			VisitEmpNid				= 'c',
			EntryTime				= 'd',
			VisitDescription		= 'e',
			NonServiceReasonNid		= 'f',
		}

		public static MobileVisit FromBlob(string blob)
		{
			var visit = new MobileVisit();
			foreach (var field in TokenBlob.Tokens(blob))
			{
				var token = (eToken)field.Token;
				// Tags not listed here have no default case and are skipped. If a tag repeats, the
				// later value overwrites the earlier one.
				switch (token)
				{
					case eToken.VisitNumber:
						visit.VisitNumber = field.IntValue;
						break;
					case eToken.CusNid:
						visit.CusNid = field.GetRecNid();
						break;
					case eToken.VisitEmpNid:
						visit.VisitEmpNid = field.GetRecNid();
						break;
					case eToken.NonServiceReasonNid:
						visit.NonServiceReasonNid = field.GetRecNid();
						break;
					case eToken.EntryTime:
						visit.EntryTime = field.DateTimeValue;
						break;
					case eToken.VisitDescription:
						visit.VisitDescription = field.StringValue;
						break;
				}
			}
			// A string with no description tag leaves the property null, so it is set to an empty
			// string instead.
			if (visit.VisitDescription == null)
				visit.VisitDescription = "";
			return visit;
		}

		public static string ToBlob(MobileVisit pocketVisit)
		{
			var blob = new TokenBlob();

			blob.AddInt((char)eToken.VisitNumber, pocketVisit.VisitNumber);
			blob.AddRecNid((char)eToken.CusNid, pocketVisit.CusNid);
			blob.AddRecNid((char)eToken.VisitEmpNid, pocketVisit.VisitEmpNid);
			blob.AddRecNid((char)eToken.NonServiceReasonNid, pocketVisit.NonServiceReasonNid);
			blob.AddDateTime((char)eToken.EntryTime, pocketVisit.EntryTime);
			blob.AddString((char)eToken.VisitDescription, pocketVisit.VisitDescription);

			return blob.ToString();
		}

	}
}
