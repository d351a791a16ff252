using System.Collections.Generic;

namespace MobilePrinting
{
    public static partial class Spooler
    {
        /// <summary>
        /// Groups words into lines of at most width characters when joined by single spaces; a word longer than
        /// width gets a line of its own. For example "A BB CCC" at width 4 gives "A BB" and "CCC".
        /// </summary>
        internal static IEnumerable<IEnumerable<string>> WordWrap(this IEnumerable<string> words, int width)
        {
            var line = new List<string>();
            var length = 0;
            foreach (var word in words)
            {
                if (line.Count > 0 && length + 1 + word.Length > width)
                {
                    yield return line;
                    line = new List<string>();
                    length = 0;
                }
                length += (line.Count > 0 ? 1 : 0) + word.Length;
                line.Add(word);
            }
            if (line.Count > 0)
                yield return line;
        }
    }
}
