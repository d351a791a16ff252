/*
 * Gathers the work planned for one customer stop: the customer, its route sequence, and lists of
 * surveys, deliveries, presell vending orders and equipment. Some flags are set from inside the
 * assembly, while others are derived from whether a list has items. GotoThisCustomer combines the
 * flags to decide whether the stop is shown. The constructor creates every list empty, so the
 * derived flags read false until items are added. TaxArea only passes a FieldScanner to its base
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace MobileDatabase.Download
{
	/// <summary>
	/// A class for storing things to do for a particular customer.
	/// </summary>
	public class TodoEntry : IRecNid
	{
		/// <summary>
		/// Identity comes from the customer, so an entry and its customer share one RecNid.
		/// </summary>
		public int RecNid => this.Customer.RecNid;

		public Customer Customer { get; private set; }

		public int Sequence { get; private set; }

		public List<SurveyRecord> SurveyRecords { get; private set; }

		public List<OrderBlob> Deliveries { get; private set; }

		public List<OrderBlob> PresellVendingOrders { get; private set; }

		public List<SurveyRecord> MandatorySurveys { get; private set; }

		public List<int> FullServiceVendingEquipNids { get; private set; }

		public List<int> VendMachinesScheduledTodayForMe { get; private set; }

		public List<Equipment> AllVendingMachines { get; private set; }

		public List<int> AllStopEquipNids { get; private set; }

		public bool DoPresell { get; internal set; }


		public bool DoDelivery => Deliveries.Any();

		public bool DoOffTruck { get; internal set; }

		public bool DoMerchandiser { get; internal set; }

		/// <summary>
		/// True when either equipment list has at least one nid; either list alone is enough.
		/// </summary>
		public bool DoFullServiceVending => FullServiceVendingEquipNids.Any() || VendMachinesScheduledTodayForMe.Any();

		public bool FullServiceVendingHasPresell => PresellVendingOrders.Any();

		public bool DoMandatorySurvey { get; internal set; }

		public bool IsScheduledToDoDelivery { get; internal set; }

		public bool IsScheduledVendingStop => VendMachinesScheduledTodayForMe.Any();


		/// <summary>
		/// Appends without checking for duplicates, so a nid passed twice is listed twice.
		/// </summary>
		public void AddVendMachinesScheduledTodayForMe(IEnumerable<int> equipNids)
		{
			VendMachinesScheduledTodayForMe.AddRange(equipNids);
		}

		/// <summary>
		/// The narrow rule applies only when deliveries-only is on and the user is a driver but not
		/// a preseller. Then only real deliveries or presell vending orders count, so a stop with
		/// DoPresell true and no deliveries returns false. Any other flag combination accepts any
		/// of the six kinds of work.
		/// </summary>
		public bool GotoThisCustomer(bool driversSeeDeliveriesOnly, bool driverFlag, bool presellerFlag)
		{
			if (driversSeeDeliveriesOnly && driverFlag==true && !presellerFlag)
			{
				if (this.DoDelivery || this.FullServiceVendingHasPresell)
					return true;
			}
			else
			{
				if (this.DoPresell || this.DoDelivery || this.DoOffTruck || this.DoMerchandiser || this.DoFullServiceVending || this.DoMandatorySurvey)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Acts only on a stop that is scheduled for delivery but has no delivery orders.
		/// DoOffTruck then takes the value of considerOffTruck, replacing any earlier value; other
		/// stops are left unchanged.
		/// </summary>
		internal void ChangeScheduledDeliveryToOffTruckIfNoActualDeliveries(bool considerOffTruck)
		{
			if (this.IsScheduledToDoDelivery && !this.Deliveries.Any())
			{
				if (considerOffTruck)
					this.DoOffTruck = true;
				else
					this.DoOffTruck = false;
			}
		}

		internal TodoEntry(Customer customer, Dictionary<int, int> sequences)
		{
			this.Customer = customer;
			this.Sequence = sequences.GetOrDefault(this.Customer.RecNid, 9999); // put customers without a sequence at the end of the list
			SurveyRecords = new List<SurveyRecord>();
			Deliveries = new List<OrderBlob>();
			PresellVendingOrders = new List<OrderBlob>();
			MandatorySurveys = new List<SurveyRecord>();
			FullServiceVendingEquipNids = new List<int>();
			AllVendingMachines = new List<Equipment>();
			AllStopEquipNids = new List<int>();
			VendMachinesScheduledTodayForMe = new List<int>();
		}

		public override string ToString()
		{
			return string.Format("Seq={0}: {1}", this.Sequence, Customer.ToString());
		}
	}

	/// <summary>
	/// Downloaded by PDAServices*TaxAreas
	/// </summary>
	public class TaxArea : PlusOptionRecord
	{
		public TaxArea() { }
		internal TaxArea(FieldScanner rr) : base(rr) { }
	}
}
