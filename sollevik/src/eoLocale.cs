/*
 * Localization entry points that pass text through unchanged. Every Translated and GetText
 * overload returns its input and ignores the translator hint, and the captions are fixed English
 * strings. Format is string.Format, so it uses the current culture.
 */
namespace sollevik {
	public static class eoLocale {
		public static string Translated(string s) {
			return s;
		}
		public static string Translated(string s, string hintForTranslator) {
			return s;
		}
		static string GetTranslatedString(string str) {
			return str;
		}

		public static string GetText(string str) {
			return str;
		}
		public static string GetText(string str, string hintForTranslator) {
			return str;
		}
		public static string Format(string fmt, params object[] args) {
			return string.Format(fmt, args);
		}
		public static string OKText { get { return "OK"; } }
		public static string CancelText { get { return "Cancel"; } }
		public static string YesText { get { return "Yes"; } }
		public static string NoText { get { return "No"; } }
		public static string ErrorText { get { return "Error"; } }
		public static string NoticeText { get { return "Notice"; } }
		public static string QuestionText { get { return "Question"; } }
		public static string CheckMark { get { return "✓"; } }
		public static string DoneText { get { return "Done"; } }
		public static string PluralText(int number, string single, string plural) {
			// Only exactly 1 selects the singular, so 0, 2 and 1.5 all take the plural; the double
			// and decimal overloads compare the same way.
			return number == 1 ? single : plural;
		}
		public static string PluralText(double number, string single, string plural) {
			return number == 1 ? single : plural;
		}
		public static string PluralText(decimal number, string single, string plural) {
			return number == 1 ? single : plural;
		}
	}
}
