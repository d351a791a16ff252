using System;
using System.Text;

namespace MobileDatabase
{
    /// <summary>
    /// Small helpers the download and upload code call on plain values.
    /// </summary>
    internal static class Extensions
    {
        /// <summary>
        /// 0 means "none" in many download fields.
        /// </summary>
        public static int? NullIfZero(this int value)
        {
            return value == 0 ? (int?)null : value;
        }

        /// <summary>
        /// Stores the record under its own RecNid.
        /// </summary>
        public static void Add<T>(this sollevik.RecNidArray<T> array, T record) where T : sollevik.IRecNid
        {
            array[record.RecNid] = record;
        }

        /// <summary>
        /// The length of an array that may be null (null counts as empty).
        /// </summary>
        public static int SafeLength<T>(this T[] array)
        {
            return array == null ? 0 : array.Length;
        }

        /// <summary>
        /// The message and stack trace of the exception and of each inner exception, outermost
        /// first, for the bad-line records of an upload.
        /// </summary>
        public static string GetExceptionMessageAndFullStackTrace(this Exception ex)
        {
            var sb = new StringBuilder();
            for (var e = ex; e != null; e = e.InnerException)
            {
                if (sb.Length > 0)
                    sb.AppendLine("--- inner exception ---");
                sb.AppendLine(e.GetType().FullName + ": " + e.Message);
                sb.AppendLine(e.StackTrace);
            }
            return sb.ToString();
        }
    }
}
