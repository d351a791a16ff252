/*
 * Streams lines lazily from a reader until ReadLine returns null, and writes a sequence of lines,
 * each followed by the writer's line terminator.
 */
using System.Collections.Generic;
using System.IO;

namespace sollevik {
	public static class TextReaderExtensions {
		public static IEnumerable<string> ReadLines(this TextReader reader) {
			for (string line; (line = reader.ReadLine()) != null;) {
				yield return line;
			}
		}
		public static void WriteLines(this TextWriter writer, IEnumerable<string> lines) {
			foreach (string line in lines) {
				writer.WriteLine(line);
			}
		}
	}
}
