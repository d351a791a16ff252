/*
 * Adapts ADO.NET readers and records for LINQ-style use and for typed access in which a database
 * NULL becomes a C# null or default value. AsEnumerable turns a reader into a sequence of rows,
 * the Nullable getters and Field/CoalesceField read single columns, GetRowVersion turns a binary
 * column into a long, and GetColumnInfos captures each column's ordinal, name and CLR type. Every
 * method reads the record's current row, so it has to run while the reader is still positioned on
 * that row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace sollevik {
	public static class DataReaderExtensions {
		/// <summary>
		/// Advances the reader lazily and yields the reader itself for each row, so every element
		/// is the same object. Copy values out, for example with GetValues, before moving to the
		/// next element; a list built from this sequence holds one repeated reference, not
		/// snapshots of rows.
		/// </summary>
		public static IEnumerable<IDataRecord> AsEnumerable(this IDataReader reader) {
			while (reader.Read()) {
				yield return reader;
			}
		}
		public static object[] GetValues(this IDataRecord record) {
			// Sized to FieldCount so that GetValues fills every column of the current row.
			object[] values = new object[record.FieldCount];
			record.GetValues(values);
			return values;
		}
		public static bool? GetBooleanNullable(this IDataRecord record, int ordinal) {
			// Checks IsDBNull first so that a database NULL comes back as null rather than being
			// passed to the typed getter; each Nullable method below repeats this pattern.
			if (!record.IsDBNull(ordinal)) {
				return record.GetBoolean(ordinal);
			} else {
				return null;
			}
		}
		public static short? GetInt16Nullable(this IDataRecord record, int ordinal) {
			if (!record.IsDBNull(ordinal)) {
				return record.GetInt16(ordinal);
			} else {
				return null;
			}
		}
		public static int? GetInt32Nullable(this IDataRecord record, int ordinal) {
			if (!record.IsDBNull(ordinal)) {
				return record.GetInt32(ordinal);
			} else {
				return null;
			}
		}
		public static long? GetInt64Nullable(this IDataRecord record, int ordinal) {
			if (!record.IsDBNull(ordinal)) {
				return record.GetInt64(ordinal);
			} else {
				return null;
			}
		}
		public static DateTime? GetDateTimeNullable(this IDataRecord record, int ordinal) {
			if (!record.IsDBNull(ordinal)) {
				return record.GetDateTime(ordinal);
			} else {
				return null;
			}
		}
		public static decimal? GetDecimalNullable(this IDataRecord record, int ordinal) {
			if (!record.IsDBNull(ordinal)) {
				return record.GetDecimal(ordinal);
			} else {
				return null;
			}
		}
		public static byte? GetByteNullable(this IDataRecord record, int ordinal) {
			if (!record.IsDBNull(ordinal)) {
				return record.GetByte(ordinal);
			} else {
				return null;
			}
		}
		public static char? GetCharNullable(this IDataRecord record, int ordinal) {
			if (!record.IsDBNull(ordinal)) {
				return record.GetChar(ordinal);
			} else {
				return null;
			}
		}
		public static string GetStringNullable(this IDataRecord record, int ordinal) {
			if (!record.IsDBNull(ordinal)) {
				return record.GetString(ordinal);
			} else {
				return null;
			}
		}
		public static T Field<T>(this IDataRecord record, string column) {
			int ordinal = record.GetOrdinal(column);
			// Delegates to the ordinal overload, so lookup by name shares the same null and cast
			// handling.
			return Field<T>(record, ordinal);
		}

		public static SqlColumnInfo[] GetColumnInfos(this IDataRecord r) {
			// Projects every column from 0 to FieldCount-1; the IDataReader overload below builds
			// the same result.
			return Enumerable.Range(0, r.FieldCount).Select(i => new SqlColumnInfo(i, r.GetName(i), r.GetFieldType(i))).ToArray();
		}
		public static SqlColumnInfo[] GetColumnInfos(this IDataReader r) {
			return Enumerable.Range(0, r.FieldCount).Select(i => new SqlColumnInfo(i, r.GetName(i), r.GetFieldType(i))).ToArray();
		}

		public static T Field<T>(this IDataRecord record, int ordinal) {
			object value = record[ordinal];
			// Both null and DBNull give default(T): null for reference and nullable types, and 0
			// or false for value types such as int.
			if (value == null || value == DBNull.Value) {
				return default(T);
			} else {
				try {
					// This is an unboxing cast, so the stored type must match T, or T's underlying
					// type for a Nullable: a boxed int read as Field<long> fails here. The
					// exception is rethrown with the column name, the requested type and the
					// provider's type name, and the original is kept as the inner exception.
					return (T)value;
				} catch (InvalidCastException ex) {
					throw new InvalidCastException(string.Format("Column {0} cannot be converted to type {1}; {0} is actually a {2}", record.GetName(ordinal), typeof(T).Name, record.GetDataTypeName(ordinal)), ex);
				}
			}
		}
		public static long GetRowVersion(this IDataRecord record, string column) {
			// Any value that is not a byte[], including DBNull, becomes null through 'as' and maps
			// to long.MinValue below.
			byte[] result = record[column] as byte[];
			return RowVersionBytesTolong(result);
		}
		public static long RowVersionBytesTolong(byte[] result) {
			if (result == null) {
				return long.MinValue;
			}
			if (result.Length == 0) {
				return 0;
			}
			// Reverses the bytes before BitConverter reads them. Fewer than 8 bytes makes
			// BitConverter throw. With more than 8, only the first 8 bytes of the reversed array
			// are used, which are the last 8 stored.
			return BitConverter.ToInt64(result.Reverse().ToArray(), 0);
		}
		public static T CoalesceField<T>(this IDataRecord record, string column, T replacement) {
			object value = record[column];
			if (value != null && value != DBNull.Value) {
				// Follows the same unboxing rule as Field<T>, but a type mismatch surfaces as a
				// plain InvalidCastException without the column details.
				return (T)value;
			} else {
				return replacement;
			}
		}
		public static bool IsNullOrDBNull(this IDataRecord record, string column) {
			object value = record[column];
			return value == null || value == DBNull.Value;
		}
		/// <summary>
		/// A non-generic variant that returns the raw boxed value, with DBNull normalized to null.
		/// </summary>
		public static object Field(this IDataRecord record, string column) {
			object value = record[column];
			if (value != null && value != DBNull.Value) {
				return value;
			} else {
				return null;
			}
		}

		/// <summary>
		/// An immutable description of one column; its internal constructor means it cannot be
		/// constructed outside this assembly.
		/// </summary>
		public class SqlColumnInfo {
			public readonly int Ordinal;
			public readonly string Name;
			public readonly Type Type;
			internal SqlColumnInfo(int ordinal, string name, Type type) {
				Ordinal = ordinal;
				Name = name;
				Type = type;
			}
		}
	}
}
