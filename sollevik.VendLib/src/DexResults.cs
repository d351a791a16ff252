/*
 * Defines a read-only pair of a dexed quantity and a column ID, inside a results type whose
 * constructor takes a stream string.
 */
namespace sollevik.VendLib
{
public class DexResults
{
	public class DexQtyPair
	{
		public readonly int QtyDexed;
		public readonly string ColumnID;
		public DexQtyPair(int qtyDexed, string columnID)
		{
			this.QtyDexed = qtyDexed;
			this.ColumnID = columnID;
		}
	}

	public DexResults(string dexStream)
	{
	}
}
}
