using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using MobileDatabase.Download;
using sollevik;


namespace MobileDatabase
{
	public partial class MobileDownload
	{
		#region ItemRecord fetching
		/// <summary>
		/// Method to query-out and obtain an item's <see cref="ItemRecord"/> given its RecNid.
		/// </summary>
		/// <param name="RecNid">Item record ID to query</param>
		/// <returns>Queried item</returns>
		public ItemRecord ItemRecord(int RecNid)
		{
			// RecNid 0 maps to the zero item record instead of a lookup.
			if (RecNid == 0)
				return ZeroItemRecord;

			try
			{
				// A missing id may come back as null or throw. Both cases are turned into
				// NidNotDownloadedException by the catch below.
				ItemRecord result = ItemsByItemNid[RecNid];

				if (result == null)
					throw new Exception();

				return result;
			}
			catch
			{
				throw new NidNotDownloadedException(typeof(ItemRecord), RecNid);
			}
		}


		/// <summary>
		/// Method to query-out and obtain an item's <see cref="ItemRecord"/> given its record key.
		/// </summary>
		/// <param name="RecKey">Item record key to query</param>
		/// <returns>Queried item</returns>
		public ItemRecord ItemRecord(string RecKey)
		{
			return FindRecord(AllItemRecords, RecKey);
		}
		/// <summary>
		/// For callers who need to enumerate items, it's better for speed to enumerate over the internal list, AllItemRecordsSorted.
		/// But API callers like to use AllItemRecords()
		/// </summary>
		public IEnumerable<ItemRecord> AllItemRecords { get { return _AllItemRecordsSorted; } }

		/// <summary>
		/// Built once and cached. With no presell product set (id 0), or a set that is missing or
		/// has no AltPackFamilyNidSet, every sorted item is returned. Otherwise only items whose
		/// AltPackFamilyNid is in the set are kept, in sorted order.
		/// </summary>
		public IEnumerable<ItemRecord> AllItemRecordsLimitedToHandheldPreseller
		{
			get
			{
				if (_lazyAllItemRecordsLimitedToHandheldPreseller == null)
				{
					int presellProductSetNid = HandheldRecord.PresellProductSetNid;
					if (presellProductSetNid == 0)
						_lazyAllItemRecordsLimitedToHandheldPreseller = _AllItemRecordsSorted;
					else
					{
						ProductSet productSet = ProductSet(presellProductSetNid);
						if (productSet == null || productSet.AltPackFamilyNidSet == null)
							_lazyAllItemRecordsLimitedToHandheldPreseller = _AllItemRecordsSorted;
						else
							_lazyAllItemRecordsLimitedToHandheldPreseller = new RecNidArray<ItemRecord>(_AllItemRecordsSorted.Where(x => productSet.AltPackFamilyNidSet.Contains(x.AltPackFamilyNid)));
					}
				}
				return _lazyAllItemRecordsLimitedToHandheldPreseller;
			}
		}

		// HandheldPresellerMaySellBeer and Wine
		// These dev controls can limit a preseller's ability to see beer or wine in the presell product set
		/// <summary>
		/// Each flag is computed once from the preseller-limited items and then cached. If the
		/// product set has no beer items, this is false.
		/// </summary>
		public bool HandheldPresellerMaySellBeer { get { return (_lazyHandheldPresellerMaySellBeer ?? (_lazyHandheldPresellerMaySellBeer = AllItemRecordsLimitedToHandheldPreseller.Any(item => item.IsBeerOrCraftBeer))).Value; } }
		public bool HandheldPresellerMaySellWine { get { return (_lazyHandheldPresellerMaySellWine ?? (_lazyHandheldPresellerMaySellWine = AllItemRecordsLimitedToHandheldPreseller.Any(item => item.IsWine))).Value; } }





		/// <summary>
		/// ItemNid index so both receiver and seller don't have to check every item twice.
		/// Used to detect item NIDs that should exist in sell-thru items.
		/// </summary>
		internal RecNidArray<ItemRecord> ItemsByItemNid { get; private set; }


		/// <summary>
		/// Check whether an itemNid is a valid item record, in case the item has been deleted.
		/// </summary>
		/// <param name="ItemNid"></param>
		/// <returns></returns>
		public bool IsValidItemNid(int ItemNid)
		{
			// An ItemNid of 0 or below is never valid, even though ItemRecord(0) returns the zero
			// record.
			return ItemNid > 0 && ItemsByItemNid.Contains(ItemNid);
		}

		#endregion ItemRecord fetching


		public bool IsValidCusNid(int CusNid)
		{
			// No zero check is made here, so IsValidCusNid(0) is false unless a customer with
			// RecNid 0 was downloaded.
			return CustomersByCusNid.ContainsKey(CusNid);
		}


		#region Customer variants

		public Customer Customer(string RecKey)
		{
			return FindRecord(AllCustomers, RecKey);
		}

		public Customer[] AllCustomers { get; private set; }


		/// <summary>
		/// CusNids index so both receiver and seller don't have to check every customer at every site twice.
		/// </summary>
		System.Collections.Generic.Dictionary<int, Customer> CustomersByCusNid { get { return _lazyCustomersByCusNid ?? (_lazyCustomersByCusNid = AllCustomers.ToDictionary(x => x.RecNid)); } }


		/// <summary>
		/// Method to query-out and obtain an customer's <see cref="Customer"/> given its RecNid.
		/// </summary>
		/// <param name="RecNid">Customer record ID to query</param>
		/// <returns>Queried customer</returns>
		public Customer Customer(int RecNid)
		{
			// RecNid 0 maps to the zero customer. Any other unknown id throws
			// NidNotDownloadedException.
			if (RecNid == 0)
				return ZeroCustomer;

			try
			{
				return CustomersByCusNid[RecNid];
			}
			catch
			{
				throw new NidNotDownloadedException(typeof(Customer), RecNid);
			}
		}

		#endregion Customer variants
		#region TapHandle variants



		/// <summary>
		/// There's just one, and it's per database in version 2.0.
		/// </summary>
		public MobileDatabase.Download.TapHandles TapHandlesLocations { get; private set; }

		#endregion TapHandle variants
		#region WBTGByMenu variants



		/// <summary>
		/// There's just one, and it's per database in version 2.0.
		/// </summary>
		public MobileDatabase.Download.WBTGByMenu WBTGByMenus { get; private set; }

		#endregion WBTGByMenu variants
		#region InventoryTags variants



		/// <summary>
		/// There's just one, and it's per database in version 2.0.
		/// </summary>
		public MobileDatabase.Download.InventoryTags Tags { get; private set; }

		#endregion InventoryTags variants
		#region HandheldRecord variants

		/// <summary>
		/// In this program, there's just one. We use "all" in case we someday support a list.
		/// </summary>
		public HandheldRecord HandheldRecord { get { return AllHandheldRecords[0]; } }

		public HandheldRecord[] AllHandheldRecords { get; private set; }

		/// <summary>
		/// Caches the result for the life of this object. The cache is never cleared here, so later
		/// changes to customers or events are not seen.
		/// </summary>
		public int[] GetMinionEmpNids()
		{
			if (_lazyMinionEmpNids != null)
				return _lazyMinionEmpNids;

			// Starts from the handheld's fixed ReportsToEmpNids list. If that list is empty, the
			// empty array is cached and returned, and the customer scan below is skipped.
			_lazyMinionEmpNids = HandheldRecord.ReportsToEmpNids.ToArray();

			// The handheld ReportsToEmpNids hold the cached, fixed list of employees this user are allowed to view/edit.  So they should aready be minions by definition.
			if (_lazyMinionEmpNids.Any())
			{
				// The list is narrowed to employees who actually appear in this download. That
				// means salespeople assigned to customers (ids above 0 only) and owners of
				// Fetch-task customer events. An employee in ReportsToEmpNids who appears in
				// neither is dropped.
				var customerSlsEmpNids  = AllCustomers.Select(x => x.SlsEmpNid).Where(x => x > 0).Distinct().ToArray();
				var eventOwnerEmpNids   =  AllCustomers.SelectMany(x => x.GetEvents(this).CustomerEvents).Where(x => x.Task == eTask.Fetch).Select(x => x.EmpNid).Distinct().ToArray();

				// The filter runs against ReportsToEmpNids, so the result can only shrink the
				// allowed list and never add to it. For example, if ReportsTo is {5,7,9} and the
				// customers show {5,9,12}, the result is {5,9}.
				_lazyMinionEmpNids = customerSlsEmpNids.Concat(eventOwnerEmpNids).Distinct().Where(x => HandheldRecord.ReportsToEmpNids.Contains(x)).ToArray();
			}

			return _lazyMinionEmpNids;
		}
		#endregion HandheldRecord variants

		#region AuthorizedItemList variants

		public AuthorizedItemList AuthorizedItemList(int RecNid)
		{
			return FindRecord(ZeroAuthorizedItemList, AllAuthorizedItemLists, RecNid);
		}
		public AuthorizedItemList AuthorizedItemList(string RecKey)
		{
			return FindRecord(AllAuthorizedItemLists, RecKey);
		}
		public AuthorizedItemList[] AllAuthorizedItemLists { get; private set; }

		#endregion AuthorizedItemList variants


		#region BrandFamily variants

		public BrandFamily BrandFamily(int RecNid)
		{
			return FindRecord(ZeroBrandFamily, AllBrandFamilys, RecNid);
		}
		public BrandFamily BrandFamily(string RecKey)
		{
			return FindRecord(AllBrandFamilys, RecKey);
		}
		public BrandFamily[] AllBrandFamilys { get; private set; }

		#endregion BrandFamily variants


		#region ContactRecord variants

		public ContactRecord ContactRecord(int RecNid)
		{
			return FindRecord(ZeroContactRecord, AllContactRecords, RecNid);
		}
		public ContactRecord ContactRecord(string RecKey)
		{
			return FindRecord(AllContactRecords, RecKey);
		}
		public ContactRecord[] AllContactRecords { get; private set; }

		#endregion ContactRecord variants


		#region CusLostReason variants

		public CusLostReason CusLostReason(int RecNid)
		{
			return FindRecord(ZeroCusLostReason, AllCusLostReasons, RecNid);
		}
		public CusLostReason CusLostReason(string RecKey)
		{
			return FindRecord(AllCusLostReasons, RecKey);
		}
		public CusLostReason[] AllCusLostReasons { get; private set; }

		#endregion CusLostReason variants

		#region DeliveryCharge variants

		public DeliveryCharge DeliveryCharge(int RecNid)
		{
			return FindRecord(ZeroDeliveryCharge, AllDeliveryCharges, RecNid);
		}
		public DeliveryCharge DeliveryCharge(string RecKey)
		{
			return FindRecord(AllDeliveryCharges, RecKey);
		}
		public DeliveryCharge[] AllDeliveryCharges { get; private set; }

		#endregion DeliveryCharge variants
		#region DownloadedDeliveryRecord variants

		public DownloadedDeliveryRecord DownloadedDeliveryRecord(int RecNid)
		{
			return FindRecord(ZeroDownloadedDeliveryRecord, AllDownloadedDeliveryRecords, RecNid);
		}
		public DownloadedDeliveryRecord DownloadedDeliveryRecord(string RecKey)
		{
			return FindRecord(AllDownloadedDeliveryRecords, RecKey);
		}
		public DownloadedDeliveryRecord[] AllDownloadedDeliveryRecords { get; private set; }

		#endregion DownloadedDeliveryRecord variants
		#region DownloadedOrderToPick variants

		public DownloadedOrderToPick DownloadedOrderToPick(int RecNid)
		{
			return FindRecord(ZeroDownloadedOrderToPick, AllDownloadedOrderToPicks, RecNid);
		}
		public DownloadedOrderToPick DownloadedOrderToPick(string RecKey)
		{
			return FindRecord(AllDownloadedOrderToPicks, RecKey);
		}
		public DownloadedOrderToPick[] AllDownloadedOrderToPicks { get; private set; }

		#endregion DownloadedOrderToPick variants
		#region DropPoint variants

		public DropPoint DropPoint(int RecNid)
		{
			return FindRecord(ZeroDropPoint, AllDropPoints, RecNid);
		}
		public DropPoint DropPoint(string RecKey)
		{
			return FindRecord(AllDropPoints, RecKey);
		}
		public DropPoint[] AllDropPoints { get; private set; }

		#endregion DropPoint variants

		#region Equipment variants

		public Equipment[] AllEquipment { get; private set; }
		public Equipment EquipmentRecord(int RecNid)
		{
			return FindRecord(ZeroEquipment, AllEquipment, RecNid);
		}
		public Equipment EquipmentRecord(string RecKey)
		{
			return FindRecord(AllEquipment, RecKey);
		}

		#endregion Equipment variants
		#region EquipmentModel variants

		public EquipmentModel[] AllEquipmentModels { get; private set; }
		public EquipmentModel EquipmentModel(int RecNid)
		{
			return FindRecord(ZeroEquipmentModel, AllEquipmentModels, RecNid);
		}
		public EquipmentModel EquipmentModel(string RecKey)
		{
			return FindRecord(AllEquipmentModels, RecKey);
		}

		#endregion EquipmentModel variants
		#region EquipmentType variants

		public EquipmentType[] AllEquipmentTypes { get; private set; }
		public EquipmentType EquipmentType(int RecNid)
		{
			return FindRecord(ZeroEquipmentType, AllEquipmentTypes, RecNid);
		}
		public EquipmentType EquipmentType(string RecKey)
		{
			return FindRecord(AllEquipmentTypes, RecKey);
		}

		#endregion EquipmentType variants


		#region VendPlanogramRecord variants

		public VendPlanogramRecord[] AllVendPlanogramRecords { get; private set; }
		public VendPlanogramRecord VendPlanogramRecord(int RecNid)
		{
			return FindRecord(ZeroVendPlanogramRecord, AllVendPlanogramRecords, RecNid);
		}
		public VendPlanogramRecord VendPlanogramRecord(string RecKey)
		{
			return FindRecord(AllVendPlanogramRecords, RecKey);
		}

		#endregion VendPlanogramRecord variants
		#region GeographicArea variants

		public GeographicArea GeographicArea(int RecNid)
		{
			return FindRecord(ZeroGeographicArea, AllGeographicAreas, RecNid);
		}
		public GeographicArea GeographicArea(string RecKey)
		{
			return FindRecord(AllGeographicAreas, RecKey);
		}
		public GeographicArea[] AllGeographicAreas { get; private set; }

		#endregion GeographicArea variants

		#region Unique variants

		public Company Company(int RecNid)
		{
			return FindRecord(ZeroCompany, AllCompanies, RecNid);
		}
		public Company Company(string RecKey)
		{
			return FindRecord(AllCompanies, RecKey);
		}
		public Company[] AllCompanies { get; private set; }


		#endregion
		#region InvoiceLogo variants

		public InvoiceLogo InvoiceLogo(int RecNid)
		{
			return FindRecord(ZeroInvoiceLogo, AllInvoiceLogos, RecNid);
		}
		public InvoiceLogo InvoiceLogo(string RecKey)
		{
			return FindRecord(AllInvoiceLogos, RecKey);
		}
		public InvoiceLogo[] AllInvoiceLogos { get; private set; }

		#endregion InvoiceLogo variants
		#region ItemWriteoffReason variants

		public ItemWriteoffReason ItemWriteoffReason(int RecNid)
		{
			return FindRecord(ZeroItemWriteoffReason, AllItemWriteoffReasons, RecNid);
		}
		public ItemWriteoffReason ItemWriteoffReason(string RecKey)
		{
			return FindRecord(AllItemWriteoffReasons, RecKey);
		}
		public ItemWriteoffReason[] AllItemWriteoffReasons { get; private set; }

		#endregion ItemWriteoffReason variants
		#region Manufacturer variants

		public Manufacturer[] AllManufacturers { get; private set; }
		public Manufacturer Manufacturer(int RecNid)
		{
			return FindRecord(ZeroManufacturer, AllManufacturers, RecNid);
		}
		public Manufacturer Manufacturer(string RecKey)
		{
			return FindRecord(AllManufacturers, RecKey);
		}

		#endregion Manufacturer variants
		#region MinimumOrderQty variants

		public MinimumOrderQty[] AllMinimumOrderQtys { get; private set; }
		/// <summary>
		/// Only a key lookup is offered, and it returns null when the key isn't found.
		/// </summary>
		public MinimumOrderQty MinimumOrderQty(string RecKey)
		{
			return FindRecord(AllMinimumOrderQtys, RecKey);
		}

		#endregion MinimumOrderQty variants
		#region MboGoal variants

		public MboGoal MboGoal(int RecNid)
		{
			return FindRecord(ZeroMboGoal, AllMboGoals, RecNid);
		}
		public MboGoal MboGoal(string RecKey)
		{
			return FindRecord(AllMboGoals, RecKey);
		}
		public MboGoal[] AllMboGoals { get; private set; }

		#endregion MboGoal variants
		#region MboIncentiveProgram variants

		public MboIncentiveProgram MboIncentiveProgram(int RecNid)
		{
			return FindRecord(ZeroMboIncentiveProgram, AllMboIncentivePrograms, RecNid);
		}
		public MboIncentiveProgram MboIncentiveProgram(string RecKey)
		{
			return FindRecord(AllMboIncentivePrograms, RecKey);
		}
		public MboIncentiveProgram[] AllMboIncentivePrograms { get; private set; }

		#endregion MboIncentiveProgram variants
		#region NonServiceReason variants

		public NonServiceReason NonServiceReason(int RecNid)
		{
			return FindRecord(ZeroNonServiceReason, AllNonServiceReasons, RecNid);
		}
		public NonServiceReason NonServiceReason(string RecKey)
		{
			return FindRecord(AllNonServiceReasons, RecKey);
		}
		public NonServiceReason[] AllNonServiceReasons { get; private set; }

		#endregion NonServiceReason variants
		#region Objective variants

		public Objective Objective(int RecNid)
		{
			return FindRecord(ZeroObjective, AllObjectives, RecNid);
		}
		public Objective Objective(string RecKey)
		{
			return FindRecord(AllObjectives, RecKey);
		}
		public Objective[] AllObjectives { get; private set; }

		#endregion Objective variants
		#region ObjectiveType variants

		public ObjectiveType ObjectiveType(int RecNid)
		{
			return FindRecord(ZeroObjectiveType, AllObjectiveTypes, RecNid);
		}
		public ObjectiveType ObjectiveType(string RecKey)
		{
			return FindRecord(AllObjectiveTypes, RecKey);
		}
		public ObjectiveType[] AllObjectiveTypes { get; private set; }

		#endregion ObjectiveType variants
		#region ActionItem variants

		public ActionItem[] AllActionItems { get; private set; }

		#endregion ActionItem variants
		#region ActionItemType variants

		public ActionItemType ActionItemType(int RecNid)
		{
			return FindRecord(ZeroActionItemType, AllActionItemTypes, RecNid);
		}
		public ActionItemType ActionItemType(string RecKey)
		{
			return FindRecord(AllActionItemTypes, RecKey);
		}
		public ActionItemType[] AllActionItemTypes { get; private set; }

		#endregion ActionItemType variants
		#region OrderType variants

		public OrderType OrderType(int RecNid)
		{
			return FindRecord(ZeroOrderType, AllOrderTypes, RecNid);
		}
		public OrderType OrderType(string RecKey)
		{
			return FindRecord(AllOrderTypes, RecKey);
		}
		public OrderType[] AllOrderTypes { get; private set; }

		#endregion OrderType variants
		#region CreditCalendar variants

		public CreditCalendar CreditCalendar(int RecNid)
		{
			return FindRecord(ZeroCreditCalendar, AllCreditCalendars, RecNid);
		}
		public CreditCalendar CreditCalendar(string RecKey)
		{
			return FindRecord(AllCreditCalendars, RecKey);
		}
		public CreditCalendar[] AllCreditCalendars { get; private set; }


		#endregion CreditCalendar variants
		#region Permit variants

		public Permit Permit(int RecNid)
		{
			return FindRecord(ZeroPermit, AllPermits, RecNid);
		}
		public Permit Permit(string RecKey)
		{
			return FindRecord(AllPermits, RecKey);
		}
		public Permit[] AllPermits { get; private set; }

		#endregion Permit variants


		#region AdAlert variants

		public AdAlert AdAlert(int RecNid)
		{
			return FindRecord(ZeroAdAlert, AllAdAlerts, RecNid);
		}
		public AdAlert AdAlert(string RecKey)
		{
			return FindRecord(AllAdAlerts, RecKey);
		}
		public AdAlert[] AllAdAlerts { get; private set; }
		#endregion AdAlert variants

		#region Plant variants

		public Plant[] AllPlants { get; private set; }
		/// <summary>
		/// Plant lookup by id throws for an unknown non-zero id unless ZeroPlant is null.
		/// </summary>
		public Plant Plant(int RecNid)
		{
			return FindRecord(ZeroPlant, AllPlants, RecNid);
		}

		#endregion Plant variants



		/// <summary>
		/// A link passes when both the customer test and the item test pass. A cusNid or itemNid of
		/// 0 or less skips that test, which then counts as passing. Within each test, the most
		/// specific field that is set wins: an exact id first, then the chain or brand, then the
		/// rule blob. A link with none of these set passes.
		/// </summary>
		private bool WebLinkIsRelevant(MobileDatabase.Download.WebLink link, int cusNid, int itemNid )
		{
			bool good1 = true, good2 = true;

			//
			// Check if the customer is relevant (if there is a relevant one)
			//
			if (cusNid > 0)
			{
				if (link.CustomerNid != 0)
					good1 = link.CustomerNid == cusNid;
				else if (link.ChainNid != 0)
					good1 = link.ChainNid == Customer(cusNid).FamilyMajorAccountNid;
				else if (!string.IsNullOrEmpty(link.CustomerRuleNidBlob))
					good1 = RecNidSet.GetRecNidSetItemsFromBlob(link.CustomerRuleNidBlob, AllCustomers.Select(y => y.RecNid)).Contains(cusNid);
			}

			//
			// Check if the item is relevant (if there is a relevant one)
			//
			if (itemNid > 0)
			{
				if (link.ItemNid != 0)
					good2 = link.ItemNid == itemNid;
				else if (link.BrandNid != 0)
					good2 = link.BrandNid == ItemRecord(itemNid).BrandNid;
				else if (!string.IsNullOrEmpty(link.ItemRuleNidBlob))
					good2 = RecNidSet.GetRecNidSetItemsFromBlob(link.ItemRuleNidBlob, AllItemRecords.Select(y => y.RecNid)).Contains(itemNid);
			}


			return good1 && good2;
		}


		public MobileDownload.VAInvoiceNumber GetVirginiaInvoiceNumber(int orderNumber)
		{
			MobileDownload.VAInvoiceNumber invoiceNumber;

			// Returns null when no invoice number exists for the order.
			if (!VirginiaInvoiceNumbers.TryGetValue(orderNumber, out invoiceNumber))
				return null;

			return invoiceNumber;
		}


		/// <summary>
		/// Finds the first record whose key matches RecKey exactly, comparing lengths first and
		/// then each character, so the match is ordinal and case-sensitive. RecKey must not be
		/// null. Unlike the RecNid overload, a missing key returns null rather than throwing, so
		/// callers must check the result.
		/// </summary>
		private static T FindRecord<T>(System.Collections.Generic.IEnumerable<T> Records, string RecKey)
		where T : PlusOptionRecord
		{
			int keyLen = RecKey.Length;

			foreach (var x in Records)
				if (x.RecKey.Length == keyLen)
				{
					bool good = true;

					for (int i = 0; i < keyLen; ++i)
						if (RecKey[i] != x.RecKey[i])
						{
							good = false;
							break;
						}

					if (good)
						return x;
				}

			//
			// Need this now if we want to support and expect pricingLogic to be able to
			// successfully evaluate subsequent rule requests for the same fact, even if there is no data that fits the fact,
			// because otherwise we'll be repeatedly querying eternally, giving up only after SQL queries that end with no results.
			//
			return null;
		}

		/// <summary>
		/// Resolves a record by RecNid with a linear scan. A RecNid of 0 always returns ZeroRecord.
		/// An id that isn't found returns null only when ZeroRecord is null; otherwise it throws
		/// NidNotDownloadedException, so types with a zero record treat an unknown id as an error.
		/// </summary>
		private static T FindRecord<T>(T ZeroRecord, System.Collections.Generic.IEnumerable<T> Records, int RecNid)
		where T : class, IRecNid
		{
			if (RecNid == 0)
				return ZeroRecord;

			foreach (T t in Records)
				if (t.RecNid == RecNid)
					return t;

			// A null ZeroRecord means this type has no placeholder record, and a missing id is
			// then reported as null instead of as an exception.
			if (ZeroRecord == null)
				return null;

			throw new NidNotDownloadedException(typeof(T), RecNid);
		}
	}
}
