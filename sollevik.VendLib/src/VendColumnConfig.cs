/*
 * Parses typed column lists such as "A1-3, B5" into a sorted array of column IDs without
 * duplicates, and rebuilds compact range strings from that array for display. The constructor
 * passes the text to GetColumnIDs, which normalises spacing and case, splits on commas and expands
 * each piece with the nested Range class. Range splits each end of a piece into a letter and a
 * number with PrefixAndSuffix. GetRanges then merges consecutive IDs back into ranges, and the
 * description joins those ranges but leaves out IDs starting with "Z". An empty list is replaced
 * by one generated "Z" ID, so every instance has at least one column, and IsValidInput and
 * IsValidInputSoFar apply the same Range rules to text before construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace sollevik.VendLib
{

    /// <summary>
    /// All fields are set once in the main constructor, which the other two constructors call with
    /// a machine count of zero.
    /// </summary>
    public class VendColumnConfig
    {
        /// <summary>
        /// Joins the two ends of a range, both when Range splits a piece and when GetRange writes
        /// one back out.
        /// </summary>
        const char rangeSeparator = '-';

        /// <summary>
        /// Null for a config holding only a fake column; otherwise the comma-joined ranges without
        /// "Z" entries.
        /// </summary>
        readonly string _description;
        readonly string[] _columnIDs;
        /// <summary>
        /// Compressed range strings from GetRanges, which still include any "Z" entries that the
        /// description drops.
        /// </summary>
        readonly string[] _ranges;
        readonly int _numberOfMachines;

        /// <summary>
        /// Always has an element, because the constructor substitutes a generated ID for an empty
        /// list.
        /// </summary>
        public string FirstColumnID { get { return _columnIDs[0]; } }
        public string[] ColumnIDs { get { return _columnIDs; } }
        public int NumberOfMachines { get { return _numberOfMachines; } }
        public string[] ColumnIDRanges { get { return _ranges; } }

        /// <summary>
        /// Zero only when the single column is fake; a mix such as "A1, Z1" counts both columns,
        /// giving 2.
        /// </summary>
        public int NumberOfRealColumns {
            get {
                if (IsFakeColumn == true) {
                    return 0;
                }
                else {
                    return _columnIDs.Length;
                }
            }
        }

        public int NumberOfColumns { get { return _columnIDs.Length; } }

        /// <summary>
        /// Any ID starting with "Z" counts as fake here, so a config built from "Z5" alone is also
        /// fake and has no description.
        /// </summary>
        public bool IsFakeColumn {
            get {
                return _columnIDs.Length == 1 &&
                    IsFakeColumnID(_columnIDs[0]);
            }
        }

        public bool ContainsColumnID(string columnID) {
            return _columnIDs.Any(x => x == columnID);
        }

        /// <summary>
        /// For text still being typed: each comma-separated piece must be Good or Partial, so "A1-"
        /// and "A1-B" pass while "A1-2-3" and "AB1" fail. The constructor's whitespace
        /// normalisation is not applied, so a space inside a piece, as in "A1 B2", makes that piece
        /// Bad.
        /// </summary>
        public static bool IsValidInputSoFar(string columnIDs) {
            if (string.IsNullOrEmpty(columnIDs)) {
                // Empty string is acceptable.
                return true;
            }
            else {
                var columnIDStrings = columnIDs.Split(',');
                var columnIDRanges = columnIDStrings.Select(x => new Range(x)).ToArray();
                // The leading pieces and the last piece accept the same two statuses, so the
                // result is true only when every piece is Good or Partial.
                var allColumnIDRangesExceptLastOne = columnIDRanges.Take(columnIDRanges.Length - 1);
                var lastColumnIDRange = columnIDRanges.Last();

                if (allColumnIDRangesExceptLastOne.Any()) {
                    if (allColumnIDRangesExceptLastOne.All(x => x.IsGood || x.IsPartial) == false) {
                        return false;
                    }
                }

                if (lastColumnIDRange.IsGood || lastColumnIDRange.IsPartial) {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Every piece must be Good, so a trailing comma (an empty, Partial piece) or "A1-" is
        /// rejected; the constructor's whitespace normalisation is not applied here either.
        /// </summary>
        public static bool IsValidInput(string columnIDs) {
            if (string.IsNullOrEmpty(columnIDs)) {
                // Empty string is acceptable.
                return true;
            }
            else {
                var columnIDStrings = columnIDs.Split(',');
                var columnIDRanges = columnIDStrings.Select(x => new Range(x)).ToArray();
                return columnIDRanges.All(x => x.IsGood);
            }
        }

        /// <summary>
        /// Falls back to the eoLocale text only when _description is null, which happens just for a
        /// config holding only a fake column.
        /// </summary>
        string DescriptionOrNoColsMessage { get { return _description ?? eoLocale.GetText("No cols"); } }

        public string GetDescriptionOfColumnIDs(string whenNull) {
            return _description ?? whenNull;
        }

        /// <summary>
        /// Equal ends give "B5"; otherwise the prefix, the first number, the separator and the last
        /// number give "A1-3".
        /// </summary>
        static string GetRange(string rangePrefix, int firstNumberInRange, int lastNumberInRange) {
            string rangeStr;
            if (firstNumberInRange == lastNumberInRange) {
                rangeStr = firstNumberInRange.ToString();
            }
            else {
                rangeStr = string.Format("{0}{1}{2}", firstNumberInRange, rangeSeparator, lastNumberInRange);
            }
            var range = rangePrefix + rangeStr;
            return range;
        }

        /// <summary>
        /// Walks the IDs in their given order and merges only neighbours that share a letter prefix
        /// and whose numbers rise by one: A1, A2, A3, B5, C gives "A1-3", "B5", "C", while A2, A1
        /// stays as two entries. The null starting prefix never equals an ID's prefix, so the first
        /// ID always opens a new range.
        /// </summary>
        static IEnumerable<string> GetRanges(string[] columnIDs) {
            string currentRangePrefix = null;
            int currentFirstNumberInRange = 0;
            int currentLastNumberInRange = 0;
            foreach (var columnID in columnIDs) {
                var x = new PrefixAndSuffix(columnID);
                if (currentRangePrefix == x.AlphaPrefix &&
                    x.NumericSuffix.Length > 0 &&
                    int.Parse(x.NumericSuffix) == currentLastNumberInRange + 1) {
                    // Same alpha prefix as current and
                    // next consecutive number suffix in sequence,
                    // so move last number in range forward by one.
                    currentLastNumberInRange++;
                    continue;
                }

                // Reaching here means this ID breaks the run, so any open range is emitted before
                // the ID is handled.
                if (currentRangePrefix != null) {
                    // Output current range.
                    yield return GetRange(currentRangePrefix, currentFirstNumberInRange, currentLastNumberInRange);
                }

                if (x.NumericSuffix.Length == 0) {
                    // No number suffix, so just output prefix.
                    yield return x.AlphaPrefix;
                    // and reset current range.
                    currentRangePrefix = null;
                    currentFirstNumberInRange = currentLastNumberInRange = 0;
                }
                else {
                    // Start new alpha prefix and new range.
                    currentRangePrefix = x.AlphaPrefix;
                    currentFirstNumberInRange = currentLastNumberInRange = int.Parse(x.NumericSuffix);
                }
            }

            // Output final current range.
            if (currentRangePrefix != null) {
                yield return GetRange(currentRangePrefix, currentFirstNumberInRange, currentLastNumberInRange);
            }
        }

        /// <summary>
        /// Empty pieces, as from ",," or a trailing comma, yield nothing; any other piece that
        /// Range does not rate Good throws, including a Partial one such as "A1-".
        /// </summary>
        static IEnumerable<string> GetColumnIDsFromRange(string rangeString) {
            if (string.IsNullOrEmpty(rangeString)) {
                return new string[0];
            }

            var range = new Range(rangeString);
            if (range.IsGood == false) {
                throw new Exception(string.Format("Invalid range: '{0}'", rangeString));
            }

            return range.ColumnIDs;
        }

        /// <summary>
        /// Letters are upper-cased, whitespace between two letters or two digits becomes a comma,
        /// and a letter straight after a digit gets a comma in front, so "a1-3 b2" becomes
        /// "A1-3,B2" and "1 2" becomes "1,2". Whitespace between a letter and a digit is dropped,
        /// so "A 1" becomes "A1". Any other character throws.
        /// </summary>
        static IEnumerable<string> GetColumnIDs(string columnIDString) {
            var columnIDSeparator = ',';
            // At most one comma is inserted before each kept character, because the
            // letter-after-digit check sees a comma just added by the whitespace rule, so twice
            // the input length is enough.
            var newColumnIDString = new char[2 * columnIDString.Length]; // Over-allocate for worst case.
            var newColumnIDStringIndex = 0;
            var previousCharWasWhiteSpace = false;
            for (var originalIndex = 0; originalIndex < columnIDString.Length; originalIndex++) {
                var c = columnIDString[originalIndex];
                if (char.IsWhiteSpace(c) == true) {
                    previousCharWasWhiteSpace = true;
                }
                else {
                    if (previousCharWasWhiteSpace == true) {
                        // Skips leading whitespace, which has no earlier character to compare
                        // with.
                        if (newColumnIDStringIndex > 0) {
                            if (char.IsLetter(c) && char.IsLetter(newColumnIDString[newColumnIDStringIndex - 1])) {
                                newColumnIDString[newColumnIDStringIndex++] = columnIDSeparator;
                            }
                            else if (char.IsDigit(c) && char.IsDigit(newColumnIDString[newColumnIDStringIndex - 1])) {
                                newColumnIDString[newColumnIDStringIndex++] = columnIDSeparator;
                            }
                        }
                        previousCharWasWhiteSpace = false; // Can't forget to reset flag.
                    }
                    if (char.IsLetter(c)) {
                        if (newColumnIDStringIndex > 0 && char.IsDigit(newColumnIDString[newColumnIDStringIndex - 1])) {
                            newColumnIDString[newColumnIDStringIndex++] = columnIDSeparator;
                        }
                        newColumnIDString[newColumnIDStringIndex++] = char.ToUpper(c);
                    }
                    else if (char.IsDigit(c)) {
                        newColumnIDString[newColumnIDStringIndex++] = c;
                    }
                    else if (c == rangeSeparator) {
                        newColumnIDString[newColumnIDStringIndex++] = c;
                    }
                    else if (c == columnIDSeparator) {
                        newColumnIDString[newColumnIDStringIndex++] = c;
                    }
                    else {
                        throw new Exception();
                    }
                }
            }

            columnIDString = new string(newColumnIDString, 0, newColumnIDStringIndex);
            var columnIDStrings = columnIDString.Split(columnIDSeparator);
            // Removes duplicates from overlapping pieces such as "A1-3, A2", then orders the IDs
            // by a Key99 built from each. The query is lazy, so a bad piece throws only when the
            // constructor calls ToArray.
            var distinctColumnIDs = columnIDStrings.
                SelectMany(x => GetColumnIDsFromRange(x)).Distinct().OrderBy(x => new Key99(x));

            return distinctColumnIDs;
        }

        /// <summary>
        /// The fake ID must be in place before GetRanges and IsFakeColumn read _columnIDs. A null
        /// or empty string gives a single "Z1" column with a null description.
        /// </summary>
        public VendColumnConfig(string columnIDString, int numberOfMachines) {
            _columnIDs = GetColumnIDs(columnIDString ?? "").ToArray();
            if (_columnIDs.Any() == false) {
                _columnIDs = new string[] { GetFakeColumnId(_columnIDs) };
            }
            _ranges = GetRanges(_columnIDs).ToArray();
            if (IsFakeColumn == true) {
                _description = null;
            }
            else {
                // "A1-3, Z1" is described as "A1-3", while ColumnIDRanges still holds both
                // entries.
                _description = string.Join(", ", _ranges.Where(x => IsFakeColumnID(x) == false).ToArray());
            }
            _numberOfMachines = numberOfMachines;
        }

        public VendColumnConfig(string columnIDString)
            : this((columnIDString ?? ""), 0) { }

        /// <summary>
        /// Each element is parsed again after joining, so an element may itself be a range such as
        /// "A1-3".
        /// </summary>
        public VendColumnConfig(IEnumerable<string> columnIDs)
            : this(string.Join(",", columnIDs.ToArray()), 0) { }

        /// <summary>
        /// The count includes fake IDs, so a config holding only a fake column reads "1 columns: "
        /// followed by the eoLocale text; n0 adds group separators to the machine count.
        /// </summary>
        public override string ToString() {
            if (this.NumberOfMachines == 0) {
                return string.Format("{0} columns: {1}", _columnIDs.Length, DescriptionOrNoColsMessage);
            }
            else {
                return string.Format("{0:n0} machines, {1} columns: {2}", this.NumberOfMachines, _columnIDs.Length, DescriptionOrNoColsMessage);
            }
        }

        /// <summary>
        /// Returns the lowest "Z" plus a number that the given IDs do not already use; only IDs
        /// starting with "Z" are checked, so Z1 and Z2 give "Z3" and no IDs give "Z1".
        /// </summary>
        public static string GetFakeColumnId(IEnumerable<string> currentColumnIDs) {
            var currentFakeColumnIDs = currentColumnIDs.Where(x => IsFakeColumnID(x)).ToArray();
            var columnNumber = 1;
            while (true) {
                var columnID = "Z" + columnNumber;
                if (currentFakeColumnIDs.Contains(columnID) == false) {
                    return columnID;
                }
                columnNumber++;
            }
        }

        /// <summary>
        /// Case-sensitive prefix test; IDs built by this class are upper-cased, so lower-case input
        /// still matches.
        /// </summary>
        public static bool IsFakeColumnID(string columnID) {
            return columnID.StartsWith("Z");
        }

        /// <summary>
        /// Equal when the machine counts match and the ID arrays hold the same IDs in the same
        /// order; the description and ranges follow from the IDs, so they are not compared.
        /// </summary>
        public override bool Equals(object obj) {
            var other = obj as VendColumnConfig;
            if (other == null) {
                return false;
            }
            if (this._numberOfMachines != other._numberOfMachines) {
                return false;
            }
            if (this._columnIDs.SequenceEqual(other._columnIDs) == false) {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Equal configs have identical ID arrays and so the same first ID, which keeps the hash
        /// consistent with Equals.
        /// </summary>
        public override int GetHashCode() {
            return this.FirstColumnID.GetHashCode();
        }

        /// <summary>
        /// Splits one range end, after upper-casing, into leading letters and trailing digits.
        /// IsValid requires non-empty text of at most one letter followed by at most two digits and
        /// nothing else, so "B12" and "7" pass while "AB1", "A123" and "1A" fail.
        /// </summary>
        struct PrefixAndSuffix
        {
            public readonly string ColumnID;
            public readonly string AlphaPrefix;
            public readonly string NumericSuffix;
            public readonly bool IsValid;
            public readonly bool IsEmpty;
            public bool HasAlphaPrefix { get { return AlphaPrefix.Length > 0; } }
            public bool HasNumericSuffix { get { return NumericSuffix.Length > 0; } }

            public PrefixAndSuffix(string columnID) {
                columnID = columnID.ToUpper();
                this.ColumnID = columnID;
                this.AlphaPrefix = GetAlphaPrefix(columnID);
                this.NumericSuffix = GetNumericSuffix(columnID);
                this.IsEmpty = columnID.Length == 0;
                // Characters left between prefix and suffix make the lengths differ: "1A" gives 0
                // + 0 against 2, and "A1B2" gives 1 + 1 against 4.
                if (this.AlphaPrefix.Length + this.NumericSuffix.Length != columnID.Length) {
                    this.IsValid = false;
                    return;
                }
                if (this.AlphaPrefix.Length > 1) {
                    this.IsValid = false;
                    return;
                }
                if (this.NumericSuffix.Length > 2) {
                    this.IsValid = false;
                    return;
                }
                // Empty text passes the earlier checks with 0 + 0 = 0, so it is rejected here;
                // Range reads IsEmpty to treat a missing range end as Partial.
                if (columnID.Length == 0) {
                    this.IsValid = false;
                    return;
                }
                this.IsValid = true;
            }

            static string GetAlphaPrefix(string columnID) {
                for (var x = 0; x < columnID.Length; x++) {
                    if (char.IsLetter(columnID[x]) == false) {
                        return columnID.Substring(0, x);
                    }
                }
                // Text made only of letters is all prefix.
                return columnID;
            }

            static string GetNumericSuffix(string columnID) {
                for (var x = columnID.Length - 1; x >= 0; x--) {
                    if (char.IsDigit(columnID[x]) == false) {
                        var start = x + 1;
                        var length = columnID.Length - start;
                        return columnID.Substring(start, length);
                    }
                }
                // Text made only of digits is all suffix; text made only of letters returns ""
                // from the loop, so prefix and suffix never overlap.
                return columnID;
            }
        }

        /// <summary>
        /// Rates one comma-separated piece as Good, Partial or Bad and, only when it is Good,
        /// expands it into column IDs; ColumnIDs stays null otherwise.
        /// </summary>
        class Range
        {
            readonly eStatus _status;
            readonly PrefixAndSuffix _from;
            readonly PrefixAndSuffix _thru;
            readonly string[] _columnIDs;

            public bool IsPartial { get { return _status == eStatus.Partial; } }
            public bool IsGood { get { return _status == eStatus.Good; } }
            public string[] ColumnIDs { get { return _columnIDs; } }

            public Range(string range) {
                range = range.Trim();
                // A blank piece is Partial, so "A1," passes IsValidInputSoFar.
                if (string.IsNullOrEmpty(range) == true) {
                    _status = eStatus.Partial;
                    return;
                }

                var strings = range.Split(rangeSeparator);
                var prefixAndSuffixes = strings.Select(x => new PrefixAndSuffix(x)).ToArray();
                // One part is a single ID that serves as both ends; more than one '-' makes the
                // piece Bad.
                if (prefixAndSuffixes.Length == 1) {
                    _from = _thru = prefixAndSuffixes[0];
                }
                else if (prefixAndSuffixes.Length == 2) {
                    _from = prefixAndSuffixes[0];
                    _thru = prefixAndSuffixes[1];
                }
                else {
                    _status = eStatus.Bad;
                    return;
                }

                // A leading '-' leaves the first end empty and invalid, so "-3" is Bad, whereas
                // "A1-" becomes Partial below.
                if (_from.IsValid == false) {
                    _status = eStatus.Bad;
                    return;
                }

                if (_thru.IsEmpty) {
                    _status = eStatus.Partial;
                    return;
                }

                if (_thru.IsValid == false) {
                    _status = eStatus.Bad;
                    return;
                }

                // When both ends have letters, every letter between them is used, so "A1-C2" uses
                // A, B and C. A lettered start with a bare-number end keeps the start's letter
                // ("A1-5"), a bare start with a lettered end is Bad, and no letters gives one
                // empty prefix.
                var alphaPrefixes = new List<string>();
                if (_from.HasAlphaPrefix) {
                    if (_thru.HasAlphaPrefix == false) {
                        alphaPrefixes.Add(_from.AlphaPrefix);
                    }
                    else {
                        // Reversed letters, as in "C1-A2", are Bad.
                        if (string.Compare(_from.AlphaPrefix, _thru.AlphaPrefix) > 0) {
                            _status = eStatus.Bad;
                            return;
                        }
                        var overridingPrefixChar = _from.AlphaPrefix[0];
                        var prefixCharCount = (_thru.AlphaPrefix[0] - _from.AlphaPrefix[0]) + 1;
                        for (var x = 0; x < prefixCharCount; x++) {
                            var alphaPrefix = ((char)(overridingPrefixChar + x)).ToString();
                            alphaPrefixes.Add(alphaPrefix);
                        }
                    }
                }
                else {
                    if (_thru.HasAlphaPrefix == true) {
                        _status = eStatus.Bad;
                        return;
                    }
                    alphaPrefixes.Add("");
                }

                int fromNumber, thruNumber, newCountOfColumnIDs;
                // A numbered start needs a numbered end, so "A1-B" is Partial; int.Parse drops
                // leading zeros, so "A01" yields "A1".
                if (_from.HasNumericSuffix) {
                    if (_thru.HasNumericSuffix == false) {
                        _status = eStatus.Partial;
                        return;
                    }
                    fromNumber = int.Parse(_from.NumericSuffix);
                    thruNumber = int.Parse(_thru.NumericSuffix);
                    // A start above the end, such as "A5-1" or "A10-1", may still become
                    // "A5-12" or "A10-15", so it stays partial while the end has one digit.
                    if (fromNumber > thruNumber) {
                        if (fromNumber <= 9 || _thru.NumericSuffix.Length == 1) {
                            _status = eStatus.Partial;
                            return;
                        }
                        _status = eStatus.Bad;
                        return;
                    }
                    // "A1-C2" gives 3 letters times 2 numbers, 6 IDs; "A1-D30" gives 4 times 30,
                    // 120, which is over 99 and so Bad.
                    var columnsNumericCount = (thruNumber - fromNumber) + 1;
                    newCountOfColumnIDs = alphaPrefixes.Count * columnsNumericCount;
                    if (newCountOfColumnIDs > 99) {
                        _status = eStatus.Bad;
                        return;
                    }
                }
                else {
                    // Without numbers both ends must be bare letters, so "A-B3" is Bad and "A-C"
                    // yields A, B, C.
                    if (_thru.HasNumericSuffix == true) {
                        _status = eStatus.Bad;
                        return;
                    }
                    fromNumber = thruNumber = newCountOfColumnIDs = 0;
                }

                var columnIDs = new List<string>();
                if (newCountOfColumnIDs == 0) {
                    columnIDs.AddRange(alphaPrefixes);
                }
                else {
                    foreach (var alphaPrefix in alphaPrefixes) {
                        // Each letter gets the full number run in turn: A1, A2, B1, B2.
                        for (var intailSuffix = fromNumber; intailSuffix <= thruNumber; intailSuffix++) {
                            var columnID = alphaPrefix + intailSuffix;
                            columnIDs.Add(columnID);
                        }
                    }
                }

                _status = eStatus.Good;
                _columnIDs = columnIDs.ToArray();
            }

            enum eStatus
            {
                Partial,
                Good,
                Bad,
            }
        }
    }
}
