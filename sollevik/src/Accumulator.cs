using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace sollevik
{
    /// <summary>
    /// Sums values by key into a dictionary. Entries whose running sum reaches zero are removed, so
    /// a missing key means zero.
    /// </summary>
    public static class Accumulator
    {
        #region Operator handling

        private static class Operator<TValue>
        {
            /// <summary>
            /// Nullable sums are never removed; they are kept as stored values, including null.
            /// </summary>
            internal static bool RemovalCondition(TValue x)
            {
                return !IsNullable && Equals(x, default(TValue));
            }

            internal static bool ShortCircuitCondition(TValue x)
            {
                // Adding a zero, or a null for nullable types, is skipped and never creates a key.
                return Equals(x, default(TValue));
            }

            /// <summary>
            /// Set only for the types registered in the static constructor; any other T gets a
            /// NullReferenceException on first add.
            /// </summary>
            internal static Func<TValue, TValue, TValue> Addition;
            /// <summary>
            /// True only for Nullable&lt;T&gt;; reference types and plain structs give false.
            /// </summary>
            private static readonly bool IsNullable = typeof(TValue).IsValueType && !ReferenceEquals(Nullable.GetUnderlyingType(typeof(TValue)), null);
        }

        static Accumulator()
        {
            Operator<int>.Addition = (a, b) => a + b;
            Operator<long>.Addition = (a, b) => a + b;
            Operator<float>.Addition = (a, b) => a + b;
            Operator<double>.Addition = (a, b) => a + b;
            Operator<decimal>.Addition = (a, b) => a + b;
            Operator<CaseQty>.Addition = (a, b) => a + b;
            Operator<Money4Long>.Addition = (a, b) => a + b;
        }

        /// <summary>
        /// A missing sum counts as zero. b is never null here because null values are skipped
        /// before this is called.
        /// </summary>
        private static T Add<T>(T? a, T? b) where T : struct
        {
            return Operator<T>.Addition(a ?? default(T), b.Value);
        }
        #endregion Operator handling

        #region Nullable value types
        public static IDictionary<TKey, TValue?> MakeAccumulator<TKey, TValue, TSource>(
            this IEnumerable<TSource> sourceSequence, // The actual ultimate source of accumulating values.
            Func<TSource, TKey> keySelector, // Used to select keys from the source.
            Func<TSource, TValue?> valueSelector // Used to select values from the source.
        )
            where TValue : struct
        {
            var accumulator = new Dictionary<TKey, TValue?>();
            Accumulate(accumulator, sourceSequence, keySelector, valueSelector);

            return accumulator;
        }

        /// <summary>Mechanism to deal with any amount of byte elements represented by another set of elements that can be keyed and valued.</summary>
        /// <param name="accumulator">Accumulating set.</param>
        /// <param name="sequenceToAccumulate">Sequence of TSources to be keyed and accumulated.</param>
        /// <param name="keySelector">Selector function to extract the key from an element of the sequenceToAccumulate set.</param>
        /// <param name="valueSelector">Selector function to extract the value from an element of the sequenceToAccumulate set.</param>
        public static void Accumulate<TKey, T, TSource>(this IDictionary<TKey, T?> accumulator, IEnumerable<TSource> sequenceToAccumulate, Func<TSource, TKey> keySelector, Func<TSource, T?> valueSelector) where T : struct
        {
            Accumulate(accumulator, sequenceToAccumulate.Select(x => new KeyValuePair<TKey, T?>(keySelector(x), valueSelector(x))));
        }

        /// <summary>Mechanism to deal with any amount of byte elements represented by another set of elements that can be keyed and valued corresponding to the KeyValuePair elements.</summary>
        /// <param name="accumulator">Accumulating set.</param>
        /// <param name="keyedValues">KeyValuePair sequence.</param>
        public static void Accumulate<TKey, T>(this IDictionary<TKey, T?> accumulator, IEnumerable<KeyValuePair<TKey, T?>> keyedValues) where T : struct
        {
            foreach (var item in keyedValues)
                Accumulate(accumulator, item.Key, item.Value);
        }

        /// <summary>Mechanism to deal with any amount of byte elements represented by another set of elements that can be keyed and valued.</summary>
        /// <param name="accumulator">Accumulating set.</param>
        /// <param name="key">Key to epitomize.</param>
        /// <param name="value">Value to accumulate.</param>
        /// <remarks>The T of value is based on the definition of the TValue of the accumulator.</remarks>
        public static void Accumulate<TKey, T>(this IDictionary<TKey, T?> accumulator,
            TKey key,
            T? value)
            where T : struct
        {
            // This short-circuit eliminates key/value pairs that define values to add that are of value 0.
            // This means that a Sum of TKey, TValue[] where TValue[0] is always 0 result will require no keys to
            // ever be added to the set.
            if (Operator<T?>.ShortCircuitCondition(value)) return;

            // GetOrDefault precludes the 'default' semantics from not applying... The 'default'
            // will never be used as the 'zero' element because GetOrDefault will guarantee an
            // add when needed against the TValue zero.
            var newSum = Add(accumulator.GetOrDefault(key), value);

            // The property of removing any assignments to a zero-valued key means that you
            // can't test a key to find out if it exists or not, without a TryGetValue.
            if (Operator<T?>.RemovalCondition(newSum))
            {
                accumulator.Remove(key);

                return;
            }

            accumulator[key] = newSum;
        }

        /// <summary>Mechanism to deal with any amount of byte elements represented by another set of elements that can be keyed and valued.</summary>
        /// <param name="accumulator">Accumulating set.</param>
        /// <param name="sequenceToAccumulate">Sequence of TSources to be keyed and accumulated.</param>
        /// <param name="keySelector">Selector function to extract the key from an element of the sequenceToAccumulate set.</param>
        /// <param name="valueSelector">Selector function to extract the value from an element of the sequenceToAccumulate set.</param>
        public static void Accumulate<TKey, T, TSource>(this IDictionary<TKey, T?> accumulator,
            IEnumerable<TSource> sequenceToAccumulate,
            Func<TSource, TKey> keySelector,
            Func<TSource, T> valueSelector)
            where T : struct
        {
            Accumulate(accumulator, sequenceToAccumulate.Select(x => new KeyValuePair<TKey, T?>(keySelector(x), valueSelector(x))));
        }

        /// <summary>Mechanism to deal with any amount of byte elements represented by another set of elements that can be keyed and valued corresponding to the KeyValuePair elements.</summary>
        /// <param name="accumulator">Accumulating set.</param>
        /// <param name="keyedValues">KeyValuePair sequence.</param>
        public static void Accumulate<TKey, T>(this IDictionary<TKey, T?> accumulator, IEnumerable<KeyValuePair<TKey, T>> keyedValues) where T : struct
        {
            foreach (var item in keyedValues)
                Accumulate(accumulator, item.Key, item.Value);
        }
        #endregion Nullable value types

        #region Value types
        // A duplicate of the IDictionary<Tkey, TValue?>.Accumulate(TKey, TValue?) method
        // but without the Nullable TValue.
        private static T Add<T>(T a, T b)
        {
            return Operator<T>.Addition(a, b);
        }

        public static IDictionary<TKey, TValue> MakeAccumulator<TKey, TValue, TSource>(
            this IEnumerable<TSource> sourceSequence, // The actual ultimate source of accumulating values.
            Func<TSource, TKey> keySelector, // Used to select keys from the source.
            Func<TSource, TValue> valueSelector // Used to select values from the source.
        )
            where TValue : struct
        {
            var accumulator = new Dictionary<TKey, TValue>();
            Accumulate(accumulator, sourceSequence, keySelector, valueSelector);

            return accumulator;
        }

        /// <summary>Mechanism to deal with any amount of byte elements represented by another set of elements that can be keyed and valued.</summary>
        /// <param name="accumulator">Accumulating set.</param>
        /// <param name="sequenceToAccumulate">Sequence of TSources to be keyed and accumulated.</param>
        /// <param name="keySelector">Selector function to extract the key from an element of the sequenceToAccumulate set.</param>
        /// <param name="valueSelector">Selector function to extract the value from an element of the sequenceToAccumulate set.</param>
        public static void Accumulate<TKey, T, TSource>(this IDictionary<TKey, T> accumulator, IEnumerable<TSource> sequenceToAccumulate, Func<TSource, TKey> keySelector, Func<TSource, T> valueSelector) where T : struct
        {
            Accumulate(accumulator, sequenceToAccumulate.Select(x => new KeyValuePair<TKey, T>(keySelector(x), valueSelector(x))));
        }

        /// <summary>Mechanism to deal with any amount of byte elements represented by another set of elements that can be keyed and valued corresponding to the KeyValuePair elements.</summary>
        /// <param name="accumulator">Accumulating set.</param>
        /// <param name="keyedValues">KeyValuePair sequence.</param>
        public static void Accumulate<TKey, T>(this IDictionary<TKey, T> accumulator, IEnumerable<KeyValuePair<TKey, T>> keyedValues) where T : struct
        {
            foreach (var item in keyedValues)
                Accumulate(accumulator, item.Key, item.Value);
        }

        /// <summary>Mechanism to deal with any amount of byte elements represented by another set of elements that can be keyed and valued.</summary>
        /// <param name="accumulator">Accumulating set.</param>
        /// <param name="key">Key to epitomize.</param>
        /// <param name="value">Value to accumulate.</param>
        /// <remarks>The T of value is based on the definition of the TValue of the accumulator.</remarks>
        public static void Accumulate<TKey, T>(this IDictionary<TKey, T> accumulator,
            TKey key,
            T value)
            where T : struct
        {
            // This short-circuit eliminates key/value pairs that define values to add that are of value 0.
            // This means that a Sum of TKey, TValue[] where TValue[0] is always 0 result will require no keys to
            // ever be added to the set.
            if (Operator<T>.ShortCircuitCondition(value)) return;

            // GetOrDefault precludes the 'default' semantics from not applying... The 'default'
            // will never be used as the 'zero' element because GetOrDefault will guarantee an
            // add when needed against the TValue zero.
            var newSum = Add(accumulator.GetOrDefault(key), value);

            // The property of removing any assignments to a zero-valued key means that you
            // can't test a key to find out if it exists or not, without a TryGetValue.
            if (Operator<T>.RemovalCondition(newSum))
            {
                accumulator.Remove(key);

                return;
            }

            accumulator[key] = newSum;
        }
        #endregion
        #region Dictionaries
        public static IDictionary<TKey, T?> MakeWithNullableValues<TKey, T>() where T : struct
        {
            // Throws early for a value type that has no registered addition, rather than failing
            // on first add.
            if (ReferenceEquals(null, Operator<T>.Addition))
                throw new NotSupportedException();

            return new Dictionary<TKey, T?>();
        }

        public static IDictionary<TKey, T> Make<TKey, T>() where T : struct
        {
            if (ReferenceEquals(null, Operator<T>.Addition))
                throw new NotSupportedException();

            return new Dictionary<TKey, T>();
        }
        #endregion
    }
}
