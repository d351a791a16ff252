/*
 * Parses a compact period expression into an ordered list of modifiers and applies them to a date
 * range. A relative part is a sign, a number from 1 to 999 and a unit letter (d, w, m, q or y),
 * and it shifts the range. An absolute part is a unit letter followed by a number, and it replaces
 * the range with that period as computed from the basis date. Parsing happens eagerly in the
 * constructor, so bad syntax throws a MessageException there, and GetErrorMessageForleadInString
 * relies on that to validate text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace sollevik {
	/// <summary>
	/// When combined with a ShortDate we can produce a ShortDateRange
	/// based on relative operations like "+3d" meaning "three days after,"
	/// "-2w" meaning "two weeks ago" (and before present.)  But if the
	/// modifier is absolute, for example "d33" meaning day 33 of 2018,
	/// then the ShortDate is ignored - it's merely parsed - and the
	/// ShortDateRange is absolute.
	/// </summary>
	public struct PeriodModifier {
		/// <summary>
		/// Null for the default value, including Zero; IsZero, ToString and GetAdjustedDateRange
		/// all treat null as having no modifiers.
		/// </summary>
		readonly Modifier[] _modifiers;

		static System.Collections.Generic.IEnumerable<Modifier> GetModifiers(string expression) {
			if (expression != null) {
				// All whitespace is removed first, so "+3 d" parses like "+3d", and error messages
				// quote the stripped text.
				expression = Regex.Replace(expression, @"\s+", "");
				bool sawAbsoluteModifier = false;
				for (int i = 0; i < expression.Length;) {
					char chr = expression[i];
					if (chr == '+' || chr == '-') {
						char sign = chr;
						i++;
						int length = 0;
						// Collects the run of digits after the sign; the character after the run
						// must exist, and it is taken as the unit letter.
						while (i + length < expression.Length && char.IsDigit(expression[i + length])) {
							length++;
						}
						if (length == 0) {
							throw new MessageException("Syntax error");
						}
						if (i + length == expression.Length) {
							throw new MessageException("Syntax error");
						}
						char terminator = expression[i + length];
						// Only digits reach this point, so qty is never negative here. A digit run
						// too long for an int makes int.Parse throw OverflowException instead of
						// MessageException.
						int qty = int.Parse(expression.Substring(i, length));
						if (qty < -999 || qty > 999) {
							throw new MessageException("Syntax error");
						}
						if (qty == 0) {
							throw new MessageException("Syntax error - cannot use +0 or -0");
						}
						if (sign == '-') {
							qty = -qty;
						}
						eShortDateRangeType modifierType = GetModifierType(terminator);
						yield return new Modifier(modifierType, qty, eModifierRelativity.Relative);
						// Skips past the digits and the unit letter. Example: "-2w" yields IsoWeek
						// with a qty of -2.
						i += length + 1;
					} else if (char.IsLetter(chr)) {
						eShortDateRangeType modifierType = GetModifierType(chr);
						i++;
						int length = 0;
						while (i + length < expression.Length && char.IsDigit(expression[i + length])) {
							length++;
						}
						if (length == 0) {
							throw new MessageException("Syntax error");
						}
						int qty = int.Parse(expression.Substring(i, length));
						// The range checks run only for positive numbers, so a 0, as in "d0", goes
						// on to the ShortDateRange factory.
						if (qty > 0) {
							switch (modifierType) {
								case eShortDateRangeType.Day:
									if (qty > 366) { throw new MessageException("Day must be from 1 to 366"); }
									break;
								case eShortDateRangeType.IsoWeek:
									if (qty > 53) { throw new MessageException("Week must be from 1 to 53"); }
									break;
								case eShortDateRangeType.Month:
									if (qty > 13) { throw new MessageException("Month must be from 1 to 13"); }
									break;
								case eShortDateRangeType.Quarter:
									if (qty > 4) { throw new MessageException("Quarter must be from 1 to 4"); }
									break;
								case eShortDateRangeType.Year:
									if (qty < 2_000 || qty > 2_099) { throw new MessageException("Year must be from 2000 to 2099"); }
									break;
							}
						}
						// Only one absolute period is allowed. This check comes after the range
						// tests, so "m2d400" reports the day range error rather than this one.
						if (sawAbsoluteModifier) {
							throw new MessageException("Cannot have two or more time periods");
						}
						sawAbsoluteModifier = true;
						yield return new Modifier(modifierType, qty, eModifierRelativity.Absolute);
						// There is no terminator to skip, so the cursor stops right after the
						// digits and the next character starts a new part, as in "m3+1d".
						i += length;
					} else {
						throw new MessageException(string.Format("'{0}' is an invalid expression. Did not expect '{1}' after '{2}'", expression, chr, expression.Substring(0, i)));
					}
				}
			}
		}
		static eShortDateRangeType GetModifierType(char modifierCharacter) {
			switch (modifierCharacter) {
				case 'd':
					return eShortDateRangeType.Day;
				case 'w':
					return eShortDateRangeType.IsoWeek;
				case 'm':
					return eShortDateRangeType.Month;
				case 'q':
					return eShortDateRangeType.Quarter;
				case 'y':
					return eShortDateRangeType.Year;
				default:
					// Letters are case-sensitive, so "D" ends up here.
					throw new MessageException(string.Format("Syntax error - expected d, w, m, q or y - not '{0}'", modifierCharacter));
			}
		}

		public PeriodModifier(string expression) {
			// ToArray forces the lazy iterator, so every syntax error surfaces during construction
			// rather than on first use.
			_modifiers = GetModifiers(expression).ToArray();
		}
		public bool IsZero { get { return _modifiers == null || _modifiers.Length == 0; } }
		public override string ToString() {
			if (_modifiers == null) {
				return "";
			}
			// Renders a normalized form with upper-case units; for example, "m3 +1d" becomes
			// "M3+1D".
			return string.Join("", _modifiers.Select(x => x.ToString()).ToArray());
		}
		public ShortDateRange GetAdjustedDateRange(ShortDate basisDate, ShortDateRange dateRange) {
			if (_modifiers == null) {
				return dateRange;
			} else {
				// Modifiers are applied from left to right. An absolute part ignores the incoming
				// range and builds its result from basisDate, so anything applied before it is
				// discarded: "+1d m3" gives month 3 alone, while "m3+1d" gives month 3 shifted by
				// one day.
				foreach (var modifier in _modifiers) {
					if (modifier.IsAbsolute) {
						dateRange = modifier.GetAbsoluteDateRange(basisDate, dateRange);
					} else {
						dateRange = modifier.GetRelativeDateRange(dateRange);
					}
				}
			}
			// Combine the above with whatever is being modified:
			return dateRange;
		}
		public static string GetErrorMessageForleadInString(string expression) {
			try {
				new PeriodModifier(expression);
				return null;
			} catch (MessageException ex) {
				// A MessageException carries the specific parse message. Any other exception, such
				// as an overflow from a long run of digits, falls through to the general help text
				// below.
				return ex.Message;
			} catch {
				return "+2p means to add two full periods (weeks or months); -2y means to subtract two years - +/- number followed by one of dwmyp for days/weeks/month/year/period";
			}
		}

		/// <summary>
		/// A default struct with null modifiers, so GetAdjustedDateRange returns its input
		/// unchanged.
		/// </summary>
		public static PeriodModifier Zero = new PeriodModifier();

		/// <summary>
		/// One parsed part: its unit, its quantity (signed for relative parts) and whether it is
		/// relative or absolute.
		/// </summary>
		struct Modifier {
			public readonly eShortDateRangeType ModifierType;
			public readonly int Qty;
			readonly eModifierRelativity _modifierRelativity;
			public bool IsRelative { get { return _modifierRelativity == eModifierRelativity.Relative; } }
			public bool IsAbsolute { get { return _modifierRelativity == eModifierRelativity.Absolute; } }
			public Modifier(eShortDateRangeType modifierType, int qty, eModifierRelativity modifierRelativity) {
				ModifierType = modifierType;
				Qty = qty;
				_modifierRelativity = modifierRelativity;
			}
			public override string ToString() {
				char terminator;
				switch (ModifierType) {
					case eShortDateRangeType.Day:
						terminator = 'D';
						break;
					case eShortDateRangeType.IsoWeek:
						terminator = 'W';
						break;
					case eShortDateRangeType.Month:
						terminator = 'M';
						break;
					case eShortDateRangeType.Quarter:
						terminator = 'Q';
						break;
					case eShortDateRangeType.Year:
						terminator = 'Y';
						break;
					default:
						throw new ArgumentException(string.Format("Unknown ModifierType={0}", ModifierType));
				}
				if (IsAbsolute) {
					return string.Format("{0}{1}", terminator, Qty);
				} else {
					// The custom format always writes a sign: 3 becomes "+3D" and -2 becomes
					// "-2D".
					return string.Format("{0}{1}", Qty.ToString("+#;-#;+0"), terminator);
				}
			}
			public ShortDateRange GetAbsoluteDateRange(ShortDate basisDate, ShortDateRange dateRange) {
				switch (ModifierType) {
					case eShortDateRangeType.Day:		return ShortDateRange.FromDay(basisDate, Qty);
					case eShortDateRangeType.IsoWeek:	return ShortDateRange.FromIsoWeek(basisDate, Qty);
					case eShortDateRangeType.Month:		return ShortDateRange.FromMonth(basisDate, Qty);
					case eShortDateRangeType.Quarter:	return ShortDateRange.FromQuarter(basisDate, Qty);
					case eShortDateRangeType.Year:		return ShortDateRange.FromYear(basisDate, Qty);
					default: throw new ArgumentException(ModifierType.ToString());
				}
			}
			public ShortDateRange GetRelativeDateRange(ShortDateRange dateRange) {
				switch (ModifierType) {
					// Shifts the range by the signed quantity in the modifier's unit; a negative
					// qty moves it earlier.
					case eShortDateRangeType.Day:		return dateRange.AddDays(Qty);
					case eShortDateRangeType.IsoWeek:	return dateRange.AddWeeks(Qty);
					case eShortDateRangeType.Month:		return dateRange.AddMonths(Qty);
					case eShortDateRangeType.Quarter:	return dateRange.AddQuarters(Qty);
					case eShortDateRangeType.Year:		return dateRange.AddYears(Qty);
					default: throw new ArgumentException(ModifierType.ToString());
				}
			}
		}
		public enum eModifierRelativity {
			Absolute, Relative
		}
	}
}
