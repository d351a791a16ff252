/*
 * A plain data holder for one survey instance: the survey nid, the entering employee and entry
 * date, start and stop times, and the host record's name and nid.
 */
using System;
using sollevik;

namespace MobileDatabase
{
    public class UxSurveyInstance
    {
		

		#region Auto-generated code, do not touch
		public int UxSurveyNid { get; set; }
		public int EntryEmpNid { get; set; }
		public DateTime EntryDate { get; set; }
		public DateTime StartTime { get; set; }
		public DateTime StopTime { get; set; }
		public string HostRecordName { get; set; }
		public int HostRecNid { get; set; }


		public UxSurveyInstance()
		{
		}

		/// <summary>
		/// The parameters share the property names, so each assignment needs this. to reach the
		/// property instead of the parameter.
		/// </summary>
		public UxSurveyInstance(
			int UxSurveyNid, int EntryEmpNid, DateTime EntryDate, DateTime StartTime, DateTime StopTime, string HostRecordName, int HostRecNid)
		{
			this.UxSurveyNid = UxSurveyNid;
			this.EntryEmpNid = EntryEmpNid;
			this.EntryDate = EntryDate;
			this.StartTime = StartTime;
			this.StopTime = StopTime;
			this.HostRecordName = HostRecordName;
			this.HostRecNid = HostRecNid;
		}



		#endregion

	}
}
