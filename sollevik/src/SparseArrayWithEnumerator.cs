namespace sollevik {
	/// <summary>
	/// A SparseArray filled in sequence order by IEnumerableExtensions.ToSparseArrayWithEnumerator,
	/// read back by index or enumerated in that order.
	/// </summary>
	public class SparseArrayWithEnumerator<T> : SparseArray<T> {
	}
}
