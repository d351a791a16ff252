using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;

namespace System.Linq {
    
    public static class EnumerableExtensions {
        public struct Range {
            public readonly int Start, End;
            public int Size { get { return End + 1 - Start; } }
            public Range(int start, int end) { Start = start; End = end; }
        }


        /// <summary>
        /// Returns the gaps between successive numbers, not the runs, so the input should be sorted
        /// ascending. E.g. {1, 5, 6, 10} with minRangeSize 2 gives gaps (2,4) size 3 and (7,9) size
        /// 3. A minRangeSize of 0 is treated as 1.
        /// </summary>
        public static IEnumerable<Range> ToRangesForGaps(this IEnumerable<int> numbers, int minRangeSize, int maxRanges) {
            if (minRangeSize < 0)
                throw new ArgumentException("minRangeSize must be >= 1");
            if (maxRanges < 0)
                throw new ArgumentException("maxRanges must be zero (no limit) or >= 1 (to limit to the top n ranges based on size)");
            if (minRangeSize == 0)
                minRangeSize = 1;

            int? previous = null;
            List<Range> ranges = new List<Range>();
            foreach (var current in numbers) {
                if (previous != null) {
                    // Numbers 1 apart give 0 here, so equal or descending neighbours give a size
                    // below 1 and never form a gap.
                    var gapSize = current - previous.Value - 1;
                    if (gapSize >= minRangeSize) {
                        var gapRange = new Range(previous.Value + 1, current - 1);
                        // Once the list holds maxRanges gaps, the smallest is replaced only when
                        // the incoming gap is larger, so the kept gaps are the largest seen so far.
                        if (maxRanges > 0 && ranges.Count() == maxRanges) {
                            var smallest = ranges.OrderBy(x => x.Size).First();
                            if (smallest.Size < gapRange.Size) {
                                ranges.Remove(smallest); //drops the smallest gap, but only check for it this way when we exceed our size because there's no point in doing it otherwise
                                ranges.Add(gapRange);
                            }
                        } else
                            ranges.Add(gapRange);
                    }
                }
                previous = current;
            }
            // Output runs from the last gap found back to the first, not by size.
            ranges.Reverse();
            return ranges;
        }

        //http://stackoverflow.com/questions/1680930/groups-of-continuous-integers-with-linq-and-c-sharp
        //breaks an enumerable into uninterrupted consecutive ranges.  eg {1, 2, 4, 5, 10, 11} -> [(1,2), (4,5), (10,11)]
        public static IEnumerable<Range> ToRanges(this IEnumerable<int> numbers) {
            int start = 0;
            int end = 0;
            bool hasRange = false;
            foreach (var number in numbers) {
                // A run grows only when the next number is exactly one more; duplicates or a step
                // back start a new run.
                if (hasRange && number == end + 1) { //within existing range: AA
                    end = number;
                    continue;
                }
                if (hasRange)
                    yield return new Range(start, end); // start a new range, former range is at least valid as a closed range: AB
                start = number;
                end = number;
                hasRange = true;
            }

            // Emits the final run, which the loop never closes; an empty input yields nothing.
            if (hasRange)
                yield return new Range(start, end);
        }

        internal class IdentityFunction<TElement> {
            public static Func<TElement, TElement> Instance {
                get { return x => x; }
            }
        }

        public static Dictionary<TKey, TSource> ToDictionaryX<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector) {
            return ToDictionaryX<TSource, TKey, TSource>(source, keySelector, IdentityFunction<TSource>.Instance, null);
        }
        public static Dictionary<TKey, TSource> ToDictionaryX<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, IEqualityComparer<TKey> comparer) {
            return ToDictionaryX<TSource, TKey, TSource>(source, keySelector, IdentityFunction<TSource>.Instance, comparer);
        }
        public static Dictionary<TKey, TElement> ToDictionaryX<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector) {
            return ToDictionaryX<TSource, TKey, TElement>(source, keySelector, elementSelector, null);
        }

        //eNV doesn't allow for a meaningful duplicate key exception in CF, this does:
        public static Dictionary<TKey, TElement> ToDictionaryX<TSource, TKey, TElement>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector, Func<TSource, TElement> elementSelector, IEqualityComparer<TKey> comparer) {
            if (source == null)
                throw new ArgumentNullException("source");
            if (keySelector == null)
                throw new ArgumentNullException("keySelector");
            if (elementSelector == null)
                throw new ArgumentNullException("elementSelector");

            // A null comparer gives the dictionary's default comparer for TKey.
            var dictionary = new Dictionary<TKey, TElement>(comparer);
            TKey key = default(TKey);
            TElement element = default(TElement);
            try {
                // key and element are assigned inside the Add call so the catch can still see the
                // pair that failed.
                foreach (TSource item in source)
                    dictionary.Add(key = keySelector(item), element = elementSelector(item));
            }
            catch (ArgumentException) {
                // dictionary[key] is the value already stored under the duplicate key, so V1 is
                // the new value and V2 the earlier one. An ArgumentException thrown by a selector
                // also lands here.
                throw new ArgumentException(string.Format("Duplicate Key [{0}] V1=[{1}] V2=[{2}]", key, element, dictionary[key]));
            }
            return dictionary;
        }

        //there's no existing, non-destructive way using LINQ to iterate over a pairs in a HashSet so i've made one
        public static IEnumerable<T> Where<T>(this sollevik.HashSet<T> set, Func<T, bool> func) { foreach (var s in set) if (func(s)) yield return s; }


        //http://stackoverflow.com/questions/1651619/optimal-linq-query-to-get-a-random-sub-collection-shuffle
        /// <summary>
        /// Returns a shuffled indexer of the current sequence
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sequence"></param>
        /// <returns></returns>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> sequence) {
            return Shuffle<T>(sequence, null);
        }
        /// <summary>
        /// Returns a shuffled indexer of the current sequence
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="sequence"></param>
        /// <param name="r">A user supplied object for the algorithm to use when determining how to shuffle.  pass a seeded Random object for reproducible shuffling</param>
        /// <returns></returns>
        public static IEnumerable<T> Shuffle<T>(this IEnumerable<T> sequence, Random r) {
            r = r ?? new Random();
            // Copies first so the source is read once and never changed.
            T[] copy = sequence.ToArray();
            for (int i = copy.Length - 1; i >= 0; i--) {
                // Picks from the slots 0..i not yet returned, then moves slot i into j so the
                // returned item is overwritten and each item comes out exactly once.
                int j = r.Next(i + 1);
                yield return copy[j];
                copy[j] = copy[i];
            }
        }

        /// <summary>
        /// Each chunk is a fresh list, so callers may keep earlier chunks. The last one may be
        /// shorter; an empty input yields nothing.
        /// </summary>
        public static IEnumerable<IList<T>> Split<T>(this IEnumerable<T> sequence, int length) {
            List<T> list = new List<T>(length);
            foreach (T item in sequence) {
                list.Add(item);
                if (list.Count == length) {
                    yield return list;
                    list = new List<T>(length);
                }
            }
            if (list.Any())
                yield return list;
        }

        public static IEnumerable<IList<T>> SplitOn<T>(this IEnumerable<T> sequence, Func<T, bool> splitElementCondition) {
            List<T> list = new List<T>();
            foreach (T item in sequence) {
                // Elements matching the condition are dropped, not kept. Leading or repeated
                // separators yield no empty lists.
                if (splitElementCondition(item)) {
                    if (list.Count == 0)
                        continue;
                    yield return list;
                    list = new List<T>();
                    continue;
                }
                list.Add(item);
            }
            if (list.Count > 0)
                yield return list;
        }

        public static IEnumerable<T> ConcatSingle<T>(this IEnumerable<T> sequence, T element) {
            foreach (T item in sequence)
                yield return item;
            yield return element;
        }

        public static IEnumerable<T> PrependSingle<T>(this IEnumerable<T> sequence, T element) {
            yield return element;
            foreach (T item in sequence)
                yield return item;
        }


        //this replaces the pieces of code that looks like: x.Select((v,i) => new {v, i}).Where(p => p.v == "hello! Hey, I'm about to break the serialization process").Select(p => (int?)p.i).FirstOrDefault();
        public static int? IndexOf<T>(this IEnumerable<T> sequence, T value) {
            int i = 0;
            foreach (var item in sequence) {
                // Calls Equals on the item, so a null item in the sequence throws.
                if (item.Equals(value)) return i;
                i++;
            }
            return null;
        }

        public static TSource MinBy<TSource>(this IEnumerable<TSource> source, Func<TSource, IComparable> projectionToComparable) {
            using (var it = source.GetEnumerator()) {
                if (!it.MoveNext()) throw new InvalidOperationException("Sequence is empty.");
                TSource minItem = it.Current;
                IComparable minValue = projectionToComparable(it.Current);
                while (it.MoveNext()) {
                    var val = projectionToComparable(it.Current);
                    // Strict less-than keeps the first of equal minima; MaxBy below likewise keeps
                    // the first of equal maxima.
                    if (val.CompareTo(minValue) < 0) {
                        minItem = it.Current;
                        minValue = val;
                    }
                }
                return minItem;
            }
        }
        public static TSource MaxBy<TSource>(this IEnumerable<TSource> source, Func<TSource, IComparable> projectionToComparable) {
            using (var it = source.GetEnumerator()) {
                if (!it.MoveNext()) throw new InvalidOperationException("Sequence is empty.");
                TSource minItem = it.Current;
                IComparable minValue = projectionToComparable(it.Current);
                while (it.MoveNext()) {
                    var val = projectionToComparable(it.Current);
                    if (val.CompareTo(minValue) > 0) {
                        minItem = it.Current;
                        minValue = val;
                    }
                }
                return minItem;
            }
        }
    }
}

namespace sollevik {
    /// <summary>
    /// Represents a .net 3.5-like HashSet when extended i.e Dictionary<T, bool> which will have the .SelectMany() member and its only function is to be extended to include other terse LINQ functions 
    /// that also must work on HashSets
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class HashSet<T> : Dictionary<T, bool>, ICollection<T>, IEnumerable<T>, System.Collections.IEnumerable {
        public HashSet() { }
        public HashSet(IEnumerable<T> collection) { UnionWith(collection); }
        /// <summary>
        /// The explicit ICollection form ignores whether the key was present, while the public Add
        /// reports it.
        /// </summary>
        void ICollection<T>.Add(T key) { this[key] = true; }
        public bool Add(T key) { if (this.ContainsKey(key)) return false; this[key] = true; return true; }
        public bool Contains(T key) { return this.ContainsKey(key); }
        public void UnionWith(System.Collections.Generic.IEnumerable<T> other) { foreach (var item in other) this[item] = true; }
        /// <summary>
        /// Hides the Dictionary enumerator so foreach yields keys only, not key/value pairs.
        /// </summary>
        public new System.Collections.Generic.IEnumerator<T> GetEnumerator() { foreach (var key in this.Keys) yield return key; }
        public void CopyTo(T[] array, int arrayIndex) { this.Keys.CopyTo(array, arrayIndex); }
        public bool IsReadOnly { get { return false; } }
        public T[] ToArray() { return this.Keys.ToArray(); }
        public IEnumerable<TResult> SelectMany<TResult>(Func<T, IEnumerable<TResult>> selector) { foreach (var item in this.Keys) foreach (var result in selector(item)) yield return result; }
    }
}
