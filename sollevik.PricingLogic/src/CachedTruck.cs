/*
 * Holds which of ten product classes a truck may carry, as ten flags set once in the constructor.
 * Callers can ask through two methods that treat class numbers outside 1–10 differently.
 * IsProductClassAllowed indexes the flag array, so an unmapped class throws.
 * CanDeliverProductClassNid returns true for any unmapped class.
 */
namespace sollevik.PricingLogic
{
	public class CachedTruck
	{
		public int TruckNid { get; private set; }

		public bool ProductClassBit1 { get; private set; }

		public bool ProductClassBit2 { get; private set; }

		public bool ProductClassBit3 { get; private set; }

		public bool ProductClassBit4 { get; private set; }

		public bool ProductClassBit5 { get; private set; }
		public bool ProductClassBit6 { get; private set; }
		public bool ProductClassBit7 { get; private set; }
		public bool ProductClassBit8 { get; private set; }
		public bool ProductClassBit9 { get; private set; }
		public bool ProductClassBit10 { get; private set; }

        /// <summary>
        /// Class 0 always passes. Class n reads flag n−1, so 3 reads ProductClassBit3. A negative
        /// class or one above 10 throws IndexOutOfRangeException.
        /// </summary>
        public bool IsProductClassAllowed(int productClassNid)
        {
            if (productClassNid == 0)
                return true;

            return ProductClassBits[productClassNid - 1];
        }

        /// <summary>
        /// A new array is built on every read, so changing its elements never alters the truck.
        /// </summary>
        public bool[] ProductClassBits
        {
            get
            {
                bool[] pcBits = { ProductClassBit1, ProductClassBit2, ProductClassBit3, ProductClassBit4, ProductClassBit5, ProductClassBit6, ProductClassBit7, ProductClassBit8, ProductClassBit9, ProductClassBit10 };
                return pcBits;
            }
        }

		public CachedTruck(int truckNid,
			bool productClassBit1,
			bool productClassBit2,
			bool productClassBit3,
			bool productClassBit4,
			bool productClassBit5,
			bool productClassBit6,
			bool productClassBit7,
			bool productClassBit8,
			bool productClassBit9,
			bool productClassBit10
			)
		{
			TruckNid = truckNid;
			ProductClassBit1 = productClassBit1;
			ProductClassBit2 = productClassBit2;
			ProductClassBit3 = productClassBit3;
			ProductClassBit4 = productClassBit4;
			ProductClassBit5 = productClassBit5;
			ProductClassBit6 = productClassBit6;
			ProductClassBit7 = productClassBit7;
			ProductClassBit8 = productClassBit8;
			ProductClassBit9 = productClassBit9;
			ProductClassBit10 = productClassBit10;

		}

		/// <summary>
		/// Only classes 1 through 10 can be refused. Class 0, negative classes and classes above 10
		/// all fall through to true.
		/// </summary>
		public bool CanDeliverProductClassNid(int productClassNid)
		{
			switch (productClassNid)
			{
				case 1:
					if (!ProductClassBit1) return false;
					break;
				case 2:
					if (!ProductClassBit2) return false;
					break;
				case 3:
					if (!ProductClassBit3) return false;
					break;
				case 4:
					if (!ProductClassBit4) return false;
					break;
				case 5:
					if (!ProductClassBit5) return false;
					break;
				case 6:
					if (!ProductClassBit6) return false;
					break;
				case 7:
					if (!ProductClassBit7) return false;
					break;
				case 8:
					if (!ProductClassBit8) return false;
					break;
				case 9:
					if (!ProductClassBit9) return false;
					break;
				case 10:
					if (!ProductClassBit10) return false;
					break;
			}

			return true;
		}
	}
}
