/*
 * Keeps one truck inspection as a read-only history entry: inspector, time, truck and trailer,
 * odometer and temperature readings, condition text, comment, signatures and the set of inspection
 * items marked defective. All values come in through the full constructor; the second constructor
 * feeds it the matching properties of an Upload.TruckInspection. HasNoDefects, DefectCount and
 * HasDefect all answer from that one defect set, and SignatureVectors is the only value that can
 * be replaced afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase.Download
{
	public class TruckInspectionHist
	{
		/// <summary>
		/// Stores and returns the array reference itself, so holders of this object and the caller
		/// share the same array.
		/// </summary>
		public sollevik.SignatureVector[] SignatureVectors { get { return this.signatureVectors; } set { this.signatureVectors = value; } }

		private int tiInspectionNid;
		public int TIInspectionNid { get { return this.tiInspectionNid; } }
		
		private DateTime inspectionTime;
		public DateTime InspectionTime { get { return this.inspectionTime; } }

		private int inspectorEmpNid;
		public int InspectorEmpNid { get { return this.inspectorEmpNid; } }
		
		private int truckNid;
		public int TruckNid { get { return this.truckNid; } }
		
		private int odoReading;
		public int OdometerReading { get { return this.odoReading; } }
		
		private string truckCondition;
		public string TruckCondition { get { return this.truckCondition; } }
		
		private string comment;
		public string Comment { get { return this.comment; } }
		
		private bool isDriverInsp;
		public bool IsDriverInsp { get { return this.isDriverInsp; } }

		private bool isMechanicInsp;
		public bool IsMechanicInsp { get { return this.isMechanicInsp; } }

		/// <summary>
		/// Depends only on the defect set, not on TruckCondition or Comment; an inspection with no
		/// defect IDs counts as defect-free.
		/// </summary>
		public bool HasNoDefects { get { return this.DefectTiItemNids.Count == 0; } }

		private decimal tempReading;
		public decimal TemperatureReading { get { return this.tempReading; } }

		private string truckNumber;
		public string TruckNumber { get { return this.truckNumber; } }

		private string trailerNumber;
		public string TrailerNumber { get { return this.trailerNumber; } }

		private sollevik.HashSet<int> _defectTiItemNids;
		public sollevik.HashSet<int> DefectTiItemNids { get { return this._defectTiItemNids; } }

		public int DefectCount { get { return this._defectTiItemNids.Count; } }

		public bool HasDefect(int tiItemNid) { return this._defectTiItemNids.Contains(tiItemNid); }
		

		private sollevik.SignatureVector[] signatureVectors;

		public TruckInspectionHist() { }

		public TruckInspectionHist(int inspNid, 
			DateTime inspTime, 
			int inspEmpNid,
			int truckNid,
			int odoReading,
			string truckCond,
			string comment,
			bool isDriver,
			bool isMechanic,
			IEnumerable<int> defectTiItemNids, 			
			sollevik.SignatureVector[] signatureVectors,
			decimal temperatureReading,
			string truckNumber,
			string trailerNumber)
		{
			this.tiInspectionNid = inspNid;
			this.inspectionTime = inspTime;
			this.inspectorEmpNid = inspEmpNid;
			this.truckNid = truckNid;
			this.odoReading = odoReading;
			this.truckCondition = truckCond;
			this.comment = comment;
			this.isDriverInsp = isDriver;
			this.isMechanicInsp = isMechanic;
			this.tempReading = temperatureReading;
			// The incoming IDs go into a sollevik.HashSet that backs all three defect queries.
			this._defectTiItemNids = new sollevik.HashSet<int>(defectTiItemNids);
			this.SignatureVectors = signatureVectors;
			this.truckNumber = truckNumber;
			this.trailerNumber = trailerNumber;
		}


		/// <summary>
		/// Arguments are positional, so their order must track the full constructor's parameters;
		/// truckNumber and trailerNumber are both strings and would swap without any error.
		/// </summary>
		public TruckInspectionHist(Upload.TruckInspection insp) 
			: this(insp.TIInspectionNid, insp.InspectionTime, insp.InspectorEmpNid, insp.TruckNid,
			insp.OdometerReading, insp.TruckCondition, insp.Comment, insp.IsDriverInsp, insp.IsMechanicInsp,
			insp.DefectTiItemNids, insp.SignatureVectors, insp.TemperatureReading, insp.TruckNumber, insp.TrailerNumber)
		{
		}
	}
}
