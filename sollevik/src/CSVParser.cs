/*
 * Converts objects to comma-separated lines and back. Each public property maps to one field by
 * its position in the list that reflection returns for the type. Writing reads every property
 * value through ToString, turns null into an empty field, and backslash-escapes commas,
 * backslashes and line breaks. Reading splits a line on unescaped commas, undoes those escapes and
 * parses each field into the matching property type. Field failures are gathered into a
 * CSVLineInfo instead of being thrown; GetItemsFromCSVLines turns the first failing line into a
 * ParseException, thrown only once the whole input has been read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace sollevik {
  public static class CSVParser {

    /// <summary>
    /// Reports the first line that failed to parse. NumberOfAdditionalErrors counts later failing
    /// lines, not extra bad fields, so the message lists only the bad fields of that first line.
    /// </summary>
    public class ParseException : Exception {
      public int NumberOfAdditionalErrors { get; set; }
      public readonly int LineNumber;
      public readonly string Line;
      public readonly FieldError[] Errors;
      public readonly PropertyInfo[] PropertyInfos;
      public ParseException(int lineNumber, string line, FieldError[] errors, PropertyInfo[] propertyInfos) {
        LineNumber = lineNumber;
        Line = line;
        Errors = errors;
        PropertyInfos = propertyInfos;
      }
      public override string Message {
        get {
          var fieldNames = string.Join(",", PropertyInfos.Select(x => x.Name).ToArray());
          var badFieldNames = string.Join(",", Errors.Select(x => x.FieldName).ToArray());
          var message = string.Format("Line {0}: '{1}'\r\nAllFields={2}\r\nBadFields={3}", LineNumber, Line, fieldNames, badFieldNames);
          return message;
        }
      }
    }

    public class FieldError {
      public readonly string FieldName;
      public readonly Exception ex;
      public FieldError(string fieldName, Exception ex) {
        FieldName = fieldName;
        this.ex = ex;
      }
    }

    public class CSVLineInfo<T> {
      /// <summary>
      /// A shared empty array keeps Errors from ever being null, so HasErrors needs no null check.
      /// </summary>
      private static FieldError[] NoErrors = new FieldError[0];
      public bool HasErrors { get { return Errors.Any(); } }
      public readonly int LineNumber;
      public readonly string Line;
      public readonly T Result;
      public readonly FieldError[] Errors;
      public readonly PropertyInfo[] PropertyInfos;
      public CSVLineInfo(int lineNumber, string line, T result, FieldError[] errors, PropertyInfo[] propertyInfos) {
        LineNumber = lineNumber;
        Line = line;
        Result = result;
        Errors = errors !=  null ? errors : NoErrors;
        PropertyInfos = propertyInfos;
      }
    }

    public static string GetCSVLine(object item) {
      return GetCSVLine(GetFields(item));
    }
    public static IEnumerable<string> GetCSVLines<T>(IEnumerable<T> items) where T: new() {
      return items.Select(x => GetCSVLine(x));
    }
    private static string GetCSVLine(IEnumerable<string> fields) {
      // Each field is escaped before joining, so a comma inside a value gets a backslash in front
      // and is not taken as a separator when GetFields(string) reads it back.
      return string.Join(",", fields.Select(x => GetEscapedField(x)).ToArray());
    }

    /// <summary>
    /// Lazy: items are yielded only until the first line with errors. Later lines are still parsed,
    /// just to count failures, and the exception is thrown when enumeration reaches the end, so a
    /// caller may already have consumed the good items.
    /// </summary>
    public static IEnumerable<T> GetItemsFromCSVLines<T>(IEnumerable<string> csvLines) where T : new() {
      ParseException bigException = null;
      foreach (var t in GetCSVLineInfos<T>(csvLines)) {
        if (t.Errors.Any()) {
          if (bigException == null) {
            bigException = new ParseException(t.LineNumber, t.Line, t.Errors, t.PropertyInfos);
          } else {
            bigException.NumberOfAdditionalErrors++;
          }
        }
        if (bigException == null) {
          yield return t.Result;
        }
      }
      if (bigException != null) {
        throw bigException;
      }
    }

    public static CSVLineInfo<T> GetCSVLineInfo<T>(string csvLine) where T: new() {
      // Single succeeds because GetCSVLineInfos yields exactly one info per input line, even for
      // an empty line.
      return GetCSVLineInfos<T>(new string[] { csvLine }).Single();
    }

    public static IEnumerable<CSVLineInfo<T>> GetCSVLineInfos<T>(IEnumerable<string> csvLines) where T : new() {
      var t = typeof(T);
      var props = t.GetProperties();
      // Computed once per enumeration so every line reuses the property list and the Nullable
      // flags; index i here matches index i of props.
      var isNullables = props.Select(x => x.PropertyType).Select(type => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)).ToArray();
      // Line numbers are 1-based and count every input line, empty ones included.
      var lineNumber = 0;
      foreach (var line in csvLines) {
        lineNumber++;
        yield return GetCSVLineInfoCore<T>(props, isNullables, lineNumber, line);
      }
    }
    private static CSVLineInfo<T> GetCSVLineInfoCore<T>(PropertyInfo[] propertyInfos, bool[] isNullables, int lineNumber, string line) where T : new() {
      var errors = new List<FieldError>();
      // An empty or null line yields no fields, so nothing is set and the result keeps every
      // default with no errors.
      var fields = GetFields(line).ToArray();
      var result = new T();
      for (var i = 0; i < fields.Length; i++) {
        PropertyInfo p = propertyInfos[i];
        var field = (i < fields.Length) ? fields[i] : "";
        var t = p.PropertyType;
        var name = p.Name;
        try {
          // Strings take the raw field, so an empty field becomes an empty string rather than
          // null.
          if (t == typeof(string)) {
            p.SetValue(result, field, null);
            continue;
          }
          // An empty field leaves a Nullable property null; on any other non-string type it is
          // recorded as a Missing value error.
          if (string.IsNullOrEmpty(field)) {
            if (isNullables[i]) {
              continue;
            } else {
              throw new Exception("Missing value");
            }
          }
          #region int types
          // Plain and Nullable forms share a branch because SetValue receives the boxed parsed
          // value, which fits either property type.
          if (t == typeof(long) || t == typeof(Nullable<long>)) {
            p.SetValue(result, long.Parse(field), null);
          } else if (t == typeof(int) || t == typeof(Nullable<int>)) {
            p.SetValue(result, int.Parse(field), null);
          } else if (t == typeof(short) || t == typeof(Nullable<short>)) {
            p.SetValue(result, short.Parse(field), null);
          } else if (t == typeof(byte) || t == typeof(Nullable<byte>)) {
            p.SetValue(result, byte.Parse(field), null);
          } else if (t == typeof(ulong) || t == typeof(Nullable<ulong>)) {
            p.SetValue(result, ulong.Parse(field), null);
          } else if (t == typeof(uint) || t == typeof(Nullable<uint>)) {
            p.SetValue(result, uint.Parse(field), null);
          } else if (t == typeof(ushort) || t == typeof(Nullable<ushort>)) {
            p.SetValue(result, ushort.Parse(field), null);
          } else if (t == typeof(DateTime) || t == typeof(Nullable<DateTime>)) {
            // Parsing uses the current culture, as ToString does when writing, so dates and
            // numbers round-trip only under the same culture.
            p.SetValue(result, DateTime.Parse(field), null);
          } else {
            // Types such as bool, double or decimal land here and become a field error, not an
            // exception thrown to the caller.
            throw new Exception(string.Format("Unsupported PropertyType {0}", t.ToString()));
          }
          #endregion
        } catch (Exception ex) {
          // Each failure is caught per field, so one bad field does not stop the rest of the line
          // from being set.
          errors.Add(new FieldError(name, ex));

        }
      }
      return new CSVLineInfo<T>(lineNumber, line, result, errors.ToArray(), propertyInfos);
    }
    
    /// <summary>
    /// Yields values in the order GetProperties gives them, which is the same order the reader
    /// assigns them in, writing null as an empty field.
    /// </summary>
    private static IEnumerable<string> GetFields(object item) {
      Type t = item.GetType();
      foreach (var p in t.GetProperties()) {
        var v = p.GetValue(item, null);
        if (v == null) {
          yield return "";
        } else {
          yield return v.ToString();
        }
      }
    }
    /// <summary>
    /// Reverses GetEscapedField: a backslash makes the next character literal, and n, r and t after
    /// it become line feed, carriage return and tab. Example: the text a\,b,c yields the fields
    /// 'a,b' and 'c'.
    /// </summary>
    private static IEnumerable<string> GetFields(string csvLine) {
      if (!string.IsNullOrEmpty(csvLine)) {
        var buffer = new StringBuilder();
        var escaping = false;
        foreach (var c in csvLine) {
          if (escaping) {
            escaping = false;
            if (c == 'n') {
              buffer.Append('\n');
            } else if (c == 'r') {
              buffer.Append("\r");
            } else if (c == 't') {
              buffer.Append("\t");
            } else {
              buffer.Append(c);
            }
          } else if (c == '\\') {
            escaping = true;
          } else if (c == ',') {
            yield return buffer.ToString();
            buffer = new StringBuilder();
          } else {
            buffer.Append(c);
          }
        }
        // The last field has no comma after it, so it is emitted after the loop; a line ending in
        // a comma therefore yields a final empty field.
        yield return buffer.ToString();
      }
    }
    /// <summary>
    /// Backslash is escaped too, so the reader never mistakes a literal backslash for the start of
    /// an escape.
    /// </summary>
    private static string GetEscapedField(string field) {
      var sb = new StringBuilder();
      foreach(var c in field) {
        if (c == ',') {
          sb.Append("\\,");
        } else if (c == '\\') {
          sb.Append("\\\\");
        } else if (c == '\n') {
          sb.Append("\\n");
        } else if (c == '\r') {
          sb.Append("\\r");
        } else if (c == '\t') {
          sb.Append("\\t");
        } else {
          sb.Append(c);
        }
      }
      return sb.ToString();
    }

  }
}
