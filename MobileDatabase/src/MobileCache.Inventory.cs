/*
 * Represents a scanned inventory tag and converts it to and from a token blob. ToBlob writes each
 * property under a single-character token, and the string constructor reads the tokens back
 * through eToken, so the characters in ToBlob and in eToken must stay the same. The warehouse,
 * area and pack family nids are always written, while the nullable values and the stock location
 * are written only when set. Values that were not written stay null or at their defaults when read
 * back.
 */
using System;
using System.Linq;
using sollevik;
using MobileDatabase.Download;
using MobileDatabase.Upload;


namespace MobileDatabase
{
	namespace Download
	{
		public class InventoryTag
		{
			public string TagId { get; set; }
			public int WhseNid { get; set; }
			public int WarehouseAreaNid { get; set; }
			public DateTime? DateCode { get; set; }
			public int AltPackFamilyNid { get; set; }
			public int? PrimaryPackCount { get; set; }
			public int? LargestPackCount { get; set; }
			public int? SmallestPackCount { get; set; }
			public int? PrimaryPackNid { get; set; }
			public int? LargestPackNid { get; set; }
			public int? SmallestPackNid { get; set; }
			public string StockLocation { get; set; }
			
			public bool HasLargestPackCount
			{
				get { return LargestPackCount != null; }
			}

			public bool HasPrimaryPackCount
			{
				get { return PrimaryPackCount != null; }
			}

			public bool HasSmallestPackCount
			{
				get { return SmallestPackCount != null; }
			}

			public bool IsDateCoded
			{
				get { return DateCode != null; }
			}

			public static bool IsInventoryTag(string text)
			{
				// Matches only text that begins with the prefix and its trailing space; StartsWith
				// with a string argument compares using the current culture.
				return text != null && text.StartsWith("CTAG ");
			}
			public string ToBlob()
			{
				TokenBlob b = new TokenBlob();
				b.AddString('a', TagId);
                b.AddInt('d', WhseNid);
				b.AddInt('x', WarehouseAreaNid);


				b.AddInt('g', AltPackFamilyNid);
				if (DateCode != null)
				{
					var startDate = new DateTime(2000, 1, 1);
					var deltaDate = DateCode.Value - startDate;
					
					// A date before the base date would give a negative day count, so it is
					// clamped to 0 and reads back as the base date. TimeSpan.Days drops any time
					// of day, so a date three days and six hours after the base is written as 3.
					int deltaDays = Math.Max(deltaDate.Days, 0);
					b.AddInt('f', deltaDays);
				}
				if (PrimaryPackCount != null)
					b.AddInt('h', PrimaryPackCount.Value);
				if (LargestPackCount != null)
					b.AddInt('i', LargestPackCount.Value);
				if (SmallestPackCount != null)
					b.AddInt('j', SmallestPackCount.Value);
				if (PrimaryPackNid != null)
					b.AddInt('k', PrimaryPackNid.Value);
				if (LargestPackNid != null)
					b.AddInt('l', LargestPackNid.Value);
				if (SmallestPackNid != null)
					b.AddInt('m', SmallestPackNid.Value);
				if (!string.IsNullOrEmpty(StockLocation))
					b.AddString('n', StockLocation);

				return b.ToString();
			}

			public static bool DoesBlobMatchTag(string inventoryTagBlob, string cTag)
			{
				// The loop returns on its first pass, so only the first field yielded is compared,
				// and a blob that yields none gives false. The comparison is case-sensitive.
				foreach (var field in TokenBlob.Tokens(inventoryTagBlob, 'a'))
				{
					return field.StringValue.Equals(cTag);
				}
				return false;
			}


			private enum eToken
			{
				TagId = 'a',
				WhseNid = 'd',
				WarehouseAreaNid = 'x',

				DateCode = 'f',	// number of days since 1/1/2000
				AltPackFamilyNid = 'g',
				PrimaryPackCount = 'h',
				LargestPackCount = 'i',
				SmallestPackCount = 'j',
				PrimaryPackNid = 'k',
				LargestPackNid = 'l',
				SmallestPackNid = 'm',
				StockLocation = 'n',
			}

			public InventoryTag() {}
			public InventoryTag(string tagBlob)
			{
				// Tokens not listed in the switch are skipped, and a repeated token overwrites the
				// earlier value.
				foreach(var field in TokenBlob.Tokens(tagBlob, null))
				{
					switch ((eToken)field.Token)
					{
					case eToken.AltPackFamilyNid: AltPackFamilyNid = field.IntValue; break;
					case eToken.DateCode:
						int daysSince2000 = field.IntValue;
						// Adding the stored day count to the base date restores the date at
						// midnight, the inverse of the encoding in ToBlob.
						DateCode = new DateTime(2000, 1, 1).AddDays(daysSince2000);
						break;
					case eToken.LargestPackCount: LargestPackCount = field.IntValue; break;
					case eToken.LargestPackNid: LargestPackNid = field.IntValue; break;
					case eToken.PrimaryPackCount: PrimaryPackCount = field.IntValue; break;
					case eToken.PrimaryPackNid: PrimaryPackNid = field.IntValue; break;
					case eToken.SmallestPackCount: SmallestPackCount = field.IntValue; break;
					case eToken.SmallestPackNid: SmallestPackNid = field.IntValue; break;
					case eToken.StockLocation: StockLocation = field.StringValue; break;
					case eToken.TagId: TagId = field.StringValue; break;
					case eToken.WhseNid: WhseNid = field.IntValue; break;
					case eToken.WarehouseAreaNid: WarehouseAreaNid = field.IntValue; break;
					}
				}
			}
		}
	}
}
