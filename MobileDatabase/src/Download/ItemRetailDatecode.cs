/*
 * Immutable value holding an item's retail date code, quantity, recording date and employee nid,
 * built from separate year, month and day parts.
 */
using System;
using sollevik;

namespace MobileDatabase.Download
{
	public struct ItemRetailDatecode
	{
		/// <summary>
		/// Sentinels that mark a missing date code or a missing quantity.
		/// </summary>
		public static readonly ShortDate NO_RETAILDATECODE = ShortDate.MinValue;
		public const int NO_RETAILDATECODEQTY = -1;

		private int _ItemNid;
		private ShortDate _DateCode;
		private int _Qty;
		private DateTime _RecordedDate;
		private int _EmpNid;

		public int ItemNid { get { return _ItemNid; } }
		public ShortDate DateCode { get { return _DateCode; } }
		public int Qty { get { return _Qty; } }
		public DateTime RecordedDate { get { return _RecordedDate; } }
		public int EmpNid { get { return _EmpNid; } }

        public ItemRetailDatecode(int ItemNid, int datecode_year, int datecode_month, int datecode_day, int Qty, int recordedDate_year, int recordedDate_month, int recordedDate_day, int empNid)
		{
			_ItemNid = ItemNid;
            // The DateTime constructor throws ArgumentOutOfRangeException when the parts do not
            // form a real date, such as month 13 or day 0.
            _DateCode = new ShortDate(new DateTime(datecode_year, datecode_month, datecode_day));
			_Qty = Qty;
            _RecordedDate = new DateTime(recordedDate_year, recordedDate_month, recordedDate_day);
			_EmpNid = empNid;
		}
	}
}
