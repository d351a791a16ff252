/*
 * Holds a public Entries array and a nested entry type for one equipment transfer, whose from and
 * to sides are nullable customer or warehouse Nids settable only within the entry.
 */
using System;


namespace MobileDatabase.Download
	{
	public class EquipmentTransferHistory
		{
		public EquipmentTransferHistory[] Entries;

		public class EquipmentTransferEntry
			{
			public int EquipNid { get; private set; }
			public DateTime TransferDate { get; private set; }
			public int? FromCusNid { get; private set; } // nullable
			public int? FromWhseNid { get; private set; } // nullable
			public int? ToCusNid { get; private set; }	 // nullable
			public int? ToWhseNid { get; private set; }  // nullable
			public string Placement { get; private set; }
			}
		}
	}
