/*
 * Converts a WarehouseAreaCount and its list of count tags to and from a flat TokenBlob string of
 * fields tagged by single characters. ToBlob writes the header fields first. Then, for each count
 * tag, it writes that tag's own fields followed by a CountTag marker. FromBlob stores header
 * fields directly on the result and collects per-tag fields in local variables until a marker
 * arrives; it then builds a CountTag from them and clears the locals. The marker therefore closes
 * each tag, and the header must come before the first marker.
 */
using System;
using CommonTypes;

namespace MobileDatabase.Upload
{
	public static class MobileWarehouseAreaCountParser
	{
		/// <summary>
		/// Tag characters are case-sensitive, so for example 'I' and 'i' are separate fields.
		/// </summary>
		public enum eToken
		{
			TicketNumber = 'Z',
			WhseNid = 'W',
			WarehouseAreaNid = 'A',
			EntryTime = 'T',
			EnteredByNid = 'E',

			AltPackItemNid = 'I',
			AltPackItemNidCount = 'i',
			LargeItemNid = 'L',
			LargeItemNidCount = 'l',

			SmallItemNid = 'S',
			SmallItemNidCount = 's',
			CountedByEmpNid = 'e',
			CountedTime = 't',
			DateCode = 'd',
			StockLocation = 'n',
			CountTag = 'X',
			TagID = 'Y',
		}

		public static string ToBlob(WarehouseAreaCount warehouseAreaCount)
		{
			var blob = new TokenBlob();

			blob.AddInt((char)eToken.TicketNumber, warehouseAreaCount.TicketNumber);
			blob.AddInt((char)eToken.WhseNid, warehouseAreaCount.WhseNid);
			blob.AddInt((char)eToken.WarehouseAreaNid, warehouseAreaCount.WarehouseAreaNid);
			blob.AddDateTime((char)eToken.EntryTime, warehouseAreaCount.EntryTime);
			blob.AddInt((char)eToken.EnteredByNid, warehouseAreaCount.EnteredByNid);

			// Each tag's fields come before its CountTag marker, because FromBlob only turns the
			// collected fields into a tag when it reaches the marker.
			foreach (var countTag in warehouseAreaCount.CountTags)
			{
				blob.AddDateTime((char)eToken.CountedTime, countTag.LastCountDate);
				blob.AddInt((char)eToken.CountedByEmpNid, countTag.CountedByEmpNid);

				// The alt-pack item is sent only together with a count. Without a count, FromBlob
				// builds the tag with item 0 and a null count.
				if (countTag.AltPackItemNidCount != null)
				{
					blob.AddInt((char)eToken.AltPackItemNidCount, countTag.AltPackItemNidCount.Value);
					blob.AddRecNid((char)eToken.AltPackItemNid, countTag.AltPackItemNid);
				}

				// Large and small items are written only when both the item and its count are
				// present, so on reading either both are set or neither is.
				if (countTag.LargeItemNid != null)
					if (countTag.LargeItemNidCount != null)
					{
						blob.AddInt((char)eToken.LargeItemNidCount, countTag.LargeItemNidCount.Value);
						blob.AddRecNid((char)eToken.LargeItemNid, countTag.LargeItemNid.Value);
					}

				if (countTag.SmallItemNid != null)
					if (countTag.SmallItemNidCount != null)
					{
						blob.AddInt((char)eToken.SmallItemNidCount, countTag.SmallItemNidCount.Value);
						blob.AddRecNid((char)eToken.SmallItemNid, countTag.SmallItemNid.Value);
					}

				if (countTag.DateCode != null)
					blob.AddDateTime((char)eToken.DateCode, countTag.DateCode.Value);

				blob.AddString((char)eToken.StockLocation, countTag.StockLocation);
				blob.AddString((char)eToken.TagID, countTag.TagID);
				// Only the tag character ends a count tag; FromBlob never reads the value 1.
				blob.AddInt((char)eToken.CountTag, 1);
			}

			return blob.ToString();
		}

		public static WarehouseAreaCount FromBlob(string blob)
		{
			var warehouseAreaCount = new WarehouseAreaCount();

			// Pending values for the count tag being read, which keep these defaults when their
			// tag is absent. countedTime falls back to the current time, although ToBlob always
			// sends one.
			var altPackItemNid = 0;
			int? altPackItemNidCount = null;
			int? largeItemNid = null;
			int? largeItemNidCount = null;
			int? smallItemNid = null;
			int? smallItemNidCount = null;
			var countedById = 0;
			var countedTime = DateTime.Now;
			DateTime? dateCode = null;
			var stockLocation = "";

			var tagID = "";

			foreach (var field in TokenBlob.Tokens(blob))
			{
				var token = (eToken)field.Token;

				switch (token)
				{
					case eToken.TicketNumber:
						warehouseAreaCount.TicketNumber = field.IntValue;
						break;

					case eToken.WhseNid:
						warehouseAreaCount.WhseNid = field.IntValue;
						break;

					case eToken.WarehouseAreaNid:
						warehouseAreaCount.WarehouseAreaNid = field.IntValue;
						break;

					case eToken.EntryTime:
						warehouseAreaCount.EntryTime = field.DateTimeValue;
						break;

					case eToken.EnteredByNid:
						warehouseAreaCount.EnteredByNid = field.IntValue;
						break;

					case eToken.AltPackItemNid:
						altPackItemNid = field.GetRecNid();
						break;

					case eToken.LargeItemNid:
						largeItemNid = field.GetRecNid();
						break;

					case eToken.SmallItemNid:
						smallItemNid = field.GetRecNid();
						break;

					case eToken.CountedByEmpNid:
						countedById = field.IntValue;
						break;

					case eToken.DateCode:
						dateCode = field.DateTimeValue;
						break;

					case eToken.TagID:
						tagID = field.StringValue;
						break;

					case eToken.CountTag:
						{
							// WhseNid and WarehouseAreaNid are taken from the header as read so
							// far, so those header fields must appear before any marker, as ToBlob
							// writes them.
							var countTag = new CountTag(
									warehouseAreaCount.WhseNid, warehouseAreaCount.WarehouseAreaNid,
									altPackItemNid, altPackItemNidCount,
									countedById, countedTime,
									largeItemNid, largeItemNidCount,
									smallItemNid, smallItemNidCount,
									dateCode, stockLocation, "",
									0, tagID
								);
							warehouseAreaCount.CountTags.Add(countTag);

							// Resetting here stops a field that is missing from the next tag from
							// carrying over from this one.
							tagID = "";
							stockLocation = "";
							altPackItemNid = 0;
							altPackItemNidCount = null;
							largeItemNid = null;
							largeItemNidCount = null;
							smallItemNid = null;
							smallItemNidCount = null;
							dateCode = null;
							countedById = 0;
							countedTime = DateTime.Now;
						}
						break;

					case eToken.AltPackItemNidCount:
						altPackItemNidCount = field.IntValue;
						break;

					case eToken.LargeItemNidCount:
						largeItemNidCount = field.IntValue;
						break;

					case eToken.SmallItemNidCount:
						smallItemNidCount = field.IntValue;
						break;

					case eToken.CountedTime:
						countedTime = field.DateTimeValue;
						break;

					case eToken.StockLocation:
						stockLocation = field.StringValue;
						break;
				}
			}

			// Any fields after the last marker are dropped without a tag being built.
			return warehouseAreaCount;
		}
	}

}
