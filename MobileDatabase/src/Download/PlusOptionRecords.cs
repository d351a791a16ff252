using System;

using MobileDatabase.Download;
using Decimal2 = sollevik.Decimal2;

namespace MobileDatabase.Download
	{
	/// <summary>
	/// Goal record read from the download; the flag fields arrive as integers where nonzero means
	/// true.
	/// </summary>
	public class MboGoal : PlusOptionRecord
		{
		#region Construction/Destruction
		public MboGoal()
			{
			}

		internal MboGoal(FieldScanner rr)
			: base(rr)
			{
			IsCaseDisplay = (rr.FetchInt() != 0);
			this.GridCaptionText = rr.FetchField();
			this.Description = rr.FetchField();
			IsAccomplishmentGoal = (rr.FetchInt() != 0);
			IsDistributionGoal = (rr.FetchInt() != 0);
			IsSalesGoal = (rr.FetchInt() != 0);
			IsBasedOnCE = (rr.FetchInt() != 0);
			this.ItemNid = rr.FetchInt();

			}
		#endregion

		#region Properties
		public bool IsCaseDisplay { get; private set; }
		public string GridCaptionText { get; private set; }
		public string Description { get; private set; }
		public bool IsAccomplishmentGoal { get; private set; }
		public bool IsDistributionGoal { get; private set; }
		public bool IsSalesGoal { get; private set; }
		public bool IsBasedOnCE { get; private set; }
		public int ItemNid { get; private set; }
		#endregion

		#region Methods
		public override string ToString()
			{
			return string.Format("{0}: {1} - IsCase={2} Description={3}", this.RecKey, this.RecName, this.IsCaseDisplay, this.Description);
			}
		#endregion
		}


	
	/// <summary>
	/// Customer set read from the download as a count followed by that many customer Nids.
	/// </summary>
	public class CustomerSet : PlusOptionRecord
		{
		/// <summary>Construction:</summary>
		public CustomerSet()
			{
			}

		/// <summary>Convert record data from downloaded data block:</summary>
		internal CustomerSet(FieldScanner rr)
			: base(rr)
			{
			// A count of zero or less gives an empty set.
			int nil = rr.FetchInt();
			this.CustomerNidSet = new sollevik.RecNidSet();
			for (int ii = 0; ii < nil; ii++)
				this.CustomerNidSet.Add(rr.FetchInt());
			}

		public sollevik.RecNidSet CustomerNidSet { get; private set; }
		}

	/// <summary>
	/// Category records that carry only the base record's fields.
	/// </summary>
	public class BeerAvailability : PlusOptionRecord
		{
		/// <summary>Construction:</summary>
		public BeerAvailability()
			{
			}
		/// <summary>Convert record data from downloaded data block:</summary>
		internal BeerAvailability(FieldScanner rr)
			: base(rr)
			{
			}
		}

	public class BeerBrewery : PlusOptionRecord
		{
		/// <summary>Construction:</summary>
		public BeerBrewery()
			{
			}
		/// <summary>Convert record data from downloaded data block:</summary>
		internal BeerBrewery(FieldScanner rr)
			: base(rr)
			{
			}
		}

	public class Continent : PlusOptionRecord
		{
		/// <summary>Construction:</summary>
		public Continent()
			{
			}
		/// <summary>Convert record data from downloaded data block:</summary>
		internal Continent(FieldScanner rr)
			: base(rr)
			{
			}
		}

	public class BeerCraftCategory : PlusOptionRecord
		{
		/// <summary>Construction:</summary>
		public BeerCraftCategory()
			{
			}
		/// <summary>Convert record data from downloaded data block:</summary>
		internal BeerCraftCategory(FieldScanner rr)
			: base(rr)
			{
			}
		}

	public class BeerGlassware : PlusOptionRecord
		{
		/// <summary>Construction:</summary>
		public BeerGlassware()
			{
			}
		/// <summary>Convert record data from downloaded data block:</summary>
		internal BeerGlassware(FieldScanner rr)
			: base(rr)
			{
			}
		}

	public class BeerRegionCategory : PlusOptionRecord
		{
		/// <summary>Construction:</summary>
		public BeerRegionCategory()
			{
			}
		/// <summary>Convert record data from downloaded data block:</summary>
		internal BeerRegionCategory(FieldScanner rr)
			: base(rr)
			{
			}
		}

	public class BeerStyle : PlusOptionRecord
		{
		/// <summary>Construction:</summary>
		public BeerStyle()
			{
			}
		/// <summary>Convert record data from downloaded data block:</summary>
		internal BeerStyle(FieldScanner rr)
			: base(rr)
			{
			}
		}

	public class BeerType : PlusOptionRecord
		{
		/// <summary>Construction:</summary>
		public BeerType()
			{
			}
		/// <summary>Convert record data from downloaded data block:</summary>
		internal BeerType(FieldScanner rr)
			: base(rr)
			{
			}
		}
	}
