/*
 * Mutable holder for one survey submission: customer, survey and employee Nids, entry time, status
 * text, results XML and ticket number. Each is a property over its own field with no validation,
 * so strings start null and numbers start at 0.
 */
using System;

#region Disambiguations

using Decimal2 = sollevik.Decimal2;

#endregion

namespace MobileDatabase
	{
	public class MobileSurvey
		{
		#region Private data
		private int cusNid;
		private int surveyNid;
		private int empNid;
		private DateTime entryTime;
		private string status;
		private string resultsXML;
		private int ticketNumber;
		#endregion

		#region public members
		public int CusNid
			{
			get { return this.cusNid; }
			set { this.cusNid = value; }
			}
		public int SurveyNid
			{
			get { return this.surveyNid; }
			set { this.surveyNid = value; }
			}
		public int EmpNid
			{
			get { return this.empNid; }
			set { this.empNid = value; }
			}
		public DateTime EntryTime
			{
			get { return this.entryTime; }
			set { this.entryTime = value; }
			}
		public string Status
			{
			get { return this.status; }
			set { this.status = value; }
			}
		/// <summary>
		/// Held as a plain string; no XML parsing or checking is done here.
		/// </summary>
		public string ResultsXML
			{
			get { return resultsXML; }
			set { resultsXML = value; }
			}
		public int TicketNumber
			{
			get { return this.ticketNumber; }
			set { this.ticketNumber = value; }
			}
		#endregion
		}
	}
