/*
 * Reads a truck record after the base option fields, in this order: a strip flag, five product
 * class flags, the warehouse and return warehouse Nids, five more product class flags, a strip
 * type, a service flag and a preorder flag. Each integer flag becomes true when it is nonzero. The
 * default constructor leaves every value false or 0.
 */
using System;

#region Disambiguations

using Decimal2 = sollevik.Decimal2;

#endregion

namespace MobileDatabase.Download
	{
	public class Truck : PlusOptionRecord
		{
		// Track truck's stripping flag.
		private bool stripTruckFlag;

		#region Construction/Destruction

		public Truck()
			{
			}

		#endregion

		public int WhseNid { get; private set; }
		public int ReturnWhseNid { get; private set; }

		public bool StripTruckFlag
			{
			get { return stripTruckFlag; }
			}

		public bool ProductClassBit1
			{
			get { return productClassBit1; }
			}

		public bool ProductClassBit2
			{
			get { return productClassBit2; }
			}

		public bool ProductClassBit3
			{
			get { return productClassBit3; }
			}

		public bool ProductClassBit4
			{
			get { return productClassBit4; }
			}

		public bool ProductClassBit5
			{
			get { return productClassBit5; }
			}

		public bool ProductClassBit6
			{
			get { return productClassBit6; }
			}

		public bool ProductClassBit7
			{
			get { return productClassBit7; }
			}

		public bool ProductClassBit8
			{
			get { return productClassBit8; }
			}

		public bool ProductClassBit9
			{
			get { return productClassBit9; }
			}

		public bool ProductClassBit10
			{
			get { return productClassBit10; }
			}

		// The truck's product class flags.
		private bool productClassBit1;
		private bool productClassBit2;
		private bool productClassBit3;
		private bool productClassBit4;
		private bool productClassBit5;
		private bool productClassBit6;
		private bool productClassBit7;
		private bool productClassBit8;
		private bool productClassBit9;
		private bool productClassBit10;

		public bool[] GetAllProductClassBits()
			{
			// Eleven slots with index 0 left false, so toReturn[n] matches ProductClassBitN for n
			// from 1 to 10.
			var toReturn = new bool[11];
			toReturn[1] = productClassBit1;
			toReturn[2] = productClassBit2;
			toReturn[3] = productClassBit3;
			toReturn[4] = productClassBit4;
			toReturn[5] = productClassBit5;
			toReturn[6] = productClassBit6;
			toReturn[7] = productClassBit7;
			toReturn[8] = productClassBit8;
			toReturn[9] = productClassBit9;
			toReturn[10] = productClassBit10;
			return toReturn;
			}

		/// <summary>
		/// Kept as a raw integer; no meaning is given to its values here.
		/// </summary>
		public int DefaultTruckStripType { get; private set; }

		public bool ServiceTruckFlag { get; private set; }

		public bool TruckUsesPreorders
			{
			get { return truckUsesPreorders; }
			}
		private bool truckUsesPreorders;

		/// <summary>
		/// Fields are fetched strictly in stream order, so moving or dropping a fetch shifts every
		/// later field. The unused value after the strip flag must still be read to keep the rest
		/// aligned.
		/// </summary>
		internal Truck(FieldScanner rr) : base(rr)
			{
			this.stripTruckFlag = (rr.FetchInt() != 0);

			// Filler flag, not used.
			rr.FetchInt();

			this.productClassBit1 = (rr.FetchInt() != 0);
			this.productClassBit2 = (rr.FetchInt() != 0);
			this.productClassBit3 = (rr.FetchInt() != 0);
			this.productClassBit4 = (rr.FetchInt() != 0);
			this.productClassBit5 = (rr.FetchInt() != 0);

			// The warehouse Nids sit between the fifth and sixth product class flags in the
			// stream.
			this.WhseNid = rr.FetchInt();
			this.ReturnWhseNid = rr.FetchInt();

			this.productClassBit6 = (rr.FetchInt() != 0);
			this.productClassBit7 = (rr.FetchInt() != 0);
			this.productClassBit8 = (rr.FetchInt() != 0);
			this.productClassBit9 = (rr.FetchInt() != 0);
			this.productClassBit10 = (rr.FetchInt() != 0);

			this.DefaultTruckStripType = rr.FetchInt();
			// A missing service value is treated as false.
			this.ServiceTruckFlag = rr.FetchNullableBool() ?? false;
			this.truckUsesPreorders = (rr.FetchInt() != 0);
			}
		}
	}
