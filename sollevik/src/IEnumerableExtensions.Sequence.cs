/*
 * Adds general-purpose helpers for sequences: eager ones that run an action or fill a collection,
 * and lazy ones that add elements, substitute a fallback, or fan out selectors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq;

namespace sollevik
{
	public static partial class IEnumerableExtensions {
		public static void ForEach<T>( this IEnumerable<T> sequence, Action<T> action ) {
			foreach( var element in sequence )
				action( element );
		}
		public static bool IsEmpty<T>( this IEnumerable<T> sequence ) {
			// A null sequence counts as empty. Any may pull the first element, which matters for
			// one-pass sources.
			return sequence == null || !sequence.Any();
		}
		public static SparseArrayWithEnumerator<T> ToSparseArrayWithEnumerator<T>( this IEnumerable<T> sequence ) {
			Int32 i = 0;
			var rVal = new SparseArrayWithEnumerator<T>();
			foreach( var element in sequence ) {
				// Indices are assigned consecutively from 0 in enumeration order.
				rVal[ i++ ] = element;
			}
			return rVal;
		}
		public static HashSet<T> ToHashSet<T>( this IEnumerable<T> Sequence ) {
			// Duplicates in the input collapse to one entry, compared with the default equality
			// comparer.
			return new HashSet<T>( Sequence );
		}
		public static HashSet<V> ToHashSet<T, V>( this IEnumerable<T> Sequence, Func<T, V> selector ) {
			return new HashSet<V>( Sequence.Select( selector ) );
		}
		public static void AddRange<T>( this HashSet<T> collection, IEnumerable<T> toAdd ) {
			foreach( T value in toAdd ) {
				collection.Add( value );
			}
		}
		public static IEnumerable<T> Append<T>( this IEnumerable<T> sequence, params T[] additional ) {
			// The params array is enumerated after the source, so Append(1, 2) on [0] gives 0, 1,
			// 2.
			return sequence.Concat( additional );
		}
		public static IEnumerable<T> Prepend<T>( this IEnumerable<T> sequence, params T[] additional ) {
			return additional.Concat( sequence );
		}
		public static IEnumerable<T> Append<T>( this IEnumerable<T> sequence, IEnumerable<T> additional ) {
			return sequence.Concat( additional );
		}
		public static IEnumerable<T> Prepend<T>( this IEnumerable<T> sequence, IEnumerable<T> additional ) {
			return additional.Concat( sequence );
		}
		public static IEnumerable<TSource> DefaultIfEmpty<TSource>( this IEnumerable<TSource> source,
			IEnumerable<TSource> defaultSequence ) {
			using( IEnumerator<TSource> e = source.GetEnumerator() ) {
				// Source elements are yielded as found. The default sequence is enumerated only
				// when the source yields nothing.
				if( e.MoveNext() ) {
					do {
						yield return e.Current;
					}
					while( e.MoveNext() );
				} else {
					foreach( TSource element in defaultSequence )
						yield return element;
				}
			}
		}
		public static IEnumerable<TResult> SelectMultiple<TSource, TResult>( this IEnumerable<TSource> source, params Func<TSource, TResult>[] selectors ) {
			foreach( TSource x in source ) {
				// All selectors are applied to each element before moving on. Two selectors over
				// [1,2] yield f(1), g(1), f(2), g(2).
				for( int i = 0; i < selectors.Length; i++ ) {
					yield return selectors[ i ]( x );
				}
			}
		}
	}
}
