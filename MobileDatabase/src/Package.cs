/*
 * Builds a package record from a FieldScanner, reading after the base fields a fixed sequence:
 * charges in cents, pack names with units per case, a returned-empty item nid, a cases-per-layer
 * list and a keg-route flag. The reads must follow the downloaded field order.
 */
using System;
using System.Collections.Generic;
using sollevik.PricingLogic;
using System.Linq;

namespace MobileDatabase
{
	public class Package : PlusOptionRecord, CachedPackage
	{
		public Package()
		{
		}

		internal Package(Download.FieldScanner rr) : base(rr)
		{
			_UnitDeliveryCharge = rr.FetchInt();
			_UnitFreight = rr.FetchInt();
			PrimaryPackSingular = rr.FetchNullableString();
			PrimaryPackPlural = rr.FetchNullableString();
			RetailPack1Singular = rr.FetchNullableString();
			RetailPack1Plural = rr.FetchNullableString();
			RetailPack1UnitsPerCase = rr.FetchInt();
			RetailPack2Singular = rr.FetchNullableString();
			RetailPack2Plural = rr.FetchNullableString();
			RetailPack2UnitsPerCase = rr.FetchInt();
			// Zero means no returned-empty item, so ReturnedEmptyItemNid stays null.
			int iReturnEmpties = rr.FetchInt();
			if (iReturnEmpties != 0)
				ReturnedEmptyItemNid = iReturnEmpties;
			string CasesPerLayerList = rr.FetchNullableString();
			if (!String.IsNullOrEmpty(CasesPerLayerList) == true)
			{
				string[] PalSizeCaseQtys = CasesPerLayerList.Split(new char[] { ';' });
				// Pairs "palletSizeNid,cases" separated by ';', e.g. "1,40;2,20" gives {1:40,
				// 2:20}. A malformed pair throws in int.Parse, and a repeated pallet size nid
				// throws in ToDictionary.
				CasesPerLayerByPalletSizeNid = PalSizeCaseQtys.Select(x => x.Split(new char[] { ',' })).ToDictionary(x => int.Parse(x[0]), x => int.Parse(x[1]));
			}
			else //Should never be in this case
				CasesPerLayerByPalletSizeNid = new Dictionary<int, int>();
			PrefersKegDeliveryRoute = rr.FetchBool();
		}


		public int _UnitDeliveryCharge;
		public int _UnitFreight;

		public int PackageNid { get { return base.RecNid; } }
		/// <summary>
		/// Stored as whole cents: 1250 reads as 12.50. The setter truncates, so 1.239 stores 123.
		/// </summary>
		public decimal UnitDeliveryCharge { get { return (decimal)_UnitDeliveryCharge / 100; } private set { _UnitDeliveryCharge = (int)(value * 100); } }
		public decimal UnitFreight { get { return (decimal)_UnitFreight / 100; } private set { _UnitFreight = (int)(value * 100); } }
		public string PrimaryPackSingular { get; private set; }
		public string PrimaryPackPlural { get; private set; }
		public string RetailPack1Singular { get; private set; }
		public string RetailPack1Plural { get; private set; }
		public int RetailPack1UnitsPerCase { get; private set; }
		public string RetailPack2Singular { get; private set; }
		public string RetailPack2Plural { get; private set; }
		public int RetailPack2UnitsPerCase { get; private set; }
		public int? ReturnedEmptyItemNid { get; private set; }
		public bool PrefersKegDeliveryRoute { get; private set; }
		public Dictionary<int, int> CasesPerLayerByPalletSizeNid { get; private set; }
	}
}
