/*
 * Checks orders against sales balancing rules, which cap how much of an item's alt-pack family a
 * customer or an employee may get within a rule period. The constructor keeps the rules in force
 * on the sales history date that have a positive limit for this employee or customer. It expands
 * them into rule items and adds past quantities from invoiced sales and uploaded orders into
 * accumulators. Each GetSalesBalancingRuleInfo call resets the accumulators' this-order quantities
 * and adds the order being checked. It then reports the rule item that is over its limit or,
 * failing that, has the tightest limit. The accumulators persist across calls, so history is
 * counted once and only the this-order part is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
using PricingLogic = sollevik.PricingLogic;
namespace MobileDatabase
{
	public class SalesBalancingRulesService
	{
		/// <summary>
		/// Holds the rules' item nids expanded to every alt-pack nid, so a sale of any pack of a
		/// ruled family passes the pre-filters. It stays empty when no rule survives filtering, and
		/// then every line is skipped.
		/// </summary>
		private readonly RecNidSet _allItemNidsWithAtLeastOneSalesBalancingRule = new RecNidSet();
		/// <summary>
		/// One entry per rule, listed item and limit kind (customer or employee), built once in the
		/// constructor.
		/// </summary>
		private readonly RuleItem[] _allRuleItems = new RuleItem[0];
		/// <summary>
		/// Holds at most one accumulator per alt-pack family, rule RecNid and limit kind;
		/// GetOrAddAccumulator keeps this by linear search.
		/// </summary>
		private readonly List<Accumulator> _accumulators = new List<Accumulator>();
		public readonly int OrderNumberBeingEdited;
		public readonly ShortDate SalesHistoryDate;
		public readonly int CusNid;
		public readonly int EmpNid;
		/// <summary>
		/// Spans from the earliest FromDate to the latest ThruDate of all rule items, as a cheap
		/// pre-filter before each rule item's own period is checked.
		/// </summary>
		private readonly ShortDateRange _combinedSalesPeriod;
		private readonly Download.SalesBalancingRule[] _allRules;


		public SalesBalancingRulesService( MobileCache cache, int orderNumberBeingEdited, ShortDate salesHistoryDate, int cusNid, int empNid )
		{
			OrderNumberBeingEdited = orderNumberBeingEdited;
			SalesHistoryDate = salesHistoryDate;
			CusNid = cusNid;
			EmpNid = empNid;

			// These flags are set as a side effect inside the Where lambda, so they hold their
			// values only after ToArray has run the query.
			bool hasEmployeeRules = false;
			bool hasCustomerRules = false;

			_allRules =
				cache.MobileDownload.AllSalesBalancingRules.Where( rule =>
				{
					if ( rule.ItemNids == null )
						return false;
					bool dateIsInRange = rule.DateIsInRange( salesHistoryDate );
					if ( !dateIsInRange )
						return false;
					// The employee limit is tested first, so a rule with positive limits of both
					// kinds sets only hasEmployeeRules. A limit of zero or below does not qualify
					// a rule.
					var employeeQtyLimit = rule.GetEmployeeQtyLimit( empNid );
					if ( employeeQtyLimit.HasValue && 0 < employeeQtyLimit.Value )
					{
						hasEmployeeRules = true;
						return true;
					}
					if ( rule.IsForCustomer( cusNid ) )
					{
						var customerQtyLimit = rule.GetCustomerQtyLimit( cusNid );
						if ( customerQtyLimit.HasValue && 0 < customerQtyLimit.Value )
						{
							hasCustomerRules = true;
							return true;
						}
					}
					return false;
				} ).ToArray();

			// With no surviving rule, the item set and rule items stay empty and no history is
			// gathered.
			if ( _allRules.Any() )
			{
				_allRuleItems =
					_allRules.SelectMany( rule => RuleItem.GetRuleItems( cache, rule, salesHistoryDate, cusNid, empNid ) ).
						ToArray();
				_allItemNidsWithAtLeastOneSalesBalancingRule =
					new RecNidSet( _allRules.SelectMany( x => x.ItemNids ).Distinct().SelectMany( x => cache.GetAltPackNids( x ) ) );

				ShortDate minDate = _allRuleItems.Min( x => x.SalesPeriod.FromDate );
				ShortDate maxDate = _allRuleItems.Max( x => x.SalesPeriod.ThruDate );
				_combinedSalesPeriod = new ShortDateRange( minDate, maxDate );

				// Routes these quantities into QtyFromHistory and makes AccumulateOrderCore skip
				// the stored copy of the order being edited.
				bool isHistory = true;

				// An employee limit covers sales to any customer, so every customer's invoiced
				// sales and every uploaded order are read. Accumulate then filters customer rule
				// items by customer and employee rule items by employee.
				if ( hasEmployeeRules )
				{
					foreach ( var customer in cache.MobileDownload.AllCustomers )
					{
						AccumulateCustomer( cache, customer );
					}

					foreach ( var mobileUpload in cache.AllMobileUploads.SelectMany( x => x.Orders ) )
					{
						AccumulateOrderBlob( cache, mobileUpload, isHistory );
					}
				}
				else if ( hasCustomerRules )
				{
					{
						// With only customer rules, only this customer's invoiced sales and
						// uploaded orders can count.
						var customer = cache.MobileDownload.Customer( CusNid );
						AccumulateCustomer( cache, customer );
					}

					foreach ( var mobileUpload in cache.AllMobileUploads.SelectMany( x => x.Orders ) )
					{
						if ( mobileUpload.ToCusNid == CusNid )
							AccumulateOrderBlob( cache, mobileUpload, isHistory );
					}
				}
			}
		}


		public IEnumerable<Download.SalesBalancingRule> GetSalesBalancingRules()
		{
			return _allRules;
		}

		public bool ItemHasAtLeastOneSalesBalancingRule( int itemNid )
		{
			return _allItemNidsWithAtLeastOneSalesBalancingRule.Contains( itemNid );
		}

		public IEnumerable<int> GetAllItemNidsWithAtLeastOneSalesBalancingRule()
		{
			// Returns only the nids listed on the rules, without the alt-pack expansion that
			// ItemHasAtLeastOneSalesBalancingRule uses.
			return _allRules.SelectMany( x => x.ItemNids ).Distinct();
		}

		/// <summary>
		/// Matches on family rather than item nid, so sales of two packs of one family under the
		/// same rule and kind add into one accumulator.
		/// </summary>
		private Accumulator GetOrAddAccumulator( RuleItem ruleItem )
		{
			foreach ( var old in _accumulators )
			{
				if ( old.RuleItem.AltPackFamilyNid == ruleItem.AltPackFamilyNid
					 && old.RuleItem.Rule.RecNid == ruleItem.Rule.RecNid
					 && old.RuleItem.IsCustomerRule == ruleItem.IsCustomerRule )
						return old;
			}

			var newAcc = new Accumulator( ruleItem );
			_accumulators.Add( newAcc );
			return newAcc;
		}

		/// <summary>
		/// Converts both quantities with the item's GetCaseQty, so different pack sizes add in a
		/// common case unit. They are then added to every rule item of the same family whose period
		/// contains the date.
		/// </summary>
		private void Accumulate( Download.ItemRecord item, ShortDate salesHistoryDate, int qtyFromHistory, int qtyFromThisOrder, int cusNid, int empNid )
		{
			CaseQty qtyFromHistoryAsCaseQty = item.GetCaseQty( qtyFromHistory );
			CaseQty qtyFromThisOrderAsCaseQty = item.GetCaseQty( qtyFromThisOrder );

			foreach ( var ruleItem in _allRuleItems )
			{
				if ( ruleItem.AltPackFamilyNid != item.AltPackFamilyNid )
					continue; // not our item

				// A rule item's period comes from GetRulePeriodDateRangeForDate, so it can be
				// narrower than the combined period checked earlier.
				if ( ruleItem.SalesPeriod.Contains( salesHistoryDate ) )
				{
					if ( ruleItem.IsCustomerRule )
					{
						// A zero nid skips this filter. AccumulateCustomer passes empNid 0, so
						// every customer's invoiced sales reach employee rule items.
						if ( cusNid != 0 && cusNid != CusNid )
							continue; // this order is for a different customer
					}
					else
					{
						if ( empNid != 0 && empNid != EmpNid )
							continue; // this order is for a different employee
					}

					var acc = GetOrAddAccumulator( ruleItem );
					acc.QtyFromHistory += qtyFromHistoryAsCaseQty;
					acc.QtyFromThisOrder += qtyFromThisOrderAsCaseQty;
				}
			}
		}

		private void AccumulateCustomer( MobileCache cache, Download.Customer customer )
		{
			int cusNid = customer.RecNid;

			IEnumerable<Download.CusItemSale> sortedItemSalesFromInvoiced = customer.GetCusItemSalesSortedByOrderedDate();

			foreach ( var customerItemSale in sortedItemSalesFromInvoiced )
			{
				// Invoiced sales are dated by DeliveryDate; uploaded orders use their
				// SalesHistoryDate.
				if ( !_combinedSalesPeriod.Contains( customerItemSale.DeliveryDate ) )
					continue;

				if ( !_allItemNidsWithAtLeastOneSalesBalancingRule.Contains( customerItemSale.ItemNid ) )
					continue;

				var item = cache.MobileDownload.ItemRecord( customerItemSale.ItemNid );
				int qtyFromHistory = customerItemSale.QtyShipped;
				int qtyFromThisOrder = 0;
				int empNid = 0; // when accumulating by cus nid, we don't care about employee
				Accumulate( item, customerItemSale.DeliveryDate, qtyFromHistory, qtyFromThisOrder, cusNid, empNid );
			}
		}

		/// <summary>
		/// The lines of the order in memory go into QtyFromThisOrder; isHistory false means the
		/// own-order skip does not apply.
		/// </summary>
		private void AccumulateOrderBeingEdited( MobileCache mobileCache, PricingLogic.Order order )
		{
			var lines =
				order.OrderLines.Select(
					x => new ItemSale { ItemNid = x.ItemNid, QtyShipped = x.QtyShipped, HasInventoryImpact = x.HasInventoryImpact } );
			bool isHistory = false;
			AccumulateOrderCore( mobileCache, isHistory, order.OrderNumber, order.OrderType, (ShortDate)order.SalesHistoryDate, order.HeldStatus,
				order.ToCusNid, order.SlsEmpNid, lines );
		}

		private void AccumulateOrderBlob( MobileCache mobileCache, OrderBlob order, bool isHistory )
		{
			var lines = order.Lines.Select( x => new ItemSale { ItemNid = x.ItemNid, QtyShipped = x.QtyShipped, HasInventoryImpact = x.HasInventoryImpact } );
			AccumulateOrderCore( mobileCache, isHistory, order.OrderNumber, order.OrderType, (ShortDate)order.SalesHistoryDate, order.HeldStatus, order.ToCusNid, order.SlsEmpNid, lines );
		}

		/// <summary>
		/// Filters run in order. In history, the order being edited is skipped, so its stored copy
		/// is not counted on top of the current one. Only FreshPresellOrder and ConsignedRead
		/// orders count. Held orders are skipped unless they are the order being edited, as are
		/// orders dated outside the combined period.
		/// </summary>
		private void AccumulateOrderCore( MobileCache mobileCache, bool isHistory, int orderNumber, PricingLogic.eOrderType orderType,
			ShortDate salesHistoryDate, bool heldStatus, int cusNid, int empNid, IEnumerable<ItemSale> lines )
		{
			if ( isHistory && orderNumber == OrderNumberBeingEdited )
			{
				return;
			}
			if ( orderType != PricingLogic.eOrderType.FreshPresellOrder &&
				 orderType != PricingLogic.eOrderType.ConsignedRead )
			{
				return;
			}
			if ( orderNumber != OrderNumberBeingEdited )
			{
				if ( heldStatus )
					return;
			}

			if ( !_combinedSalesPeriod.Contains( salesHistoryDate ) )
				return;

			foreach ( var line in lines )
			{
				// Lines with no item, a quantity of zero or below, or no inventory impact never
				// count toward a limit.
				if ( line.ItemNid == 0 || line.QtyShipped <= 0 || !line.HasInventoryImpact )
					continue;

				if ( !_allItemNidsWithAtLeastOneSalesBalancingRule.Contains( line.ItemNid ) )
					continue;

				var item = mobileCache.MobileDownload.ItemRecord( line.ItemNid );
				// Each line feeds exactly one of the two quantities. For example, a history line
				// of 5 adds 5 to history and 0 to this order.
				int qtyFromHistory = isHistory ? line.QtyShipped : 0;
				int qtyFromThisOrder = isHistory ? 0 : line.QtyShipped;
				Accumulate( item, salesHistoryDate, qtyFromHistory, qtyFromThisOrder, cusNid, empNid );
			}
		}



		/// <summary>
		/// Pairs one rule with one listed item and one limit kind, keeping the limit both in item
		/// units and as a CaseQty for comparing with accumulated totals.
		/// </summary>
		public class RuleItem
		{
			public readonly Download.SalesBalancingRule Rule;
			public readonly bool IsCustomerRule;
			public readonly int ItemNid;
			public readonly int MaxQtyForItem;
			public readonly int AltPackFamilyNid;
			public readonly CaseQty MaxQtyForPrimaryPack;
			public readonly ShortDateRange SalesPeriod;

			public RuleItem( Download.SalesBalancingRule rule, bool isCustomerRule, int itemNid, int maxQtyForItem, int altPackFamilyNid, CaseQty maxQtyForPrimaryPack,
				ShortDateRange salesPeriod )
			{
				Rule = rule;
				IsCustomerRule = isCustomerRule;
				ItemNid = itemNid;
				MaxQtyForItem = maxQtyForItem;
				AltPackFamilyNid = altPackFamilyNid;
				MaxQtyForPrimaryPack = maxQtyForPrimaryPack;
				SalesPeriod = salesPeriod;
			}

			/// <summary>
			/// For each listed item this yields a customer rule item when the rule has a customer
			/// limit for cusNid, and an employee rule item when it has one for empNid. Either, both
			/// or neither may be yielded, all sharing one period. It is lazy; the constructor's
			/// ToArray enumerates it once.
			/// </summary>
			public static IEnumerable<RuleItem> GetRuleItems( MobileCache cache, Download.SalesBalancingRule rule, ShortDate salesHistoryDate, int cusNid, int empNid )
			{
				var salesPeriod = rule.GetRulePeriodDateRangeForDate( salesHistoryDate );
				foreach ( var itemNid in rule.ItemNids )
				{
					var item = cache.MobileDownload.ItemRecord( itemNid );
					int? cusQtyLimit = rule.GetCustomerQtyLimit( cusNid );

					{
						if ( cusQtyLimit.HasValue )
						{
							yield return new RuleItem( rule, true, itemNid, cusQtyLimit.Value, item.AltPackFamilyNid, item.GetCaseQty( cusQtyLimit.Value ), salesPeriod );
						}
					}

					int? empQtyLimit = rule.GetEmployeeQtyLimit( empNid );
					if ( empQtyLimit.HasValue )
					{
						yield return new RuleItem( rule, false, itemNid, empQtyLimit.Value, item.AltPackFamilyNid, item.GetCaseQty( empQtyLimit.Value ), salesPeriod );
					}
				}
			}
		}

		/// <summary>
		/// Converts the accumulated case quantities back to the item's units with GetFromCaseQty,
		/// so they can be compared with the rule's limits for the service's customer and employee.
		/// </summary>
		public class SalesBalancingRuleInfo
		{
			private readonly Download.SalesBalancingRule _rule;
			private readonly Download.ItemRecord _item;
			public readonly ShortDateRange SalesPeriod;
			public readonly int CusCurrent;
			public readonly int EmpCurrent;
			public readonly int? CusLimit;
			public readonly int? EmpLimit;

			public SalesBalancingRuleInfo( Download.SalesBalancingRule rule, Download.ItemRecord item, ShortDateRange salesPeriod, int cusNid, int empNid, CaseQty totalCustomerQtyAccumulated, CaseQty totalEmployeeQtyAccumulated )
			{
				_rule = rule;
				_item = item;
				SalesPeriod = salesPeriod;
				CusCurrent = _item.GetFromCaseQty( totalCustomerQtyAccumulated );
				EmpCurrent = _item.GetFromCaseQty( totalEmployeeQtyAccumulated );
				CusLimit = rule.GetCustomerQtyLimit( cusNid );
				EmpLimit = rule.GetEmployeeQtyLimit( empNid );
			}

			public string RuleName { get { return _rule.RecName; } }
			public string Note { get { return _rule.Note; } }

			/// <summary>
			/// Strictly greater: with a limit of 10, a current of 10 passes and 11 is exceeded. No
			/// limit is never exceeded.
			/// </summary>
			public bool IsCustomerLimitExceeded
			{
				get
				{
					int? cusLimit = CusLimit;
					if ( cusLimit == null )
						return false;
					return CusCurrent > CusLimit.Value;
				}
			}

			public bool IsEmployeeLimitExceeded
			{
				get
				{
					int? empLimit = EmpLimit;
					if ( empLimit == null )
						return false;
					return EmpCurrent > EmpLimit.Value;
				}
			}

			public string DateRangeString { get { return SalesPeriod.FromDate.ToString() + " - " + SalesPeriod.ThruDate.ToString(); } }

			/// <summary>
			/// The customer breach is reported before the employee one, and the excess is current
			/// minus limit (12 against 10 gives 2). It returns null when neither is exceeded.
			/// </summary>
			public string GetErrorString( MobileCache mc )
			{
				if ( IsCustomerLimitExceeded )
				{
					return eoLocale.Format( "{0} ({1}) exceeds customer sales balancing rule for {2} by {3}",
						_item.RecName, _item.RecKey,
						DateRangeString,
						( CusCurrent - CusLimit ).ToString() );
				}
				if ( IsEmployeeLimitExceeded )
				{
					return eoLocale.Format( "{0} ({1}) exceeds employee sales balancing rule for {2} by {3}",
						_item.RecName, _item.RecKey,
						DateRangeString,
						( EmpCurrent - EmpLimit ).ToString() );
				}
				return null;
			}
		}

		class Accumulator
		{
			public readonly RuleItem RuleItem;
			public CaseQty QtyFromHistory { get; set; }
			public CaseQty QtyFromThisOrder { get; set; }
			public CaseQty QtyTotal { get { return QtyFromHistory + QtyFromThisOrder; } }
			public Accumulator( RuleItem ruleItem )
			{
				RuleItem = ruleItem;
			}

			/// <summary>
			/// Compares the combined history and this-order total in case units with the rule
			/// item's case limit.
			/// </summary>
			public bool IsBroken { get { return QtyTotal > RuleItem.MaxQtyForPrimaryPack; } }
		}

		class ItemSale
		{
			public int ItemNid { get; set; }
			public int QtyShipped { get; set; }
			public bool HasInventoryImpact { get; set; }
		}

		/// <summary>
		/// The reset must come before the order is added, otherwise a second call would count this
		/// order's lines twice.
		/// </summary>
		public SalesBalancingRuleInfo GetSalesBalancingRuleInfo( MobileCache cache, PricingLogic.Order orderBeingEdited, IEnumerable<int> itemNids )
		{
			ZeroQtysFromThisOrder();
			AccumulateOrderBeingEdited( cache, orderBeingEdited );
			return GetSalesBalancingRuleInfoCore( cache, itemNids );
		}

		public SalesBalancingRuleInfo GetSalesBalancingRuleInfo( MobileCache cache, OrderBlob orderBlob, IEnumerable<int> itemNids )
		{
			ZeroQtysFromThisOrder();
			bool isHistory = false;
			AccumulateOrderBlob( cache, orderBlob, isHistory );
			return GetSalesBalancingRuleInfoCore( cache, itemNids );
		}

		void ZeroQtysFromThisOrder()
		{
			foreach ( var acc in _accumulators )
			{
				acc.QtyFromThisOrder = CaseQty.Zero;
			}
		}

		/// <summary>
		/// A null itemNids means all families are considered. Broken accumulators come first
		/// because true sorts before false descending, then the smallest case limit. The
		/// counterpart of the same rule with the opposite kind supplies the other quantity, which
		/// stays zero when there is none.
		/// </summary>
		SalesBalancingRuleInfo GetSalesBalancingRuleInfoCore( MobileCache cache, IEnumerable<int> itemNids )
		{
			sollevik.HashSet<int> altPackFamilyNids = null;
			if ( itemNids != null )
			{
				altPackFamilyNids = itemNids.ToHashSet( x => cache.GetAltPackFamilyNid( x ) );
			}

			IList<Accumulator> effectiveAccumulators = _accumulators;

			if ( altPackFamilyNids != null )
			{
				effectiveAccumulators = effectiveAccumulators.Where( x => altPackFamilyNids.Contains( x.RuleItem.AltPackFamilyNid ) ).ToArray();
			}

			if ( effectiveAccumulators.Any() )
			{
				var maxOrderedAccumulators =
					effectiveAccumulators.OrderByDescending( x => x.IsBroken ).ThenBy( x => x.RuleItem.MaxQtyForPrimaryPack );
				Accumulator accumulator = maxOrderedAccumulators.First();

				var ruleItem = accumulator.RuleItem;
				var item = cache.MobileDownload.ItemRecord( ruleItem.ItemNid );
				var other = effectiveAccumulators.FirstOrDefault(
					x => x.RuleItem.Rule.RecNid == ruleItem.Rule.RecNid
						 && x.RuleItem.IsCustomerRule == !ruleItem.IsCustomerRule );

				CaseQty customerQty = CaseQty.Zero, employeeQty = CaseQty.Zero;
				if ( ruleItem.IsCustomerRule )
				{
					customerQty = accumulator.QtyTotal;
					if ( other != null )
						employeeQty = other.QtyTotal;
				}
				else
				{
					employeeQty = accumulator.QtyTotal;
					if ( other != null )
						customerQty = other.QtyTotal;
				}

				SalesBalancingRuleInfo rvInfo = new SalesBalancingRuleInfo( ruleItem.Rule, item, ruleItem.SalesPeriod, CusNid, EmpNid, customerQty, employeeQty );
				return rvInfo;
			}

			// When nothing has accumulated, the rule item with the smallest case limit is reported
			// with zero quantities, so its limits can still be shown.
			IList<RuleItem> ruleItems = _allRuleItems;
			if ( altPackFamilyNids != null )
			{
				ruleItems = _allRuleItems.Where( x => altPackFamilyNids.Contains( x.AltPackFamilyNid ) ).ToArray();
			}

			if ( ruleItems.Any() )
			{
				var maxOrdered = ruleItems.OrderBy( x => x.MaxQtyForPrimaryPack );
				RuleItem ruleItem = maxOrdered.First();
				var item = cache.MobileDownload.ItemRecord( ruleItem.ItemNid );
				SalesBalancingRuleInfo rvInfo = new SalesBalancingRuleInfo( ruleItem.Rule, item, ruleItem.SalesPeriod, CusNid, EmpNid, CaseQty.Zero,  CaseQty.Zero );
				return rvInfo;
			}
			return null;
		}

		public SalesBalancingRuleInfo GetFirstSalesBalancingRuleErrorOrNull( MobileCache cache, PricingLogic.Order order )
		{
			// Item nid 0 is removed, matching AccumulateOrderCore, which ignores lines without an
			// item.
			sollevik.HashSet<int> itemNids = order.OrderLines.ToHashSet( line => line.ItemNid );
			itemNids.Remove( 0 );

			SalesBalancingRuleInfo info = GetSalesBalancingRuleInfo( cache, order, itemNids );

			// Returns null both when no rule applies and when the chosen rule is within both
			// limits. Any info returned exceeds at least one limit.
			if ( info != null && !info.IsCustomerLimitExceeded && !info.IsEmployeeLimitExceeded )
				return null;
			return info;
		}

		/// <summary>
		/// Does the same check for an uploaded order blob, whose lines also go in as this-order
		/// quantities.
		/// </summary>
		public SalesBalancingRuleInfo GetFirstSalesBalancingRuleErrorOrNull( MobileCache cache, OrderBlob orderBlob )
		{
			sollevik.HashSet<int> itemNids = orderBlob.Lines.ToHashSet( line => line.ItemNid );
			itemNids.Remove( 0 );

			SalesBalancingRuleInfo info = GetSalesBalancingRuleInfo( cache, orderBlob, itemNids );

			if ( info != null && !info.IsCustomerLimitExceeded && !info.IsEmployeeLimitExceeded )
				return null;
			return info;
		}
	}
}
