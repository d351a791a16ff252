/*
 * Adds an Abbreviation text field read right after the base record fields; a default-constructed
 * record reports an empty string rather than null.
 */
using System;
using Decimal2 = sollevik.Decimal2;
using MobileDatabase.Download;

namespace MobileDatabase
	{
	public class PriceBasisRecord : PlusOptionRecord
		{
		private string abbreviation = "";

		public PriceBasisRecord()
			{
			}

		public string Abbreviation
			{
			get { return abbreviation; }
			}

		internal PriceBasisRecord(FieldScanner rr)
			: base(rr)
			{
			this.abbreviation = rr.FetchField();
			}
		}
	}
