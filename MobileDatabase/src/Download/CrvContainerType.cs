/*
 * Reads a container type whose tax rate is stored in hundredths, so a stored 725 gives 7.25.
 */
namespace MobileDatabase.Download
{
	public class CrvContainerType : PlusOptionRecord
	{
		public CrvContainerType()
		{
		}

		private int taxRate;

		public decimal TaxRate { get { return ((decimal) taxRate)/100; } }
		internal CrvContainerType(FieldScanner rr) : base(rr)
		{
			taxRate = rr.FetchInt();
		}
	}
}
