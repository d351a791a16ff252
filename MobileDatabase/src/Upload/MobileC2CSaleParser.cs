/*
 * Converts C2C sale records to and from a string blob in which each field is tagged with a
 * one-character token, and splits a section of newline-separated blobs into records. FromBlob sets
 * only the fields whose tokens appear, leaving the rest at their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sollevik;

namespace MobileDatabase.Upload
{
	public static class MobileC2CSaleParser
	{
		#region Public methods

		public static MobileC2CSale FromBlob(string blob)
		{
			var record = new MobileC2CSale();
			foreach (var field in TokenBlob.Tokens(blob))
			{
				// Tokens not listed fall through the switch and are ignored.
				switch ((eToken) field.Token)
				{
					case eToken.SellDate:
						record.SellDate = (ShortDate) field.DateOnlyValue;
						break;

					case eToken.FromCusNid:
						record.FromCusNid = field.IntValue;
						break;

					case eToken.ItemNid:
						record.ItemNid = field.IntValue;
						break;

					case eToken.EnteredByEmpNid:
						record.EnteredByEmpNid = field.IntValue;
						break;

					case eToken.EntryTime:
						record.EntryTime = field.DateTimeValue;
						break;
				}
			}

			return record;
		}

		public static string ToBlob(MobileC2CSale record)
		{
			var blob = new TokenBlob();

			blob.AddInt((char) eToken.FromCusNid, record.FromCusNid);
			blob.AddInt((char) eToken.ItemNid, record.ItemNid);
			blob.AddInt((char) eToken.EnteredByEmpNid, record.EnteredByEmpNid);
			blob.AddDateTime((char) eToken.EntryTime, record.EntryTime);
			blob.AddDateOnly((char) eToken.SellDate, (DateTime) record.SellDate);

			return blob.ToString();
		}

		public static IEnumerable<MobileC2CSale> ParseSectionBlob(string sectionBlob)
		{
			// Empty pieces, such as after a trailing newline, are skipped instead of yielding
			// blank records.
			var blobs = sectionBlob.Split('\n');
			return blobs.Where(x => !string.IsNullOrEmpty(x)).Select(x => FromBlob(x));
		}

		#endregion Public methods

		#region AllTokens Enum

		/// <summary>
		/// Each value is the tag character written into blobs, so changing one stops earlier blobs
		/// from parsing that field.
		/// </summary>
		private enum eToken : int
		{
			FromCusNid = 'a',
			ItemNid = 'b',
			EnteredByEmpNid = 'c',
			EntryTime = 'd',
			SellDate = 'e',
		}

		#endregion AllTokens Enum
	}
}
