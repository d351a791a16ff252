using System;
using Decimal = sollevik.Decimal;
using Decimal2 = sollevik.Decimal2;
using Decimal3 = sollevik.Decimal3;
using Decimal4 = sollevik.Decimal4;
using MobileDatabase.Download;
using CompactFramework;
using ConsoleApplication;

namespace MobileDatabase
	{
	/// <summary>
	/// Price basis record that adds an abbreviation to the base record's fields.
	/// </summary>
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
