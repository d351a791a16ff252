/*
 * Splits a sequence into consecutive chunks of a fixed size, lazily. The public Chunk overloads
 * pack the source and settings into Resources and Parameters objects, build a ChunkingService, and
 * let its Chunk method dispatch on the chosen method. The stable method copies each chunk into its
 * own List. The memory-efficient method instead hands out inner sequences that all read from one
 * shared enumerator, so each chunk must be fully enumerated, in order, before the next chunk is
 * requested.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;

#endregion

namespace sollevik
{
	public static partial class IEnumerableExtensions
	{


		public static IEnumerable< IEnumerable< T >> Chunk<T>(
			this IEnumerable< T > source,
			Int32 chunkSize )
		{
			// Defaults to the shared-enumerator method, so callers of this overload inherit its
			// consume-in-order requirement.
			var retVal = source.Chunk( chunkSize, eChunkingMethod.UnstableMemoryEfficient );
			return retVal;
		}

		public static IEnumerable< IEnumerable< T >> Chunk<T>(
			this IEnumerable< T > source,
			Int32                 chunkSize,
			eChunkingMethod       chunkingMethod )
		{
			var resources = new ChunkingService<T>.Resources
			{
				Source = source
			};
			var chunkIngService = ChunkingService<T>.Create(
				resources
				,
				new ChunkingService<T>.Parameters
				{
					ChunkSize = chunkSize
					, ChunkingMethod = chunkingMethod
				} );
			var retVal = chunkIngService.Chunk();
			return retVal;
		}

		public enum eChunkingMethod
		{
			StableMemoryInefficient
			, UnstableMemoryEfficient
		}
	}

	public static partial class IEnumerableExtensions
	{
		private class ChunkingService <T>
		{
			private readonly ChunkingService<T>.Resources   _resources;
			private readonly ChunkingService<T>.Parameters  _parameters;

			public static ChunkingService<T> Create(
					ChunkingService<T>.Resources   resources
				  , ChunkingService<T>.Parameters  parameters )
			{
				var retVal = new ChunkingService<T>( resources, parameters );
				return retVal;
			}

			private ChunkingService(

			   ChunkingService<T>.Resources    resources
			  , ChunkingService<T>.Parameters  parameters )
			{
				_resources = resources;
				_parameters = parameters;
			}

			public IEnumerable< IEnumerable< T >> Chunk()
			{
				// Only the two enum members are handled; any other value cast to eChunkingMethod
				// throws when the outer sequence is first enumerated.
				switch( _parameters.ChunkingMethod )
				{
					case eChunkingMethod.StableMemoryInefficient:
						return StableChunk();
					case eChunkingMethod.UnstableMemoryEfficient:
						return UnstableChunk();
					default:
						throw new ArgumentOutOfRangeException();
				}
			}

			private IEnumerable< IEnumerable< T >> UnstableChunk()
			{
				// The outer MoveNext moves onto each chunk's first element; YieldBatchElements
				// consumes the rest from the same enumerator. If an inner sequence is skipped, the
				// next chunk starts just one element further on.
				using( var enumerator = _resources.Source.GetEnumerator() )
				{
					while( enumerator.MoveNext() )
					{
						yield return YieldBatchElements( enumerator );
					}
				}
			}

			private IEnumerable<T> YieldBatchElements( IEnumerator<T> sourceEnumerator )
			{
				yield return sourceEnumerator.Current;

				// Takes up to ChunkSize - 1 further elements after the current one. For ChunkSize
				// 3 over a,b,c,d this yields a,b,c, then d. A ChunkSize of 1 or less gives
				// one-element chunks.
				for( var i = 0;
					i < ( _parameters.ChunkSize - 1 ) && sourceEnumerator.MoveNext();
					i++ )
				{
					yield return sourceEnumerator.Current;
				}
			}

			private IEnumerable< IEnumerable< T > > StableChunk()
			{
				var list = new List<T>( _parameters.ChunkSize );
				using( var enumerator = _resources.Source.GetEnumerator() )
				{
					while( enumerator.MoveNext() )
					{
						var current = enumerator.Current;
						list.Add( current );
						// Source a,b,c,d,e with ChunkSize 2 yields [a,b] and [c,d] here, then [e]
						// after the loop. A ChunkSize of 0 never matches, so everything ends up in
						// one final chunk.
						if( list.Count == _parameters.ChunkSize )
						{
							yield return list;
							// A fresh list is needed because the one just yielded stays owned by
							// the caller.
							list = new List<T>( _parameters.ChunkSize );
						}
					}
				}
				if( list.Count > 0 )
				{
					yield return list;
				}
			}

			public class Resources
			{
				public IEnumerable<T> Source
				{
					get;
					set;
				}
			}

			public class Parameters
			{
				public Int32            ChunkSize
				{
					get;
					set;
				}

				public eChunkingMethod  ChunkingMethod
				{
					get;
					set;
				}
			}
		}
	}
}
