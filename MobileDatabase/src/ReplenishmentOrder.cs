/*
 * Holds a replenishment order with per-item quantities and converts it to and from a single
 * comma-separated text blob. ToBlob writes seven fields, with the quantities joined as key:value
 * pairs. FromBlob splits the blob back into those fields and sums any repeated item keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
	public class ReplenishmentOrder
	{
		public string PONumber { get; set; }
		public int TicketNumber { get; set; }
		public DateTime DeliveryDate { get; set; }
		public int WhseNid { get; set; }
		public int EnteredByEmpNid { get; set; }
		public int TrkNid { get; set; }
		
		public Dictionary<int, int> OrderQuantities { get; set; }

		public void PruneZeroQuantities()
		{
			// The keys are copied to an array first because removing entries from a Dictionary
			// while enumerating it throws.
			int[] zeroQuantitiesToPrune = OrderQuantities.Where(pair => pair.Value == 0).Select(pair => pair.Key).ToArray();

			foreach (int zeroQuantityToPrune in zeroQuantitiesToPrune)
				OrderQuantities.Remove(zeroQuantityToPrune);
		}


		public string ToBlob()
		{
			var quantitiesText = string.Join(";", OrderQuantities.Select(x => string.Format("{0}:{1}", x.Key, x.Value)).ToArray());

			// Ticket 5, PO "A1", warehouse 2, employee 3, truck 4 and quantities {100:6, 200:0}
			// give "5,A1,<date>,2,3,4,100:6;200:0", and zero quantities stay unless pruned first.
			// The date uses the current culture's short format, which DateTime.Parse in FromBlob
			// must read back.
			var blob = string.Format("{0},{1},{2},{3},{4},{5},{6}", TicketNumber, PONumber, DeliveryDate.ToShortDateString(),
				WhseNid, EnteredByEmpNid, TrkNid, quantitiesText);

			return blob;
		}

		public static ReplenishmentOrder FromBlob(string blob)
		{
			string[] pieces = blob.Split(',');

			// A PONumber that contains a comma, or a missing field, changes the piece count and
			// ends up here.
			if (pieces.Length != 7)
				throw new ArgumentException(string.Format("Bad replenishment order blob: {0}", blob));

			var quantitiesPieces = pieces[6].Split(';').Where(text => text.Length > 0);
			var keyValuePairCompatiblePieces = from text in quantitiesPieces select text.Split(':');
			var keyValuePairCompatible = from text in keyValuePairCompatiblePieces select new sollevik.PricingLogic.ItemNidQtyPair(int.Parse(text[0]), int.Parse(text[1]));
			// "100:6;100:4" merges to 100 with quantity 10; an empty quantities field gives an
			// empty dictionary because empty pieces are filtered out.
			var lookupToMergeDuplicates = keyValuePairCompatible.ToLookup(x => x.ItemNid, x => x.Qty);

			var order = new ReplenishmentOrder
				{
					TicketNumber = int.Parse(pieces[0]),
					PONumber = pieces[1],
					DeliveryDate = DateTime.Parse(pieces[2]),
					WhseNid = int.Parse(pieces[3]),
					EnteredByEmpNid = int.Parse(pieces[4]),
					TrkNid = int.Parse(pieces[5]),
					OrderQuantities = lookupToMergeDuplicates.ToDictionary(x => x.Key, x => x.Sum())
				};

			return order;
		}
	}
}
