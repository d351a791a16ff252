/*
 * Plain data record of one equipment transfer: the equipment, date, nullable customer or warehouse
 * source and destination, placement, pending and repair flags, and ticket.
 */
using System;

namespace sollevik.VendLib
{
	public class EquipmentTransferEntry
	{
		public int EquipNid { get; set; }
		public DateTime TransferDate { get; set; }
		public int? FromCusNid { get; set; }
		public int? FromWhseNid { get; set; }
		public int? ToCusNid { get; set; }
		public int? ToWhseNid { get; set; }
		public string Placement { get; set; }
		public bool IsPending { get; set; }
		public bool IsRepair { get; set; }
		public int TicketNumber { get; set; }
	}
}
