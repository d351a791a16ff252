/*
 * Stateless string helpers, mostly extension methods, that normalize whitespace, strip characters
 * that XML, file names or JSON cannot carry, pad and truncate to fixed widths, and format text for
 * display. The class holds no shared state, so methods can be called in any order and from any
 * thread. A few build on one another: CleanWhiteSpaceAndTruncate reuses CleanWhiteSpace,
 * EscapeStringForJSON runs CleanStringForXML first, the JoinVerbose and padding overloads all
 * forward to one full overload, and GetSearchTextWords produces the word array that MatchesText
 * consumes. Null handling differs per method: some return "", some return null, and some throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using RE = System.Text.RegularExpressions;

namespace sollevik
{
    public static class StringHelper
    {
        /// <summary>
        /// Lazy iterator: a null or empty input yields nothing, and the StringReader splits on CR,
        /// LF or CRLF, and is disposed when enumeration ends or the enumerator is disposed.
        /// </summary>
        public static IEnumerable<String> ReadLines(this String s)
        {
            if (String.IsNullOrEmpty(s))
                yield break;

            using (var sr = new StringReader(s))
            {
                String Line;
                while ((Line = sr.ReadLine()) != null)
                    yield return Line;
            }
        }

        public static string CleanWhiteSpace(this string s)
        {
            if (s == null) return "";
            // Any run of whitespace, including tabs and newlines, collapses to one space before
            // the ends are trimmed.
            s = RE.Regex.Replace(s, @"\s+", " ");
            return s.Trim();
        }

        public static string CleanWhiteSpaceAndRemoveCommas(this string s)
        {
            if (s == null) return "";
            s = RE.Regex.Replace(s, @"[\s,]+", " ");
            return s.Trim();
        }

        public static string CleanWhiteSpaceAndRemoveSeparator(this string s, string separator)
        {
            if (s == null) return "";
            // The separator is placed inside the character class as given, and unlike the two
            // methods above the result is not trimmed.
            return RE.Regex.Replace(s, @"[\s" + separator + "]+", " ");
        }

        public static string CleanWhiteSpaceAndTruncate(this string s, int maxLength)
        {
            // Truncation happens after cleaning, so the limit counts collapsed spaces, and null
            // input yields "".
            var cleaned = CleanWhiteSpace(s);
            if (cleaned.Length > maxLength)
                cleaned = cleaned.Substring(0, maxLength);
            return cleaned;
        }

        public static string CleanStringForXML(this string s)
        {
            if (s == null) return "";
            // Surrogates are allowed by the first class, while the second and third alternatives
            // remove a high surrogate with no following low surrogate and a low surrogate with no
            // preceding high surrogate.
            s = RE.Regex.Replace(s, @"[^\x09\x0A\x0D\u0020-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]|" +
                              @"[\uD800-\uDBFF](?![\uDC00-\uDFFF])|" +
                              @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]", "");
            return s.Trim();
        }

        // Removes invalid characters that would cause an XmlSerializer exception
        public static void RemoveInvalidXmlCharacters(this XElement document)
        {
            // Only attribute values are rewritten, recursing through child elements; element text
            // is left as it is.
            foreach (var attribute in document.Attributes())
            {
                var x = attribute.Value;
                if (x.Any(markedUpChar => !IsLegalXmlCharacter(markedUpChar)))
                    attribute.Value = new string(attribute.Value.Where(IsLegalXmlCharacter).ToArray());
            }

            foreach (var childElement in document.Elements())
                childElement.RemoveInvalidXmlCharacters();
        }

        static bool IsLegalXmlCharacter(char c)
        {
            // Surrogate halves fall outside both ranges, so every surrogate char is dropped here,
            // whether paired or not.
            if (c >= 0x20 && c <= 0xD7FF)
                return true;
            if (c >= 0xE000 && c <= 0xFFFD)
                return true;
            return c == '\t' || c == '\n' || c == '\r';
        }

        public static string CleanStringForFileName(this string s)
        {
            // Each disallowed character is replaced everywhere at once with '-', which keeps the
            // length unchanged so the index stays valid; for example "a/b:c" becomes "a-b-c", and
            // null input throws.
            for (var i = 0; i < s.Length; i++)
                if (!Regex.IsMatch(s[i].ToString(), @"^[\w\-\[\]. ]+$"))
                    s = s.Replace(s[i], '-');
            return s;
        }

        public static string CleanNonNumericCharacters(this string s)
        {
            return s == null ? "" : RE.Regex.Replace(s, @"[^\d]", "");
        }

        public static string CleanNonAlphaNumericCharacters(this string s)
        {
            // Removes every non-word character plus underscore, leaving letters and digits.
            return s == null ? "" : RE.Regex.Replace(s, @"[\W|_]", "");
        }

        public static string CleanNonAlphaNumericCharactersPreservingWhitespace(this string s)
        {
            if (s == null)
                return "";
            // Only the space character is kept among whitespace; tabs and newlines are removed.
            var effected = s.Where(c => Char.IsLetterOrDigit(c) || c == ' ');
            var retVal = new string(effected.ToArray());
            return retVal;
        }

        public static string CleanQuotesAndNewLines(this string s)
        {
            if (s == null) return "";

            // Only CRLF pairs become a space; every double quote is removed.
            return s.Replace("\r\n", " ").Replace("\"", "");
        }

        public static string CleanSmartQuotes(this string str)
        {
            // There is no null check, so null input throws.
            str = str.Replace('‘', '\'');
            str = str.Replace('’', '\'');
            str = str.Replace('“', '\"');
            str = str.Replace('”', '\"');
            str = str.Trim();
            return str;
        }

        public static string PadRightAndTruncate(this string s, int Length) { return PadRightAndTruncate(s, Length, ' '); }

        public static string PadRightAndTruncate(this string s, int Length, char chr)
        {
            if (s == null) s = "";
            // The result is always exactly Length characters: "abc" with 5 gives "abc  ", and
            // "abcdef" with 4 gives "abcd".
            if (s.Length > Length) return s.Substring(0, Length);
            else return s.PadRight(Length, chr);
        }

        public static string PadLeftAndTruncate(this string s, int Length) { return PadLeftAndTruncate(s, Length, ' '); }

        public static string PadLeftAndTruncate(this string s, int Length, char chr)
        {
            if (s == null) s = "";
            // Overlong input keeps its first Length characters, just as PadRightAndTruncate does;
            // padding only goes on the left.
            if (s.Length > Length) return s.Substring(0, Length);
            else return s.PadLeft(Length, chr);
        }

        public static string Truncate(this string s, int Length)
        {
            // Unlike the padding methods, null is returned as null.
            if (s == null || s.Length <= Length) return s;
            return s.Substring(0, Length);
        }

        public static string TruncateWithEllipsis(this string s, int Length)
        {
            const string E = "...";

            if (s == null || s.Length <= Length) return s;
            // Example: "Hello world" with 8 gives "Hello..." (5 chars plus 3 dots), and with 2
            // gives "..".
            if (Length <= E.Length) return E.Truncate(Length);
            return s.Substring(0, Length - E.Length) + E;
        }

        public static String[] GetSearchTextWords(String SearchText)
        {
            // Splits on single spaces, so repeated spaces produce empty words, and an empty word
            // matches anywhere in MatchesText.
            return String.IsNullOrEmpty(SearchText) ? new String[] { } : SearchText.Split(' ');
        }

        public static Boolean MatchesText(String[] SearchTextWords, String TargetText)
        {
            if (TargetText == null) return false;

            var p = -1;
            int p2;
            foreach (var word in SearchTextWords)
            {
                // Words must appear in order, case-insensitively, each searched from one past the
                // previous match start, so matches may overlap. For ["foo","bar"] in "Bar foo
                // bar", foo is at 4 and bar is found at 8, giving true. Math.Min keeps the start
                // index within the string, and an empty word array returns true.
                p2 = TargetText.IndexOf(word, Math.Min(p + 1, TargetText.Length), StringComparison.OrdinalIgnoreCase);
                if (p2 < 0)
                    return false;
                p = p2;
            }
            return true;
        }

        public static int Count(this string value, Func<char, bool> predicate)
        {
            int count = 0;

            // Null input throws.
            for (int i = 0; i < value.Length; i++)
                if (predicate(value[i]))
                    count++;

            return count;
        }

        public static bool IsOdd(this string s, bool dafaultToOdd)
        {
            // Scans from the end and decides on the last digit: "12B" gives false from the 2, and
            // a string with no digits returns the default flag.
            for (var i = s.Length - 1; i >= 0; i--)
            {
                var c = s[i];
                if (Char.IsDigit(c))
                {
                    var digit = Int32.Parse(c.ToString());
                    return !(digit % 2 == 0);
                }
            }

            return dafaultToOdd;
        }

        /// <summary>
        /// Splits the on camel casing.
        /// </summary>
        /// <param name="camelCasedString">The input string.</param>
        /// <returns>The input string that has been split on casing</returns>
        /// <example>"SplitOnCasing" becomes "Split On Casing"</example>
        public static string SplitOnCamelCasing(this string camelCasedString)
        {
            if (camelCasedString == null) return null;
            if (camelCasedString.Length < 2) return camelCasedString;

            // add a space before each capitalized letter 
            // (except the first character). 
            var newText = new StringBuilder(camelCasedString.Length + 5);
            var lastChar = camelCasedString[0];
            newText.Append(lastChar);
            for (int i = 1; i < camelCasedString.Length; i++)
            {
                var thisChar = camelCasedString[i];
                // Underscores become spaces and skip the other checks. Otherwise a space goes in
                // at a lower-to-upper change, before the last capital of an acronym followed by a
                // lowercase letter ("XMLParser" gives "XML Parser"), and at any letter/non-letter
                // boundary ("Page2" gives "Page 2").
                if (thisChar == '_')
                    thisChar = ' ';
                else if (Char.IsLower(lastChar) && Char.IsUpper(thisChar))
                    newText.Append(' ');
                else if (Char.IsUpper(lastChar) && Char.IsUpper(thisChar) && i + 1 < camelCasedString.Length && Char.IsLower(camelCasedString[i + 1]))
                    newText.Append(' ');
                else if (Char.IsLetter(lastChar) != Char.IsLetter(thisChar))
                    newText.Append(' ');
                newText.Append(thisChar);
                lastChar = thisChar;
            }
            return newText.ToString();
        }

        public static string TrimMiddleWithEllipsis(this string value, int maxChars)
        {
            if (value == null || value.Length <= maxChars)
                return value;

            if (maxChars < 5)
                throw new ArgumentException("maxChars parameter must be greater than 4");

            // The sides always total maxChars with the three dots: 10 gives 3+3+4, 11 gives 4+3+4,
            // and 5 gives 1+3+1.
            var leftSideChars = (maxChars / 2) - (maxChars % 2 == 0 ? 2 : 1);
            var rightSideChars = (maxChars / 2) - 1;

            return value.Substring(0, leftSideChars) + "..." + value.Substring(value.Length - rightSideChars, rightSideChars);
        }

        public static bool StringsAreTheSame(string string1, string string2)
        {
            // Null counts as empty, so null equals "   " after trimming.
            string1 = string1 ?? "";
            string2 = string2 ?? "";

            string1 = string1.Trim();
            string2 = string2.Trim();

            return string1.Equals(string2, StringComparison.OrdinalIgnoreCase);
        }

        //Standard would be "x, y, and z"
        public static string JoinVerbose(IEnumerable<int> elements)
        {
            // Numbers are converted with the current culture's ToString before joining.
            return StringHelper.JoinVerbose(elements.Select(x => x.ToString()).ToArray(), "and", 0);
        }
        public static string JoinVerbose(string[] elements)
        {
            return StringHelper.JoinVerbose(elements, "and", 0);
        }
        public static string JoinVerbose(string[] elements, string conjunctionWord)
        {
            return StringHelper.JoinVerbose(elements, conjunctionWord, 0);
        }

        public static string JoinVerbose(string[] elements, int nInDetail)
        {
            return StringHelper.JoinVerbose(elements, "and", nInDetail);
        }
        public static string JoinVerbose(string[] elements, string conjunctionWord, int nInDetail)
        {
            if (elements.Length == 0)
                return string.Empty;

            if (elements.Length == 1)
                return elements.Single();

            // Example: five elements with nInDetail 2 become ["a","b","3 more"]; the count is
            // formatted with group separators from the current culture.
            if (nInDetail > 0 && elements.Length > nInDetail)
            {
                var lastElement = string.Format("{0:n0} more", elements.Length - nInDetail);
                elements = elements.Take(nInDetail).Concat(new[] { lastElement }).ToArray();
            }

            // Only the last pair is joined by the conjunction, with no comma before it:
            // ["x","y","z"] gives "x, y and z".
            return string.Format("{0} {1} {2}", string.Join(", ", elements.Take(elements.Length - 1).ToArray()), conjunctionWord, elements.Last());
        }

        public static string EscapeStringForJSON(string s)
        {
            // Runs XML cleaning first, which also trims, then runs the quote, slash and backslash
            // pass before escaping CR and LF.
            s = CleanStringForXML(s);
            // Quote, slash and backslash each get a backslash prefix; null input becomes ""
            // through CleanStringForXML.
            return Regex.Replace(s, "([\"\\\\/])", "\\$1").Replace("\r", "\\r").Replace("\n", "\\n");
        }

        public static List<string> GetSplitLines(int maxChars, string msg)
        {
            var q = new List<string>();

            // A message within the limit is returned whole, untrimmed and unsplit, even if it
            // contains newlines; a null message throws.
            if (msg.Length <= maxChars)
            {
                q.Add(msg);
                return q;
            }

            // Each CR, LF or tab ends a piece, so a CRLF pair also yields an empty piece between
            // its two characters.
            var msgLines = msg.Split('\r', '\n', '\t');
            foreach (var line in msgLines)
            {
                if (line.Length > maxChars)
                {
                    var spl = line.Split(' ');
                    var list = new List<string>();

                    foreach (var s in spl)
                    {
                        if (s.Length <= maxChars)
                            list.Add(s);
                        else
                        {
                            var ss = s;
                            string sss;
                            // A single word longer than maxChars is cut into maxChars-sized
                            // chunks, with the remainder added last.
                            while (ss.Length > maxChars)
                            {
                                var sst = ss.Substring(0, maxChars);
                                list.Add(sst);
                                sss = ss.Substring(maxChars);
                                ss = sss;
                            }
                            if (ss.Length >= 0)
                                list.Add(ss);
                        }
                    }

                    var s2 = "";
                    foreach (var sp1 in list)
                    {
                        // Greedy packing: with maxChars 10, "alpha beta gamma delta" gives
                        // "alpha", "beta gamma", "delta". The leading space from the empty start
                        // is counted in the first comparison and removed by Trim.
                        var s2a = s2 + " " + sp1;
                        if (s2a.Length > maxChars)
                        {
                            q.Add(s2.Trim());
                            s2 = sp1;
                        }
                        else
                            s2 = s2 + " " + sp1;
                    }
                    if (s2.Trim() != "")
                        q.Add(s2.Trim());
                }
                else
                    q.Add(line.Trim());
            }

            return q;
        }


        public static string FixXmlNewlines(string text)
        {
            // fixes newlines with \n only as newlines and fixes it without modifying a \r\n newlines as they would get doubled up.
            return Regex.Replace(text, @"(?<!\r)\n", Environment.NewLine, RegexOptions.Multiline);
        }
    }
}
