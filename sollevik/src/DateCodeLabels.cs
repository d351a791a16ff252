/*
 * Converts between date-code label strings and DateTime values for each member of
 * eDateCodeLabelFormat, where most member names are themselves the layout: d, M, y, h, m and s
 * mark label positions for day, month, year, hour, minute and second, and other characters mark
 * positions that are ignored on reading or copied literally on writing. Reading goes label →
 * DateComponents.Parse (positional slicing into strings) → optional letter-to-number translation →
 * DefaultConversion, which validates and builds the DateTime through an invariant-culture parse.
 * Writing goes DateTime → DateComponents.Parse(DateTime) → optional number-to-letter translation →
 * DefaultConversionToLabel, which pads each part and fills it into the layout. Failure is reported
 * as DateTime.MinValue when reading and as an empty string when writing. Reading depends on
 * DateTime.Now when a label carries one year digit or no year.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;

namespace sollevik
{
    public static class DateCodeLabels
    {
        /// <summary>
        /// Maps the DateTime.MinValue failure result of LabelToDateTime to null. A label that
        /// really decodes to MinValue, such as yyyyMMdd "00010101", also gives null.
        /// </summary>
        public static DateTime? LabelToDateTimeOrNull(eDateCodeLabelFormat format, string dateLabel)
        {
            DateTime dt = LabelToDateTime(format, dateLabel);
            if (dt == DateTime.MinValue)
                return null;
            return dt;
        }

        /// <summary>
        /// Dispatches on the format. Most cases pass Format.ToString() as the layout, so renaming
        /// an enum member changes how its labels are parsed. Formats that are not handled below
        /// fall through to DateTime.MinValue.
        /// </summary>
        public static DateTime LabelToDateTime(eDateCodeLabelFormat Format, string DateLabel)
        {
            switch (Format)
            {
                case eDateCodeLabelFormat.MMddy_XXXXXX_XXX:
                case eDateCodeLabelFormat.MMddy:
                case eDateCodeLabelFormat.yddd_XXXX:
                case eDateCodeLabelFormat.MMddyy:
                case eDateCodeLabelFormat.dddy:
                case eDateCodeLabelFormat.yMMddXXX:
                case eDateCodeLabelFormat.yddd:
                case eDateCodeLabelFormat.yyddd:
                case eDateCodeLabelFormat.MMMddyy:
                case eDateCodeLabelFormat.dddyy:
                case eDateCodeLabelFormat.ddMMMyy:
                case eDateCodeLabelFormat.ddMMMyyyy:
                case eDateCodeLabelFormat.ddMMyy:
                case eDateCodeLabelFormat.MMddyyyy:
                case eDateCodeLabelFormat.MMMddyyyy:
                case eDateCodeLabelFormat.MMyy:
                case eDateCodeLabelFormat.yyMMdd:
                case eDateCodeLabelFormat.yyyyMMdd:
                case eDateCodeLabelFormat.MMyyyy:
                case eDateCodeLabelFormat.MMdd:
                case eDateCodeLabelFormat.MMMdd:
                case eDateCodeLabelFormat.MMyyyydd:
                case eDateCodeLabelFormat.MMMyy:
                case eDateCodeLabelFormat.ddd:
                case eDateCodeLabelFormat.MMMyyyy:
                    // The parse is not length-strict. A shorter label cuts the layout to its
                    // length, and label characters past the layout's end are ignored. For
                    // MMddy_XXXXXX_XXX, "03155..." gives month "03", day "15" and year "5", and
                    // every X or underscore position is skipped.
                    return DefaultConversion(DateComponents.Parse(Format.ToString(), DateLabel, false));
                case eDateCodeLabelFormat.MM_dd_yy:
                case eDateCodeLabelFormat.ddd_yy:
                case eDateCodeLabelFormat.MM_yy:
                case eDateCodeLabelFormat.dd_MM_yyyy:
                    // In these names the underscores sit where the label has separators. Those
                    // positions are skipped, so "03/15/24" reads with MM_dd_yy no matter which
                    // separator character is used.
                    return DefaultConversion(DateComponents.Parse(Format.ToString(), DateLabel, false));
                case eDateCodeLabelFormat.Mddyy_Skip_I:
                case eDateCodeLabelFormat.ddMy_Skip_I:
                case eDateCodeLabelFormat.ddMyy_Skip_IJ:
                case eDateCodeLabelFormat.Mddy_Skip_I:
                case eDateCodeLabelFormat.ddMyy_Skip_I:
                    // Splits a name such as "ddMyy_Skip_IJ" into the layout "ddMyy" and the skip
                    // letters ['I','J']. The skip letters are left out of the month-letter
                    // alphabet.
                    string labelFormat = Format.ToString();
                    var leftover = labelFormat.Substring(labelFormat.IndexOf("_Skip"));
                    var skip = leftover.Substring(leftover.LastIndexOf('_') + 1).ToCharArray();
                    labelFormat = labelFormat.Substring(0, labelFormat.Length - leftover.Length);
                    DateComponents date = DateComponents.Parse(labelFormat, DateLabel, false);
                    // Month is empty when the label is empty or too short to reach the M position.
                    // Without this guard, indexing Month[0] would throw.
                    if (date.Month.Length <= 0)
                        return DateTime.MinValue;
                    
                    // Turns the month letter into a number after removing skipped letters. With
                    // skip I, 'K' is 11 minus 1 for I, so 10. A non-letter gives -1.
                    date.Month = ConvertLetterToMonthOrDay(date.Month[0], skip).ToString();
                    
                    return DefaultConversion(date);
                case eDateCodeLabelFormat.St_Pauli_Girl:
                    // These parses are length-strict, so the label's length picks which layout can
                    // match: 17 characters for the first, 22 for the second and 5 for the bare
                    // "ddd.y". A mismatch gives empty components, which DefaultConversion rejects.
                    // Each layout reads a three-digit day of the year and a single year digit.
                    DateTime DateGir = DefaultConversion(DateComponents.Parse("XXXX X XX X ddd.y", DateLabel, true));
                    if (DateGir == DateTime.MinValue)
                        DateGir = DefaultConversion(DateComponents.Parse("XXXX XXXX X XX X ddd.y", DateLabel, true));
                    if (DateGir == DateTime.MinValue)
                        DateGir = DefaultConversion(DateComponents.Parse("ddd.y", DateLabel, true));
                    return DateGir;
                case eDateCodeLabelFormat.Tsingtao:
                    // Tries four strict layouts, which need 17, 14, 8 and 11 characters. When
                    // hh:mm is present, hour and minute go into the parsed string, so the result
                    // carries that time of day.
                    DateTime DateTsint = DefaultConversion(DateComponents.Parse("XXXMMddyyyy/hh:mm", DateLabel, true));
                    if (DateTsint == DateTime.MinValue) DateTsint = DefaultConversion(DateComponents.Parse("MMddyyyy/hh:mm", DateLabel, true));
                    if (DateTsint == DateTime.MinValue) DateTsint = DefaultConversion(DateComponents.Parse("MMddyyyy", DateLabel, true));
                    if (DateTsint == DateTime.MinValue) DateTsint = DefaultConversion(DateComponents.Parse("XXXMMddyyyy", DateLabel, true));
                    return DateTsint;
                case eDateCodeLabelFormat.Pyramid_Brewing:
                    // A six-character label reads as month, day and two-digit year. A
                    // four-character label reads as one year digit plus a day of the year.
                    DateTime DatePyra = DefaultConversion(DateComponents.Parse("MMddyy", DateLabel, true));
                    if (DatePyra == DateTime.MinValue) DatePyra = DefaultConversion(DateComponents.Parse("yddd", DateLabel, true));
                    return DatePyra;
                case eDateCodeLabelFormat.Anchor:
                    // Anchor codes are exactly three characters: the year digit, a month letter
                    // and a day character. A label of another length, or one whose first
                    // character is not a digit, gives DateTime.MinValue.
                    DateComponents anchorComponents = DateComponents.Parse("yMd", DateLabel, true);
                    // Checks that the year is one digit before int.Parse runs on it in
                    // ProcessSingleDigitYear. The strict length-3 parse also ensures that Month
                    // and Day each hold exactly one character, so the Single() calls below cannot
                    // fail.
                    if (anchorComponents.Year.Length != 1 || anchorComponents.Year[0] < '0' || anchorComponents.Year[0] > '9')
                        return DateTime.MinValue;
                    // Picks the year ending in this digit from the ten years around the current
                    // year.
                    int year = ProcessSingleDigitYear(anchorComponents.Year);
                    // Uses a fixed table of twelve distinct month letters. A letter outside the
                    // table gives null.
                    int? month = ConvertAnchorFormatMonthLetterToNumber(anchorComponents.Month.ToUpper()
                                                               .Single());
                    // Letters A–Z give days 1–26, and the digits 7, 8, 9, 0 and 1 give days 27–31.
                    // Any other character gives null.
                    int? day = ConvertAnchorFormatDayToNumber(anchorComponents.Day.ToUpper().Single());
                    // Checks the day against the month's length because the DateTime constructor
                    // below would throw on an impossible day. Day character '0' (30) is rejected
                    // for February, for example.
                    if (!month.HasValue || !day.HasValue || day.Value > DateTime.DaysInMonth(year, month.Value))
                        return DateTime.MinValue;
                    return new DateTime(year, month.Value, day.Value);

                case eDateCodeLabelFormat.dd_MM_y_Letter_Year_X_2012:
                case eDateCodeLabelFormat.ddMMy_Letter_Year_X_2013:
                case eDateCodeLabelFormat.ddMMy_Letter_Year_E_2015:
                    {
                        // The name ends in "<letter>_<four digits>". Counting back six characters
                        // lands on the starting letter, so for dd_MM_y_Letter_Year_X_2012
                        // startingChar is 'X' and startingNumber is 2012.
                        string letterFormat = Format.ToString();
                        char startingChar = letterFormat[letterFormat.Length - ("?_####").Length];
                        int startingNumber;
                        if (!TryParseInt32(letterFormat.Substring(letterFormat.Length - ("####").Length), out startingNumber))
                            return DateTime.MinValue;
                        // Removes the 19-character suffix "_Letter_Year_?_####", leaving the
                        // layout, for example "dd_MM_y".
                        letterFormat = letterFormat.Substring(0, letterFormat.Length - ("_Letter_Year_?_####").Length);
                        DateComponents dtComponents = DateComponents.Parse(letterFormat, DateLabel, false);
                        // Year is empty when the label is too short to reach the y position. This
                        // guard also comes before DateLabel.Last(), so that call never sees an
                        // empty label.
                        if (dtComponents.Year.Length <= 0)
                            return DateTime.MinValue;
                        // This format overrides two letters: a final 'Y' means 2013 and a final
                        // 'C' means 2014. Every other year letter is counted from 'E' = 2015, so
                        // 'G' gives 2017. The check reads the label's last character, which is the
                        // year character only when the label is exactly five characters long.
                        if (Format == eDateCodeLabelFormat.ddMMy_Letter_Year_E_2015)
                        {
                            if (DateLabel.Last() == 'Y')
                            {
                                dtComponents.Year = "2013";
                            }
                            else if(DateLabel.Last() == 'C')
                            {
                                dtComponents.Year = "2014";
                            }
                            else
                            {
                                dtComponents.Year = ConvertLetterYearToNumber(startingNumber, startingChar, dtComponents.Year[0]).ToString();
                            }
                        }else
                        {
                            // Counts letters from the starting letter and wraps after Z. With 'X'
                            // = 2012, 'Z' gives 2014, 'A' gives 2015 and 'B' gives 2016.
                            dtComponents.Year = ConvertLetterYearToNumber(startingNumber, startingChar, dtComponents.Year[0]).ToString();
                        }
                        return DefaultConversion(dtComponents);
                    }

                case eDateCodeLabelFormat.Mddy: 
                case eDateCodeLabelFormat.yyMdd: 
                case eDateCodeLabelFormat.Mddyy: 
                case eDateCodeLabelFormat.Myydd:
                    // Month letters run without skips, A = 1 through L = 12. With Mddyy, "C1524"
                    // reads as month 3, day 15 and year "24".
                    DateComponents monthLetterDate = DateComponents.Parse(Format.ToString(), DateLabel, false);
                    if (monthLetterDate.Month.Length <= 0)
                        return DateTime.MinValue;
                    monthLetterDate.Month = ConvertLetterToMonthOrDay(monthLetterDate.Month[0]).ToString();
                    return DefaultConversion(monthLetterDate);
                case eDateCodeLabelFormat.yyddd_Letter_Year:
                    Dictionary<char, string> letterYearMap = new Dictionary<char, string>();
                    letterYearMap.Add('A', "1");
                    letterYearMap.Add('B', "2");
                    letterYearMap.Add('C', "3");
                    letterYearMap.Add('D', "4");
                    letterYearMap.Add('E', "5");
                    letterYearMap.Add('F', "6");
                    letterYearMap.Add('G', "7");
                    letterYearMap.Add('H', "8");
                    letterYearMap.Add('I', "9");
                    letterYearMap.Add('J', "0");
                    DateComponents letterYearDate = DateComponents.Parse("yyddd", DateLabel, false);
                    // Rejects a year that holds any character outside the table before the
                    // dictionary lookup in the next step. An empty year passes this check, and
                    // DefaultConversion rejects it later.
                    if (letterYearDate.Year.Any(x => !letterYearMap.ContainsKey(x)))
                        return DateTime.MinValue;
                    // With "BD045", the year becomes "24" and day "045" is a day of the year.
                    // DefaultConversion resolves the two-digit year through DateTime.Parse and
                    // turns day 45 into 14 February.
                    letterYearDate.Year = string.Join("", letterYearDate.Year.Select(x => letterYearMap[x]).ToArray());
                    return DefaultConversion(letterYearDate);
                case eDateCodeLabelFormat.yddd_Letter_Year_Skip_J:
                    Dictionary<char, string> letterYearMap2 = new Dictionary<char, string>();
                    letterYearMap2.Add('A', "1");
                    letterYearMap2.Add('B', "2");
                    letterYearMap2.Add('C', "3");
                    letterYearMap2.Add('D', "4");
                    letterYearMap2.Add('E', "5");
                    letterYearMap2.Add('F', "6");
                    letterYearMap2.Add('G', "7");
                    letterYearMap2.Add('H', "8");
                    letterYearMap2.Add('I', "9");
                    // This table has no 'J': 'K' stands for digit 0, and the other letters match
                    // the yyddd table above.
                    letterYearMap2.Add('K', "0");
                    DateComponents letterYearDate2 = DateComponents.Parse("yddd", DateLabel, false);
                    // Both an empty year and a letter outside the table are rejected, so Year[0]
                    // on the next line is always safe.
                    if (letterYearDate2.Year.Length <= 0 || letterYearDate2.Year.Any(x => !letterYearMap2.ContainsKey(x)))
                        return DateTime.MinValue;
                    // Only one year digit results, so DefaultConversion widens it to the nearest
                    // year ending in that digit.
                    letterYearDate2.Year = letterYearMap2[letterYearDate2.Year[0]];
                    return DefaultConversion(letterYearDate2);
            }

            return DateTime.MinValue;
        }
        /// <summary>
        /// Writes labels in the layouts that LabelToDateTime reads. Formats that accept several
        /// layouts on reading write only one of them. Unhandled formats give string.Empty.
        /// </summary>
        public static string DateTimeToLabel(eDateCodeLabelFormat Format, DateTime Date)
        {
            switch (Format)
            {
                case eDateCodeLabelFormat.MMddy_XXXXXX_XXX:
                case eDateCodeLabelFormat.MMddy:
                case eDateCodeLabelFormat.yddd_XXXX:
                case eDateCodeLabelFormat.MMddyy:
                case eDateCodeLabelFormat.dddy:
                case eDateCodeLabelFormat.yMMddXXX:
                case eDateCodeLabelFormat.yddd:
                case eDateCodeLabelFormat.yyddd:
                case eDateCodeLabelFormat.MMMddyy:
                case eDateCodeLabelFormat.dddyy:
                case eDateCodeLabelFormat.ddMMMyy:
                case eDateCodeLabelFormat.ddMMMyyyy:
                case eDateCodeLabelFormat.ddMMyy:
                case eDateCodeLabelFormat.MMddyyyy:
                case eDateCodeLabelFormat.MMMddyyyy:
                case eDateCodeLabelFormat.MMyy:
                case eDateCodeLabelFormat.yyMMdd:
                case eDateCodeLabelFormat.yyyyMMdd:
                case eDateCodeLabelFormat.MMyyyy:
                case eDateCodeLabelFormat.MMdd:
                case eDateCodeLabelFormat.MMMdd:
                case eDateCodeLabelFormat.MMyyyydd:
                case eDateCodeLabelFormat.MMMyy:
                case eDateCodeLabelFormat.ddd:
                case eDateCodeLabelFormat.MMMyyyy:
                    // Underscores become spaces, and letters other than d, M, y, h, m and s are
                    // copied literally. MMddy_XXXXXX_XXX therefore writes "03155 XXXXXX XXX" for
                    // 15 March of a year ending in 5.
                    return DefaultConversionToLabel(DateComponents.Parse(Date), Format.ToString().Replace('_', ' '), Date);
                case eDateCodeLabelFormat.MM_dd_yy:
                case eDateCodeLabelFormat.ddd_yy:
                case eDateCodeLabelFormat.MM_yy:
                case eDateCodeLabelFormat.dd_MM_yyyy:
                    // Underscores become slashes here, so MM_dd_yy writes "03/15/24" for 15 March
                    // of a year ending in 24.
                    return DefaultConversionToLabel(DateComponents.Parse(Date), Format.ToString().Replace('_', '/'), Date);
                case eDateCodeLabelFormat.Mddyy_Skip_I:
                case eDateCodeLabelFormat.ddMy_Skip_I:
                case eDateCodeLabelFormat.ddMyy_Skip_IJ:
                case eDateCodeLabelFormat.Mddy_Skip_I:
                case eDateCodeLabelFormat.ddMyy_Skip_I:
                    // Uses the same name split as on reading. The stripped layouts contain no
                    // underscores, so no replacement is needed.
                    string formatString = Format.ToString();
                    var leftOver = formatString.Substring(formatString.IndexOf("_Skip"));
                    var skip = leftOver.Substring(leftOver.LastIndexOf('_') + 1).ToCharArray();
                    formatString = formatString.Substring(0, formatString.Length - leftOver.Length);
                    DateComponents dateComponents = DateComponents.Parse(Date);
                    dateComponents.Month = ConvertMonthOrDayToLetter(int.Parse(dateComponents.Month), skip).ToString();
                    return DefaultConversionToLabel(dateComponents, formatString, Date);
                case eDateCodeLabelFormat.Mddy:
                case eDateCodeLabelFormat.yyMdd:
                case eDateCodeLabelFormat.Mddyy:
                case eDateCodeLabelFormat.Myydd:
                    string monthLetterFormat = Format.ToString();
                    DateComponents monthLetterComponents = DateComponents.Parse(Date);
                    // Writes the month as a letter without skips: month 3 becomes 'C'.
                    monthLetterComponents.Month = ConvertMonthOrDayToLetter(int.Parse(monthLetterComponents.Month)).ToString();
                    return DefaultConversionToLabel(monthLetterComponents, monthLetterFormat, Date);
                case eDateCodeLabelFormat.St_Pauli_Girl:
                    // Writes only the 17-character layout. The X, spaces and dot are copied as
                    // they are, and the day is written as a three-digit day of the year.
                    return DefaultConversionToLabel(DateComponents.Parse(Date), "XXXX X XX X ddd.y", Date);
                case eDateCodeLabelFormat.Tsingtao:
                    // Writes only the 11-character layout without time. Its first three positions
                    // are the literal "XXX".
                    return DefaultConversionToLabel(DateComponents.Parse(Date), "XXXMMddyyyy", Date);
                case eDateCodeLabelFormat.Pyramid_Brewing:
                    return DefaultConversionToLabel(DateComponents.Parse(Date), "MMddyy", Date);
                case eDateCodeLabelFormat.Anchor:
                    // Writes the last digit of the year, the month letter from the fixed table,
                    // and a day character. A day of 30 in month 6 of a year ending in 4 gives
                    // "4U0".
                    char year = Date.Year.ToString().Last();
                    char month = ConvertNumberToAnchorFormatMonth(Date.Month);
                    char day = ConvertNumberToAnchorFormatDay(Date.Day);
                    return string.Format("{0}{1}{2}", year, month, day);
                case eDateCodeLabelFormat.dd_MM_y_Letter_Year_X_2012:
                case eDateCodeLabelFormat.ddMMy_Letter_Year_X_2013:
                case eDateCodeLabelFormat.ddMMy_Letter_Year_E_2015:
                    {
                        string labelFormat = Format.ToString();
                        // Uses the same suffix arithmetic as the reading case to get the starting
                        // letter and year, then turns the remaining underscores into spaces.
                        char startingChar = labelFormat[labelFormat.Length - ("?_####").Length];
                        int startingNumber;
                        if (!TryParseInt32(labelFormat.Substring(labelFormat.Length - ("####").Length), out startingNumber))
                            return "";
                        DateComponents dtComponents = DateComponents.Parse(Date);
                        labelFormat = labelFormat.Substring(0, labelFormat.Length - ("_Letter_Year_?_####").Length).Replace('_', ' ');
                        if (Format == eDateCodeLabelFormat.ddMMy_Letter_Year_E_2015)
                        {
                            // Mirrors the reading overrides: 2013 is written as 'Y' and 2014 as
                            // 'C'. Other years are counted from 'E' = 2015, so 2017 gives 'G'.
                            if (dtComponents.Year == "2013")
                            {
                                dtComponents.Year = "Y";
                            }
                            else if (dtComponents.Year == "2014")
                            {
                                dtComponents.Year = "C";
                            }
                            else
                            {
                                dtComponents.Year = ConvertNumberYearToLetter(startingNumber, startingChar, int.Parse(dtComponents.Year)).ToString();
                            }
                        }
                        else
                        {
                            // Counts letters from the starting letter and wraps past Z by
                            // subtracting 26 once. With 'X' = 2012, 2016 gives 'B'.
                            dtComponents.Year = ConvertNumberYearToLetter(startingNumber, startingChar, int.Parse(dtComponents.Year)).ToString();
                        }
                        return DefaultConversionToLabel(dtComponents, labelFormat, Date);
                    }
                case eDateCodeLabelFormat.yyddd_Letter_Year:
                    {
                        Dictionary<int, string> letterYearMap = new Dictionary<int, string>();
                        letterYearMap.Add((int)'1', "A");
                        letterYearMap.Add((int)'2', "B");
                        letterYearMap.Add((int)'3', "C");
                        letterYearMap.Add((int)'4', "D");
                        letterYearMap.Add((int)'5', "E");
                        letterYearMap.Add((int)'6', "F");
                        letterYearMap.Add((int)'7', "G");
                        letterYearMap.Add((int)'8', "H");
                        letterYearMap.Add((int)'9', "I");
                        letterYearMap.Add((int)'0', "J");
                        // Takes the third and fourth characters of the year's decimal text, so
                        // 2024 gives "24". This relies on the year having four digits.
                        string tempDateLabel = Date.Year.ToString().Substring(2, 2);
                        if (tempDateLabel.Any(x => !letterYearMap.ContainsKey((int)x)))
                            return "";
                        // Each year digit becomes its letter, so "24" gives "BD".
                        string startSection = string.Join("", tempDateLabel.Select(x => letterYearMap[(int)x]).ToArray());
                        DateComponents dtComponents = DateComponents.Parse(Date);
                        // Replaces Day with the day of the year. The label then ends in that
                        // number padded to three digits, so 14 February gives "BD045".
                        if (!dtComponents.TryConvertToJulian())
                            return "";

                        return string.Format("{0}{1}", startSection, dtComponents.Day.PadLeft(3, '0'));
                    }
                case eDateCodeLabelFormat.yddd_Letter_Year_Skip_J:
                    {
                        Dictionary<int, string> letterYearMap = new Dictionary<int, string>();
                        letterYearMap.Add((int)'1', "A");
                        letterYearMap.Add((int)'2', "B");
                        letterYearMap.Add((int)'3', "C");
                        letterYearMap.Add((int)'4', "D");
                        letterYearMap.Add((int)'5', "E");
                        letterYearMap.Add((int)'6', "F");
                        letterYearMap.Add((int)'7', "G");
                        letterYearMap.Add((int)'8', "H");
                        letterYearMap.Add((int)'9', "I");
                        letterYearMap.Add((int)'0', "K");
                        // Only the last year digit is used. A year ending in 0 becomes 'K' because
                        // J is skipped.
                        char tempDateLabel = Date.Year.ToString().Last();
                        if (!letterYearMap.ContainsKey((int)tempDateLabel))
                            return "";
                        string startSection = letterYearMap[(int)tempDateLabel];
                        DateComponents dtComponents = DateComponents.Parse(Date);
                        if (!dtComponents.TryConvertToJulian())
                            return "";

                        // The day of the year is padded to three digits, so day 45 after year
                        // letter 'D' gives "D045".
                        return string.Format("{0}{1}", startSection, dtComponents.Day.PadLeft(3, '0'));
                    }
            }
            return string.Empty;
        }

        /// <summary>
        /// Checks the parsed strings in a fixed order and normalizes them before the final
        /// invariant-culture parse. These steps are day length, day digits, month length and
        /// abbreviation, year length and digits, single-digit year expansion, then the conversion
        /// from a day of the year. Any failed check returns DateTime.MinValue.
        /// </summary>
        private static DateTime DefaultConversion(DateComponents DateComponents)
        {
            // defaults
            DateTime result = DateTime.MinValue;

            // day and month can't both be empty
            // year can't be empty unless the date is julian
            if ((DateComponents.Day.Length == 0 && DateComponents.Month.Length == 0) ||
                (DateComponents.Year.Length == 0 && !DateComponents.IsJulian()))
                return result;

            // can't be more than 3 or less than 2 characters, but it can be empty
            if (DateComponents.Day.Length != 2 && DateComponents.Day.Length != 3 && DateComponents.Day.Length != 0)
                return result;

            // A month-only label, such as one read with MMyy, thereby resolves to the first of
            // that month.
            if (DateComponents.Day.Length == 0)
            {
                // a missing day defaults to 1
                DateComponents.Day = "1";
            }

            // Runs after the default, so the check applies to the supplied day and to the "1"
            // alike. Any non-digit rejects the label.
            if (DateComponents.Day.Count(x => char.IsDigit(x)) < DateComponents.Day.Length)
                return result;

            // can't be longer than 3 characters
            if (DateComponents.Month.Length > 3)
                return result;

            // a 3 character month must be a month abbreviation
            if (DateComponents.Month.Length == 3)
            {
                // A three-letter month such as "MAR" is read as an invariant-culture abbreviation
                // and replaced by its number, "3". Months of one or two characters are left for
                // the final parse.
                DateTime tempDateTime;
                try
                {
                    tempDateTime = DateTime.ParseExact(DateComponents.Month, "MMM", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal);

                    DateComponents.Month = tempDateTime.Month.ToString();
                }
                catch
                {
                    return result;
                }

            }

            // can't be 3 characters or more than 4 characters
            if (DateComponents.Year.Length == 3 || DateComponents.Year.Length > 4)
                return result;

            // Two- and four-digit years are passed through. A two-digit year is resolved later by
            // DateTime.Parse under the invariant culture's two-digit-year rule.
            if (DateComponents.Year.Any(x => !char.IsDigit(x)))
                return result;

            if (DateComponents.Year.Length == 1)
            {
                // pick the nearby year that ends with this digit
                var temp = ProcessSingleDigitYear(DateComponents.Year);
                if (temp != 0)  // 0 means no matching year was found
                    DateComponents.Year = temp.ToString();
                else
                    return result;
            }

            // A day with no month is treated as a day of the year and rewritten as a month and a
            // day. An empty year here means the current year.
            if (DateComponents.IsJulian() && !DateComponents.TryConvertFromJulian())
                return result;

            // ToString joins the parts in month/day/year order, which the invariant culture
            // expects.
            if (DateComponents.TryDateParse(out result))
                return result;

            return DateTime.MinValue;
        }

        /// <summary>
        /// Checks ten consecutive years, from four before the current year to five after it, so
        /// each digit matches exactly one candidate. When the current year ends in 5, digit 9 gives
        /// the current year plus 4 and digit 1 gives the current year minus 4. yearString must be a
        /// single digit, or int.Parse throws.
        /// </summary>
        private static int ProcessSingleDigitYear(string yearString)
        {
            int thisYear = DateTime.Now.Year;
            
            // candidate years from four years back to five years ahead
            List<int> thisYearList = new List<int>();
            thisYearList.Add(thisYear);
            for (int i = 1; i <= 4; ++i)
            {
                thisYearList.Add(thisYear + i);
                thisYearList.Add(thisYear - i);
            }
            thisYearList.Add(thisYear + 5);

            return thisYearList.FirstOrDefault(x => (x % 10) == int.Parse(yearString));         
        }

        /// <summary>
        /// Counts each field letter in the layout and pads or trims that field to exactly that
        /// width. It then walks the layout, taking the next character of the field for each field
        /// letter and copying every other character. Three d's switch the day to a day of the year,
        /// and three M's switch the month to an uppercase invariant abbreviation such as "MAR".
        /// </summary>
        private static string DefaultConversionToLabel(DateComponents DateComponents, string FormatLabel, DateTime Date)
        {
            
            int dayCount = FormatLabel.Count(x => x == 'd');
            if(dayCount == 3 && !DateComponents.TryConvertToJulian())
                return "";
            // Pads with zeros so that day 5 fills "dd" as "05" and day 45 fills "ddd" as "045".
            DateComponents.Day = DateComponents.Day.PadLeft(dayCount, '0');

            int monthCount = FormatLabel.Count(x => x == 'M');
            if(monthCount == 3)
                DateComponents.Month = Date.ToString("MMM", CultureInfo.InvariantCulture).ToUpper();
            DateComponents.Month = DateComponents.Month.PadLeft(monthCount, '0');
                
            int yearCount = FormatLabel.Count(x => x == 'y');
            // Keeps only the rightmost yearCount digits, so 2024 with "yy" becomes "24".
            DateComponents.ConvertYearToFewerDigits(yearCount);
            DateComponents.Year = DateComponents.Year.PadLeft(yearCount, '0');

            int hourCount = FormatLabel.Count(x => x == 'h');
            // Hour, minute and second are padded with spaces, not zeros. None of the layouts
            // written by this class contain these letters.
            DateComponents.Hour = DateComponents.Hour.PadLeft(hourCount);

            int minuteCount = FormatLabel.Count(x => x == 'm');
            DateComponents.Minute = DateComponents.Minute.PadLeft(minuteCount);

            int secondCount = FormatLabel.Count(x => x == 's');
            DateComponents.Second = DateComponents.Second.PadLeft(secondCount);

            StringBuilder result = new StringBuilder();
            char currentFormatChar;

            foreach (var formatChar in FormatLabel)
            {
                currentFormatChar = formatChar;
                switch (currentFormatChar)
                {
                    // Each field letter consumes one leading character. The padding above ensures
                    // that a field has at least as many characters as its letter count.
                    case 'M':
                        result.Append(DateComponents.Month[0]);
                        DateComponents.Month = DateComponents.Month.Remove(0, 1);
                        break;
                    case 'd':
                        result.Append(DateComponents.Day[0]);
                        DateComponents.Day = DateComponents.Day.Remove(0, 1);
                        break;
                    case 'y':
                        result.Append(DateComponents.Year[0]);
                        DateComponents.Year = DateComponents.Year.Remove(0, 1);
                        break;
                    case 'h':
                        result.Append(DateComponents.Hour[0]);
                        DateComponents.Hour = DateComponents.Hour.Remove(0, 1);
                        break;
                    case 'm':
                        result.Append(DateComponents.Minute[0]);
                        DateComponents.Minute = DateComponents.Minute.Remove(0, 1);
                        break;
                    case 's':
                        result.Append(DateComponents.Second[0]);
                        DateComponents.Second = DateComponents.Second.Remove(0, 1);
                        break;
                    default:
                        result.Append(formatChar);
                        break;
                }
            }

            return result.ToString();
        }

        private static int ConvertLetterToMonthOrDay(char InputChar, params char[] SkipChars)
        {
            InputChar = Char.ToUpper(InputChar);

            // check input

            if (!Char.IsLetter(InputChar))
                return -1;

            int number = InputChar - 64;
            if (SkipChars.Length == 0)
                return number;

            foreach (var c in SkipChars)
            {
                var currentChar = Char.ToUpper(c);
                if (currentChar < InputChar)
                    number--;
            }

            return number;
        }

        private static char ConvertMonthOrDayToLetter(int Month, params char[] SkipChars)
        {
            char result = (char)(64 + Month);

            if (SkipChars.Length == 0)
                return result;

            foreach (var c in SkipChars.OrderBy(x => x))
            {
                var currentChar = Char.ToUpper(c);
                if (currentChar <= result)
                    result++;
            }

            return result;
        }

        /// <summary>
        /// The twelve month letters are all distinct. They are the inverse of the array in
        /// ConvertNumberToAnchorFormatMonth, so month numbers survive a round trip.
        /// </summary>
        private static int? ConvertAnchorFormatMonthLetterToNumber(char InputChar)
        {
            switch (InputChar)
            {
                case 'J':
                    return 1;
                case 'F':
                    return 2;
                case 'M':
                    return 3;
                case 'A':
                    return 4;
                case 'Y':
                    return 5;
                case 'U':
                    return 6;
                case 'L':
                    return 7;
                case 'G':
                    return 8;
                case 'S':
                    return 9;
                case 'O':
                    return 10;
                case 'N':
                    return 11;
                case 'D':
                    return 12;
            }
            return null;
        }


            private static char ConvertNumberToAnchorFormatMonth(int Month)
        {

            // Month must be between 1 and 12. Any other value indexes outside the array and
            // throws.
            char[] chars = new char[12]{'J', 'F', 'M', 'A', 'Y', 'U', 'L', 'G', 'S', 'O', 'N', 'D'};
            return chars[Month - 1];
        }

        private static int? ConvertAnchorFormatDayToNumber(char InputChar)
        {

            // Only uppercase ASCII letters take this path, which is why the caller uppercases the
            // character first. 'E' gives day 5.
            if (Regex.IsMatch(InputChar.ToString(), "[A-Z]"))
                return ConvertLetterToMonthOrDay(InputChar);
            switch (InputChar)
            {
                case '7':
                    return 27;
                case '8':
                    return 28;
                case '9':
                    return 29;
                case '0':
                    return 30;
                case '1':
                    return 31;
            }
            return null;
        }

        /// <summary>
        /// Inverse of the day decoding above. Days 1–26 become letters A–Z, and 27–31 become the
        /// digits 7, 8, 9, 0 and 1. Any larger day throws.
        /// </summary>
        private static char ConvertNumberToAnchorFormatDay(int Day)
        {
            if (Day <= 26)
                return ConvertMonthOrDayToLetter(Day);

            switch (Day)
            {
                case 27:
                    return '7';
                case 28:
                    return '8';
                case 29:
                    return '9';
                case 30:
                    return '0';
                case 31:
                    return '1';
            }
            throw new Exception("Invalid day number");
        }

        /// <summary>
        /// Gives years at or after the starting letter a positive offset. A letter one to four
        /// places before the starting letter counts as an earlier year. A letter five or more
        /// places before it is treated as having wrapped past Z. With 'X' = 2012, 'B' gives 2 + 2 =
        /// 2016 and 'W' gives 2011.
        /// </summary>
        private static int ConvertLetterYearToNumber(int StartingNumber, char StartingChar, char InputChar)
        {
            StartingChar = Char.ToUpper(StartingChar);
            InputChar = Char.ToUpper(InputChar);

            int yearDifference;

            if (StartingChar <= InputChar)
            {
                yearDifference = InputChar - StartingChar;
            }
            else if (StartingChar - InputChar < 5)
            {
                yearDifference = InputChar - StartingChar; 
            }
            else
            {
                yearDifference = (int)'Z' - StartingChar;
                yearDifference += (InputChar - (int)'A') + 1;
            }

            return StartingNumber + yearDifference;
        }

        private static char ConvertNumberYearToLetter(int StartingNumber, char StartingChar, int Year)
        {
            // A year before StartingNumber gives an earlier letter, so 2011 with 'X' gives 'W'.
            char returnChar = (char)(StartingChar + (Year - StartingNumber));
            if (returnChar > 'Z')
                returnChar = (char)(returnChar - (int)'Z' + (int)'A' - 1);
            return returnChar;
        }

        /// <summary>
        /// Turns any exception from Int32.Parse into a false result with -1 in Result. This covers
        /// null, empty, non-numeric and overflowing input, so callers can test empty component
        /// strings directly.
        /// </summary>
        private static bool TryParseInt32(string Value, out int Result)
        {
            try
            {
                Result = Int32.Parse(Value);
                return true;
            }
            catch
            {
                Result = -1;
                return false;
            }
        }

        /// <summary>
        /// Mutable string fields, one per date or time part. Parsing methods fill these by
        /// character position, and the conversion methods above rewrite them in place.
        /// </summary>
        private class DateComponents
        {
            /// <summary>
            /// A strict parse needs the label and layout to have equal lengths and returns
            /// all-empty parts otherwise. A loose parse cuts the layout to the label's length. Each
            /// layout letter then appends the label character at the same index, so "MMddyy" on
            /// "031524" gives month "03", day "15" and year "24".
            /// </summary>
            internal static DateComponents Parse(string FormatString, string InputString, bool LengthStrict)
            {
                DateComponents result = new DateComponents();

                if (LengthStrict)
                {
                    if (FormatString.Length != InputString.Length)
                        return result;
                }
                else
                {
                    if (FormatString.Length > InputString.Length)
                        FormatString = FormatString.Remove(InputString.Length, FormatString.Length - InputString.Length);
                }

                for (int i = 0; i < FormatString.Length; i++)
                {
                    switch (FormatString[i])
                    {
                        case 'd':
                            result.Day += InputString[i];
                            continue;
                        case 'M':
                            result.Month += InputString[i];
                            continue;
                        case 'y':
                            result.Year += InputString[i];
                            continue;
                        case 'h':
                            result.Hour += InputString[i];
                            continue;
                        case 'm':
                            result.Minute += InputString[i];
                            continue;
                        case 's':
                            result.Second += InputString[i];
                            continue;
                        default:
                            break;
                    }
                }

                // find year. if not found, then make new year
                if (result.Year == null || result.Year.Trim().Length == 0)
                {
                    var now = DateTime.Now;
                    int inputMonth;
                    if (DateCodeLabels.TryParseInt32(result.Month, out inputMonth) || TryParseMonth(result.Month, out inputMonth))
                    {
                        int inputDay;
                        if (DateCodeLabels.TryParseInt32(result.Day, out inputDay))
                        {
                            if (inputMonth < now.Month || (inputMonth == now.Month && inputDay <= now.Day))
                                result.Year = now.Year.ToString();
                            else
                                result.Year = (now.Year - 1).ToString();
                        }
                    }
                }

                return result;
            }

            /// <summary>
            /// Reads an invariant-culture month abbreviation such as "MAR" and returns false
            /// instead of throwing when it does not match.
            /// </summary>
            internal static bool TryParseMonth(string monthToParse, out int inputMonth)
            {
                inputMonth = 0;
                bool tryMonth;
                try
                {
                    inputMonth = DateTime.ParseExact(monthToParse, "MMM", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal).Month;
                    tryMonth = true;
                }
                catch
                {
                    tryMonth = false;
                }
                return tryMonth;
            }

            /// <summary>
            /// Stores each part as unpadded decimal text, for example month "3" and day "5".
            /// Padding is left to the label writer.
            /// </summary>
            internal static DateComponents Parse(DateTime Date)
            {
                return new DateComponents()
                {
                    Month = Date.Month.ToString(),
                    Day = Date.Day.ToString(),
                    Year = Date.Year.ToString(),
                    Hour = Date.Hour.ToString(),
                    Minute = Date.Minute.ToString(),
                    Second = Date.Second.ToString()
                };
            }

            private string[] ToArray()
            {
                return new string[6] 
                { 
                    Month, Day, Year, Hour, 
                    Minute, Second 
                };
            }

            /// <summary>
            /// Builds a string like "3/15/2024 10:30" with month first and empty parts left out.
            /// With no time parts, the result ends in a single trailing space.
            /// </summary>
            public override string ToString()
            {
                string[] arrayReturn = ToArray();
                IEnumerable<string> dateComponent =
                    arrayReturn.ToList().GetRange(0, 3).Where(x => x != "");
                IEnumerable<string> timeComponent =
                    arrayReturn.ToList().GetRange(3, 3).Where(x => x != "");
                return string.Format("{0} {1}", string.Join("/", dateComponent.ToArray()), string.Join(":", timeComponent.ToArray()));
            }

            /// <summary>
            /// Parses the month/day/year text from ToString under the invariant culture. On
            /// failure, Date is set to MinValue and the method returns false.
            /// </summary>
            internal bool TryDateParse(out DateTime Date)
            {
                string pleaseParse = this.ToString();
                try
                {
                    Date = DateTime.Parse(pleaseParse, DateTimeFormatInfo.InvariantInfo);
                }
                catch
                {
                    Date = DateTime.MinValue;
                    return false;
                }
                return true;
            }

            /// <summary>
            /// True only when the month is empty or whitespace and the day is not. In that state
            /// Day holds a day of the year instead of a day of a month.
            /// </summary>
            internal bool IsJulian()
            {
                bool ret1 = this.Month == null || this.Month.Trim().Length == 0;
                bool ret2 = this.Day != null && this.Day.Trim().Length != 0;

                if (ret1)
                    return ret2;
                return false;
            }

            internal bool TryConvertFromJulian()
            {
                // Day has already passed the digit check in DefaultConversion before this runs.
                int dayOfYear = Int32.Parse(this.Day);
                DateTime parsedDate;
                try
                {

                    parsedDate = DateTime.Parse(string.Format("1/1/{0}",
                                                              string.IsNullOrEmpty(this.Year) ? DateTime.Now.Year.ToString() : this.Year),
                                                              DateTimeFormatInfo.InvariantInfo);
                }
                catch
                {
                    return false;
                }
                int year = parsedDate.Year;
                // Gives 365 or 366, so day 366 is rejected in a non-leap year.
                int daysInYear = new DateTime(year + 1, 1, 1).AddDays(-1).DayOfYear;

                if (dayOfYear < 0 || dayOfYear > daysInYear)
                    return false;
                // substract 1
                parsedDate = parsedDate.AddDays(dayOfYear - 1);

                // change info into the this.
                this.Month = parsedDate.Month.ToString();
                this.Day = parsedDate.Day.ToString();

                return true;
            }

            /// <summary>
            /// Rewrites a month and day as a day of the year and clears Month. The day is returned
            /// unpadded, for example "45", and callers pad it to three digits. Year, Month and Day
            /// must hold numeric text, or Int32.Parse throws.
            /// </summary>
            internal bool TryConvertToJulian()
            {
                var date = new DateTime(Int32.Parse(this.Year), Int32.Parse(this.Month), Int32.Parse(this.Day));
                if (date == default(DateTime))
                    return false;

                this.Month = "";
                this.Day = date.DayOfYear.ToString();

                return true;
            }

            /// <summary>
            /// Keeps the last NumberOfDigits characters. A year already that short or shorter is
            /// left unchanged.
            /// </summary>
            internal void ConvertYearToFewerDigits(int NumberOfDigits)
            {
                if (NumberOfDigits < Year.Length)
                    Year = Year.Substring((Year.Length - NumberOfDigits), NumberOfDigits);
            }

            internal string Day { get; set; }
            internal string Month { get; set; }
            internal string Year { get; set; }
            internal string Hour { get; set; }
            internal string Minute { get; set; }
            internal string Second { get; set; }
            /// <summary>
            /// Every part starts as an empty string, so Parse can append with += and the length
            /// checks elsewhere need no null checks.
            /// </summary>
            private DateComponents()
            {
                Day = "";
                Month = "";
                Year = "";
                Hour = "";
                Minute = "";
                Second = "";
            }
        }
    }
}
