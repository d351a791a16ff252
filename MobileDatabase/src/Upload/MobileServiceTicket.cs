/*
 * Converts a service ticket to and from a comma-separated blob. ToBlob writes eight fields in a
 * fixed order, and the string constructor reads them back by position, so the two must change
 * together.
 */
using System;
using System.Linq;
using CommonTypes;
using System.Globalization;

namespace MobileDatabase.Upload
{
	public class MobileServiceTicket {
		public int ServiceTicketNumber { get; set; }
		public DateTime EntryTime { get; set; }
		public int CusNid { get; set; }
		public int WhseNid { get; set; }
		public int EquipNid { get; set; }
		public int EmpNid { get; set; }
		public int ComplaintCodeNid { get; set; }
		public string ComplaintNote { get; set; }

		public string ToBlob() {
			// The "O" round-trip time format contains no commas, so the field positions stay
			// fixed.
			return string.Format("{0},{1},{2},{3},{4},{5},{6},{7}",
			                     ServiceTicketNumber,
			                     EntryTime.ToString("O", DateTimeFormatInfo.InvariantInfo),
			                     CusNid,
			                     WhseNid,
			                     EquipNid,
			                     EmpNid,
			                     ComplaintCodeNid,
			                     sollevik.StringHelper.CleanWhiteSpace(ComplaintNote));
		}

		public MobileServiceTicket() {}
		
		public MobileServiceTicket(string blob) {
			string[] parts = blob.Split(',');
			this.ServiceTicketNumber = Int32.Parse(parts[0]);
			this.EntryTime = DateTime.ParseExact(parts[1], "O", DateTimeFormatInfo.InvariantInfo); // Round-trip Date/Time pattern.
			this.CusNid = Int32.Parse(parts[2]);
			this.WhseNid = Int32.Parse(parts[3]);
			this.EquipNid = Int32.Parse(parts[4]);
			this.EmpNid = Int32.Parse(parts[5]);
			this.ComplaintCodeNid = Int32.Parse(parts[6]);
			// The note comes last, so everything after the seventh comma is joined back together.
			// For example, a note "a,b" splits into parts 7 and 8 and becomes "a,b" again.
			this.ComplaintNote = String.Join(",", parts.Skip(7).ToArray());
		}
	}
}
