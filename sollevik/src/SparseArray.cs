/*
 * Maps non-negative integer indices to values stored in 512-slot pages that are allocated only on
 * first write. default(T) marks an empty slot, so storing it removes the entry, and Count tracks
 * the non-default slots. Growing the page table and allocating pages happen under one lock with a
 * re-check, while reads and enumeration work on a snapshot of Items without locking. Enumeration
 * skips empty slots and walks only the pages captured when it starts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace sollevik {
	public class SparseArray<T> : IEnumerable<T> {
		readonly object _growSyncRoot = new object();

		protected const int BlockSize = 512;
		private int _count;
		protected T[][] Items;
		public int NbrBlocks { get; private set; }

		public SparseArray() : this( 0 ) {}
		public SparseArray(IEnumerable<T> records) : this(0) {
			AddRange(records);
		}

		public SparseArray( int capacity ) {
			if( capacity == 0 ) {
				_count = 0;
				Items = new T[0][];
				NbrBlocks = 0;
				return;
			}

			// Only the page table is sized here, with no pages allocated: capacity 1000 gives
			// 1000/512 + 1 = 2 slots, and capacity 512 also gives 2.
			int blocksOnDisk = capacity / BlockSize;
			int nbrBlocks = 1 + blocksOnDisk;

			Items = new T[nbrBlocks][];

			NbrBlocks = nbrBlocks;
		}

		/// <summary>
		/// Appends after the highest occupied index, found by scanning pages from the end; gaps
		/// below it are not filled. Example: with the highest value at 700 (page 1, slot 188), next
		/// = 1*512 + 188 + 1 = 701.
		/// </summary>
		public void AddRange(IEnumerable<T> values) {
			int next = 0;
			var blocks = Items;
			for( var b = blocks.Length - 1; b >= 0 && next == 0; b-- ) {
				var page = blocks[b];
				if( page == null ) continue;
				for( var k = BlockSize - 1; k >= 0; k-- ) {
					if( !Equals( page[k], default(T) ) ) {
						next = b * BlockSize + k + 1;
						break;
					}
				}
			}
			foreach( var value in values ) {
				this[next++] = value;
			}
		}

		public int Count {
			get { return _count; }
		}

		public void Clear() {
			lock( _growSyncRoot ) {
				_count = 0;
				// Keeps the page-table size but drops every page.
				Items = new T[NbrBlocks][];
			}
		}

		public SparseArray( IDictionary<int, T> objects ) : this() {
			foreach( var kv in objects ) {
				this[kv.Key] = kv.Value;
			}
		}

		public T this[int RecNid] {
			get {
				var blocks = Items;
				var pageNbr = RecNid / BlockSize;

				if( blocks.Length <= pageNbr ) return default(T);

				var page = blocks[pageNbr]; // don't worry if the page is changing, worst case we have a stale read.
				if( page == null ) return default(T);

				return page[RecNid % BlockSize];
			}
			set {
				var pageNbr = RecNid / BlockSize;

				// Double-checked under the lock so two writers cannot both grow the table. The new
				// table holds exactly pageNbr + 1 pages and reuses the old page arrays. Example:
				// writing index 1300 needs page 2, slot 276.
				if( pageNbr >= NbrBlocks ) {
					lock( _growSyncRoot ) {
						if( pageNbr >= NbrBlocks ) {
							var nbrBlocks2 = 1 + pageNbr;
							var _blocksOnDisk2 = new T[nbrBlocks2][];
							for( var i = 0; i < NbrBlocks; i++ ) {
								_blocksOnDisk2[i] = Items[i];
							}
							Items = _blocksOnDisk2;
							NbrBlocks = nbrBlocks2;
						}
					}
				}

				var blocks = Items;
				var pageIndex = RecNid % BlockSize;
				var page = blocks[pageNbr];
				if( page == null ) {
					lock( _growSyncRoot ) {
						// Items is re-read inside the lock because another writer may have swapped
						// in a larger table.
						blocks = Items;
						page = blocks[pageNbr];
						if( page == null ) blocks[pageNbr] = page = new T[BlockSize];
					}
				}
				var oldValue = page[pageIndex];
				var oldNull = Equals( oldValue, default(T) );
				var newNull = Equals( value, default(T) );
				// Count changes only when a slot switches between default and non-default;
				// overwriting one value with another leaves it unchanged.
				if( oldNull && !newNull ) {
					Interlocked.Increment( ref _count );
				} else if( newNull && !oldNull ) {
					Interlocked.Decrement( ref _count );
				}
				page[pageIndex] = value;
			}
		}

		public T GetExistingEntry( int RecNid ) {
			var blocks = Items;
			var pageNbr = RecNid / BlockSize;

			if( blocks.Length <= pageNbr ) return default(T);

			var page = blocks[pageNbr];
			if( page == null ) return default(T);

			return page[RecNid % BlockSize];
		}

		/// <summary>
		/// A stored default value cannot be told apart from a missing one.
		/// </summary>
		public bool TryGetValue( int RecNid, out T Value ) {
			Value = this[RecNid];
			return !Equals( Value, default(T) );
		}

		public IEnumerable<int> Keys {
			get {
				int recNid = 0;
				// An unallocated page advances the index by a whole page. Index 0 is never
				// yielded.
				foreach( var page in Items ) {
					if( page == null ) {
						recNid += BlockSize;
						continue;
					}
					foreach( var value in page ) {
						if( recNid > 0 && !Equals( value, default(T) ) )
							yield return recNid;
						recNid++;
					}
				}
			}
		}

		public IEnumerable<T> Values {
			get { return this; }
		}

		public IEnumerator<T> GetEnumerator() {
			return new GenericArrayEnumerator( this );
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return new GenericArrayEnumerator( this );
		}

		[Serializable]
		sealed class GenericArrayEnumerator : IEnumerator<T> {
			readonly T[][] blocks;
			readonly int nBlocks;

			T current;

		  object System.Collections.IEnumerator.Current {
		    get { return this.Current; }
		  }

			public T Current {
				get {
					// Throws before the first successful MoveNext and after enumeration has ended.
					if( i < 0 || j < 0 ) throw new InvalidOperationException( "InvalidOperation. Enumeration not started." );
					if( i >= nBlocks ) throw new InvalidOperationException( "InvalidOperation. Enumeration ended." );
					return current;
				}
			}

			int i = -1;
			int j = -1;
			internal GenericArrayEnumerator( SparseArray<T> collection ) {
				// Captures the page table once, so pages added by later growth are not visited,
				// but writes into pages already present are seen.
				blocks = collection.Items;
				nBlocks = blocks.Length;
			}

			void IEnumerator.Reset() {
				j = i = -1;
			}

			/// <summary>
			/// i is the page and j the slot. j restarts at -1 for each page so the inner loop
			/// begins at slot 0, and on the next call it resumes after the last returned slot.
			/// </summary>
			public bool MoveNext() {
				if( i == -1 ) i = 0;
				for( ; i < nBlocks; i++ ) {
					var page = blocks[i];
					if( page == null ) {
						j = -1;
						continue;
					}
					for( j++; j < page.Length; j++ ) {
						var record = page[j];
						if( Equals( record, default(T) ) ) continue;
						current = record;
						return true;
					}
					j = -1;
				}
				return false;
			}
			 
			public void Dispose() { }
		}
	}
}
