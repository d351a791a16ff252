/*
 * Base class for a priced ticket line that records which properties changed and raises
 * PropertyChanged and TicketCommand events, which can be held back in batches. Until
 * EndConstructor runs, BeginLoad and EndLoad only count nesting and no batching happens. After
 * construction, the outermost BeginLoad opens queues that NotifyPropertyChanged,
 * NotifyDisplayPropertyChanged and SendticketCommand fill instead of raising events. The matching
 * outermost EndLoad runs a pending Compute, then replays the queued property, display and
 * ticket-command events. Static helpers work out the company for a set of lines and build an error
 * listing the items grouped by company.
 */
namespace sollevik.PricingLogic
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.ComponentModel;
	using System.Runtime.CompilerServices;

	public class TicketLine : ITicketLine
	{
		/// <summary>
		/// EndLoad sorts queued commands by this numeric value, so AccumulateComputedFields would
		/// fire before Recompute.
		/// </summary>
		public enum eTicketCommand
		{
			AccumulateComputedFields=0,
			Recompute 
		}

		public class TicketCommandEventArgs : EventArgs
		{
			public eTicketCommand TicketCommand { get; private set; }

			public TicketCommandEventArgs(eTicketCommand ticketCommand)
			{
				this.TicketCommand = ticketCommand;
			}
		}

		public event EventHandler<TicketCommandEventArgs> TicketCommand;

		/// <summary>
		/// Stays false until EndConstructor. While false, BeginLoad and EndLoad only count nesting,
		/// and display notifications are dropped.
		/// </summary>
		protected bool isFinishedConstructing;
		#region DatabaseCache
		/// <summary>
		/// Gets the DatababaseCache passed to the constructor.
		/// </summary>
		protected IDatabaseCache _databaseCache { get; private set; }
		/// <summary>
		/// Gets the public extension-safe DatabaseCache property.
		/// </summary>
		public IDatabaseCache DatabaseCache { get { return _databaseCache; } }
		#endregion

		protected TicketLine(IDatabaseCache databaseCache)
		{
			_databaseCache = databaseCache;
		}

		protected bool IsConstructing
		{
			get { return !isFinishedConstructing; }
		}

		#region LineItemNid

		long lineItemNid;

		/// <summary>
		/// The LineItemNid, if this line is bound to an existing lineItem on a ticket/order.
		/// </summary>
		public long LineItemNid
		{
			get { return lineItemNid; }
			set
			{
				// Assigning the current value raises nothing. ClearLineItemNid assigns zero.
				if (value != lineItemNid)
				{
					lineItemNid = value;
					NotifyPropertyChanged("LineItemNid");
				}
			}
		}

		public void ClearLineItemNid()
		{
			LineItemNid = 0;
		}

		#endregion

		int itemNid;

		#region ItemNid
		/// <summary>
		/// The ItemNid.
		/// </summary>
		public int ItemNid
		{
			get { return itemNid; }
			set
			{
				if (value != itemNid)
				{
					// The BeginLoad/EndLoad pair batches ItemNid's notification with any raised by
					// OnNewItemNid overrides, so all are flushed once. The finally block restores
					// the nesting depth even if an override throws.
					try
					{
						BeginLoad();
						itemNid = value;
						NotifyPropertyChanged("ItemNid");
						OnNewItemNid();
					}
					finally
					{
						EndLoad();
					}
				}
			}
		}

		/// <summary>
		/// Overrides run inside the load scope opened by the ItemNid setter.
		/// </summary>
		protected virtual void OnNewItemNid()
		{
		}

		#endregion

		internal bool InsideBeginLoad
		{
			get { return changeNesting >= 1; }
		}


		protected int changeNesting;
		/// <summary>
		/// When true at the outermost EndLoad, it is cleared and Compute runs once before the
		/// queued events are replayed.
		/// </summary>
		protected bool pendingSetComputedFields;

		/// <summary>
		/// These three queues are non-null only from the outermost post-construction BeginLoad
		/// until EndLoad replays them. Their being non-null is what makes the notify methods and
		/// SendticketCommand queue instead of raise.
		/// </summary>
		private List<string> pendingPropertyChanges;
		private List<string> pendingDisplayPropertyChanges;
		/// <summary>
		/// Used as a set, so a command sent several times in one batch fires once.
		/// </summary>
		private Dictionary<eTicketCommand, bool> pendingTicketCommands;

		public virtual void Compute()
		{
		}

		/// <summary>
		/// The flag is set before Compute, so Compute's notifications take the normal
		/// post-construction path.
		/// </summary>
		public void EndConstructor()
		{
			isFinishedConstructing = true;
			Compute();
		}

		protected void SendticketCommand(eTicketCommand ticketCommand)
		{
			// With no handler attached, the command is dropped rather than queued.
			if (TicketCommand == null)
				return;

			if (pendingTicketCommands != null)
			{
				pendingTicketCommands[ticketCommand] = true;
				return;
			}

			TicketCommand(this, new TicketCommandEventArgs(ticketCommand));
		}

		internal void BeginLoad()
		{
			if (!isFinishedConstructing)
			{
				changeNesting++;
				return;
			}


			// The depth can reach at most 100: a call made at depth 99 succeeds, and a call made
			// at depth 100 throws.
			if (changeNesting > 99)
				throw new ApplicationException("BeginLoad() nested more than 99 times");

			// Queues that are still present at depth 0 mean EndLoad has already decremented the
			// depth and is running Compute. A BeginLoad from inside that Compute throws here.
			if (changeNesting == 0)
			{
				if (pendingPropertyChanges != null)
					throw new ApplicationException("BeginLoad() invoked while handling the EndLoad()");
				pendingPropertyChanges = new List<string>(32);
				pendingDisplayPropertyChanges = new List<string>(32);
				pendingTicketCommands = new Dictionary<eTicketCommand, bool>(8);
			}
			changeNesting++;
		}


		internal void EndLoad()
		{
			// This check applies during construction too, so an unmatched EndLoad always throws.
			if (changeNesting == 0)
				throw new ApplicationException("EndLoad() missing prior BeginLoad()");

			if (!isFinishedConstructing)
			{
				changeNesting--;
				return;
			}

			if (changeNesting > 1)
			{
				changeNesting--;
				return;
			}

			// The depth is decremented before Compute, but the queues are still set, so Compute's
			// notifications are queued and replayed below.
			changeNesting--;

			if (pendingSetComputedFields)
			{
				pendingSetComputedFields = false;
				Compute();
			}

			// The queues are detached before replay, so handlers see an unbatched line, and new
			// notifications from handlers are raised directly or start a fresh batch.
			var localTicketCommands = pendingTicketCommands;
			var localChangedFlags = pendingPropertyChanges;
			var localDisplayChangedFlags = pendingDisplayPropertyChanges;

			pendingTicketCommands = null;
			pendingPropertyChanges = null;
			pendingDisplayPropertyChanges = null;

			// Replay goes through NotifyPropertyChanged with no queue present, so changedFlags is
			// updated only now. The list is not deduplicated, so a property notified twice in a
			// batch raises its event twice.
			foreach (var propertyName in localChangedFlags)
				NotifyPropertyChanged(propertyName);

			foreach (var propertyName in localDisplayChangedFlags)
				NotifyDisplayPropertyChanged(propertyName);

			// If the handler was removed during the batch, the queued commands are discarded. For
			// example, the set {AccumulateComputedFields, Recompute} loses
			// AccumulateComputedFields, so only Recompute fires.
			if (TicketCommand != null && localTicketCommands.Count > 0)
			{
				// When a recompute was requested, skip the AccumulateCommputedFields as it will be performed by the Recompute
				if (localTicketCommands.ContainsKey(eTicketCommand.Recompute))
					localTicketCommands.Remove(TicketLine.eTicketCommand.AccumulateComputedFields);

				var commandList = new List<eTicketCommand>(localTicketCommands.Keys);
				commandList.Sort();

				foreach (var command in commandList)
					TicketCommand(this, new TicketCommandEventArgs(command));
			}
		}
		/// <summary>
		/// Returns company 1 when the multi-company plugin is not installed. Otherwise the result
		/// comes from GetCompanyNidFromLines and may be null.
		/// </summary>
		public static int? GetCompanyNid(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, int hostWhseNid, IEnumerable<TicketLine> lines)
		{
			if (!databaseCache.IsMultiCompanyPluginInstalled)
				return 1;

			return GetCompanyNidFromLines(databaseCache, OrderCalculatorCache, hostWhseNid, lines);
		}

		/// <summary>
		/// Produces the base message followed, for each company, by a blank line, a company header
		/// and its items. If a company has 5 items, 3 are listed, then "... and 2 more items."
		/// Lines are joined with CRLF.
		/// </summary>
		public static string GetMultiCompanyFaultError(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, int HostWhseNid, IEnumerable<TicketLine> lines, string BaseExceptionMessage)
		{
			var sError = new List<string>();
			sError.Add(BaseExceptionMessage);

			var itemNidsToCompany = GetCompanyNidsFromAllLines(databaseCache, OrderCalculatorCache, HostWhseNid, lines.ToArray());

			var grpCompany = from x in itemNidsToCompany
							 group x by x.Value;

			foreach (var company in grpCompany)
			{
				sError.Add("");
				sError.Add(String.Format("Company: {0}", databaseCache.GetCompanyRecName(company.Key)));

				if (company.Count() > 3)
				{
					foreach (var item in company.Take(3))
						sError.Add(String.Format("{0}: {1}", item.Key.RecKey, item.Key.RecName));

					sError.Add(String.Format("... and {0} more items.", company.Count() - 3));
				}
				else
				{
					foreach (var item in company)
						sError.Add(String.Format("{0}: {1}", item.Key.RecKey, item.Key.RecName));
				}
			}

			return String.Join("\r\n", sError.ToArray());

		}

		static IDictionary<CachedItem, int> GetCompanyNidsFromAllLines(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, int HostWhseNid, TicketLine[] lines)
		{
			var ret = new Dictionary<CachedItem, int>();

			// Lines with ItemNid zero or below are skipped, and each remaining ItemNid is looked
			// up once.
			var distinctItemnids = (from l in lines where l.ItemNid > 0 select l.ItemNid).Distinct();

			var distinctCachedItems = (from x in distinctItemnids select databaseCache.GetItemInfo(x)).ToArray();

			foreach (var i in distinctCachedItems)
			{
				ret.Add(i, OrderCalculatorCache.GetItemCompanyNid(HostWhseNid, i.ItemNid));
			}

			return ret;
		}

		/// <summary>
		/// Check all the lines for a ticket/order are from the same company.
		/// Returns null if we cannot determine the company based on what lines are present in the cart.
		/// </summary>
		public static int? GetCompanyNidFromLines(IDatabaseCache databaseCache, OrderCalculatorCache OrderCalculatorCache, int HostWhseNid, IEnumerable<TicketLine> lines)
		{
			// Unlike GetCompanyNidsFromAllLines, this passes every line's ItemNid, including zero,
			// to the cache.
			return OrderCalculatorCache.GetCompanyNidFromItemNids(HostWhseNid, (from x in lines select x.ItemNid));
		}

		#region PropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Returns a list of all the properties that have changed, or an empty list.
		/// </summary>
		public IEnumerable<string> ChangedProperties
		{
			get
			{
				if (changedFlags != null)
					return changedFlags.Keys;

				return Enumerable.Empty<string>();
			}
		}

		public bool HasChanges
		{
			get
			{
				// A null dictionary is the "no changes" state. The setter only accepts false,
				// which clears all recorded names at once.
				return changedFlags != null;
			}
			internal set
			{
				if (value)
					throw new Exception("You can only set HasChanges to false");

				changedFlags = null;
			}
		}

		public bool IsChanged(string propertyName)
		{
			return changedFlags != null && changedFlags.ContainsKey(propertyName);
		}

		protected bool IsNotifyDisplayPropertyChangedEnabled
		{
			get { return isFinishedConstructing && PropertyChanged != null; }
		}

		/// <summary>
		/// Display changes are never recorded in changedFlags. They are queued only if a handler is
		/// attached at the time of the call.
		/// </summary>
		protected void NotifyDisplayPropertyChanged(string propertyName)
		{
			if (!isFinishedConstructing)
				return; // No event handlers hooked up yet

			if (PropertyChanged != null)
			{
				if (pendingDisplayPropertyChanges != null)
					pendingDisplayPropertyChanges.Add(propertyName);
				else
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// While a batch is open, the name is only queued and changedFlags is untouched. The first
		/// recorded change also raises "HasChanges" before the property's own event. This path runs
		/// during construction too, so constructors can mark properties changed.
		/// </summary>
		protected void NotifyPropertyChanged(string propertyName)
		{
			if (pendingPropertyChanges != null)
			{
				pendingPropertyChanges.Add(propertyName);
				return;
			}

			if (changedFlags == null)
			{
				changedFlags = new Dictionary<string, bool>();
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("HasChanges"));
			}

			changedFlags[propertyName] = true;

			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		Dictionary<string, bool> changedFlags;

		#endregion
	}
}
