using System;



#region Disambiguations

using Decimal2 = sollevik.Decimal2;

#endregion

namespace MobileDatabase.Download
	{
	/// <summary>
	/// Brand family record with only the base record's fields.
	/// </summary>
	public class BrandFamily : PlusOptionRecord
		{
		/// <summary>Construction:</summary>
		public BrandFamily()
			{
			}

		/// <summary>Convert record data from downloaded data block:</summary>
		internal BrandFamily(FieldScanner rr)
			: base(rr)
			{
			}
		}
	}
