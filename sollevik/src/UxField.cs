/*
 * Models one field definition and its place in a tree of fields. Each field names up to ten part
 * fields by id, each flagged repeating or not, and resolves those ids through a shared Context
 * dictionary of all fields keyed by UxFieldNid. Part arrays, parent links, levels and the
 * repeating flag are computed lazily and cached, so Context and the Part slots must be filled
 * before any of them is first read; later edits are not picked up. Parent and Level each walk the
 * whole Context once and fill in every field's value, not just the caller's. The other members
 * derive display data: choice lists, a SQL table and column name, and a .NET format string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace sollevik
{
    public class UxField
    {
        /// <summary>
        /// Stays null until first read and is then never rebuilt; an empty array still counts as
        /// built.
        /// </summary>
        private UxField[] _RepeatingParts;
        /// <summary>
        /// Null is a valid parent for a top-level field, so a separate flag records whether the
        /// parent scan has set it.
        /// </summary>
        private UxField _Parent;
        private bool IsParentInitialized;
        /// <summary>
        /// The Level getter and SetLevel set this, with its flag, for every field in Context at
        /// once.
        /// </summary>
        private int _Level;
        private bool IsLevelInitialized;
        /// <summary>
        /// Cached the same way as _RepeatingParts.
        /// </summary>
        private UxField[] _NonRepeatingParts;
        /// <summary>
        /// Built from the two cached part arrays on first read.
        /// </summary>
        private UxField[] _RepeatingAndNonRepeatingParts;
        /// <summary>
        /// Null until IsRepeating first computes it.
        /// </summary>
        private bool? _IsRepeating;

        /// <summary>
        /// All fields keyed by UxFieldNid. Every id in the Part slots must be a key here. Each
        /// field in it needs its own Context set too, because Parent and Level read the part arrays
        /// of other fields.
        /// </summary>
        public IDictionary<int, UxField> Context { get; set; }
        public int UxFieldNid { get; set; }
        public bool ActiveFlag { get; set; }
        public string RecKey { get; set; }
        public string RecName { get; set; }
        public bool AddToRecordCache { get; set; }
        public string SurveyQuestion { get; set; }
        public string HostRecordName { get; set; }
        public string SingularName { get; set; }
        public string PluralName { get; set; }
        public string Parts_SingularName { get; set; }
        public string Parts_PluralName { get; set; }
        /// <summary>
        /// Ten slots naming part fields by id. An empty slot is skipped, and the matching
        /// PartNIsRepeating flag decides which of the two part lists the id lands in.
        /// </summary>
        public int? Part1UxFieldNid { get; set; }
        public int? Part2UxFieldNid { get; set; }
        public int? Part3UxFieldNid { get; set; }
        public int? Part4UxFieldNid { get; set; }
        public int? Part5UxFieldNid { get; set; }
        public int? Part6UxFieldNid { get; set; }
        public int? Part7UxFieldNid { get; set; }
        public int? Part8UxFieldNid { get; set; }
        public int? Part9UxFieldNid { get; set; }
        public int? Part10UxFieldNid { get; set; }
        public bool Part1IsRepeating { get; set; }
        public bool Part2IsRepeating { get; set; }
        public bool Part3IsRepeating { get; set; }
        public bool Part4IsRepeating { get; set; }
        public bool Part5IsRepeating { get; set; }
        public bool Part6IsRepeating { get; set; }
        public bool Part7IsRepeating { get; set; }
        public bool Part8IsRepeating { get; set; }
        public bool Part9IsRepeating { get; set; }
        public bool Part10IsRepeating { get; set; }
        public string Choice1 { get; set; }
        public string Choice2 { get; set; }
        public string Choice3 { get; set; }
        public string Choice4 { get; set; }
        public string Choice5 { get; set; }
        public string Choice6 { get; set; }
        public string Choice7 { get; set; }
        public string Choice8 { get; set; }
        public string Choice9 { get; set; }
        public string Choice10 { get; set; }
        public int? IntMinimum { get; set; }
        public int? IntMaximum { get; set; }
        public decimal? MoneyMinimum { get; set; }
        public decimal? MoneyMaximum { get; set; }
        public string RecordName { get; set; }
        public int? MaxTextLength { get; set; }
        public eUxFieldType UxFieldType { get; set; }
        public int? DigitsBeforeDecimal { get; set; }
        public int? DigitsAfterDecimal { get; set; }
        public bool IsLocked { get; set; }

        public override string ToString()
        {
            // For example, HostRecordName "Person" and RecName "first name" give
            // "dbo.UxPerson.FirstName".
            return String.Format("dbo.{0}.{1}", SqlTableName, GetSqlColumnName());
        }

        public string SqlTableName { get { return "Ux" + HostRecordName; } }

        /// <summary>
        /// Returns a list of the Choice1-10 values from this UxField.
        /// Choice_ values may be null if there are empty choices in the collection!
        /// </summary>
        public IList<string> IndexedChoices
        {
            get
            {
                // Slot i holds Choice(i+1), so a blank Choice3 leaves index 2 null and later
                // choices keep their positions.
                var choices = new string[10];
                if (!str.IsNullOrWhiteSpace(Choice1)) { choices[0] = this.Choice1; }
                if (!str.IsNullOrWhiteSpace(Choice2)) { choices[1] = this.Choice2; }
                if (!str.IsNullOrWhiteSpace(Choice3)) { choices[2] = this.Choice3; }
                if (!str.IsNullOrWhiteSpace(Choice4)) { choices[3] = this.Choice4; }
                if (!str.IsNullOrWhiteSpace(Choice5)) { choices[4] = this.Choice5; }
                if (!str.IsNullOrWhiteSpace(Choice6)) { choices[5] = this.Choice6; }
                if (!str.IsNullOrWhiteSpace(Choice7)) { choices[6] = this.Choice7; }
                if (!str.IsNullOrWhiteSpace(Choice8)) { choices[7] = this.Choice8; }
                if (!str.IsNullOrWhiteSpace(Choice9)) { choices[8] = this.Choice9; }
                if (!str.IsNullOrWhiteSpace(Choice10)) { choices[9] = this.Choice10; }
                return choices;
            }
        }

        /// <summary>
        /// Returns an enumerable of the Choice1-10 values from this UxField, excluding those that are blank/whitespace.
        /// </summary>
        public IEnumerable<string> AvailableChoices
        {
            get
            {
                // Filters the array built at this call, keeping the slot order of the non-blank
                // choices.
                return IndexedChoices.Where(c => !str.IsNullOrWhiteSpace(c));
            }
        }

        public UxField[] RepeatingParts
        {
            get
            {
                if (_RepeatingParts == null)
                {
                    // Looks up each repeating part id in this field's Context, in slot order.
                    _RepeatingParts = GetRepeatingParts().Select(x => Context[x]).ToArray();
                }
                return _RepeatingParts;
            }
        }

        public UxField Parent
        {
            get
            {
                // Fills _Parent for every part of every field in Context at once, so other fields
                // read afterwards return at once. A field that is no field's part keeps the flag
                // false and a null parent, so each read repeats the full scan. If several
                // containers list the same part, the container visited last in Context order wins.
                if (!IsParentInitialized)
                {
                    foreach (var u in Context.Values)
                    {
                        foreach (var p in u.RepeatingAndNonRepeatingParts)
                        {
                            p._Parent = u;
                            p.IsParentInitialized = true;
                        }
                    }
                }
                return _Parent;
            }
        }

        public int Level
        {
            get
            {
                // One pass over Context sets every field's level. A field not yet reached gets a
                // base of 1 for a multi-part type and 0 otherwise, then SetLevel pushes levels
                // down its parts. Example: a multi-part field A at 1 with a repeating part B puts
                // B at 2, and a non-repeating part C of B also gets 2.
                if (!IsLevelInitialized)
                {
                    foreach (var u in Context.Values)
                    {
                        if (!u.IsLevelInitialized)
                        {
                            if (u.UxFieldType == eUxFieldType.IsMultiPartUxField)
                            {
                                u._Level = 1;
                            }
                            else
                            {
                                u._Level = 0;
                            }
                            u.IsLevelInitialized = true;
                        }
                        // A part's level is derived from its container and carried down to the
                        // part's own parts, and it overwrites any base level the part got earlier.
                        foreach (var p in u.RepeatingParts)
                        {
                            SetLevel(p, 1 + u._Level);
                        }
                        foreach (var p in u.NonRepeatingParts)
                        {
                            SetLevel(p, u._Level);
                        }
                    }
                    // This can only still be unset when this exact object is not among Context's
                    // values, since every value is assigned above.
                    if (!IsLevelInitialized)
                    {
                        throw new Exception();
                    }
                }
                return _Level;
            }
        }

        public UxField[] NonRepeatingParts
        {
            get
            {
                if (_NonRepeatingParts == null)
                {
                    _NonRepeatingParts = GetNonRepeatingParts().Select(x => Context[x]).ToArray();
                }
                return _NonRepeatingParts;
            }
        }

        public UxField[] RepeatingAndNonRepeatingParts
        {
            get
            {
                if (_RepeatingAndNonRepeatingParts == null)
                {
                    // Non-repeating parts come first, then repeating ones, so this order differs
                    // from slot order; GetRepeatingAndNonRepeatingParts keeps slot order instead.
                    _RepeatingAndNonRepeatingParts = NonRepeatingParts.Concat(RepeatingParts).ToArray();
                }
                return _RepeatingAndNonRepeatingParts;
            }
        }

        public bool IsRepeating 
        {
            get {
                if (!_IsRepeating.HasValue)
                {
                    // True when any field in Context lists this id in a part slot flagged
                    // repeating.
                    _IsRepeating = IsRepeatingField(UxFieldNid, Context.Values);
                }
                return _IsRepeating.Value;
            }
        }

        /// <summary>
        /// Yields, in slot order, the ids of slots that hold an id and are flagged repeating. A
        /// flagged slot with no id is skipped, and ids are not deduplicated.
        /// </summary>
        public IEnumerable<int> GetRepeatingParts()
        {
            if (Part1IsRepeating && Part1UxFieldNid.HasValue)
            {
                yield return Part1UxFieldNid.Value;
            }
            if (Part2IsRepeating && Part2UxFieldNid.HasValue)
            {
                yield return Part2UxFieldNid.Value;
            }
            if (Part3IsRepeating && Part3UxFieldNid.HasValue)
            {
                yield return Part3UxFieldNid.Value;
            }
            if (Part4IsRepeating && Part4UxFieldNid.HasValue)
            {
                yield return Part4UxFieldNid.Value;
            }
            if (Part5IsRepeating && Part5UxFieldNid.HasValue)
            {
                yield return Part5UxFieldNid.Value;
            }
            if (Part6IsRepeating && Part6UxFieldNid.HasValue)
            {
                yield return Part6UxFieldNid.Value;
            }
            if (Part7IsRepeating && Part7UxFieldNid.HasValue)
            {
                yield return Part7UxFieldNid.Value;
            }
            if (Part8IsRepeating && Part8UxFieldNid.HasValue)
            {
                yield return Part8UxFieldNid.Value;
            }
            if (Part9IsRepeating && Part9UxFieldNid.HasValue)
            {
                yield return Part9UxFieldNid.Value;
            }
            if (Part10IsRepeating && Part10UxFieldNid.HasValue)
            {
                yield return Part10UxFieldNid.Value;
            }
        }

        /// <summary>
        /// Complement of GetRepeatingParts over the filled slots: between them, each filled slot is
        /// yielded exactly once.
        /// </summary>
        public IEnumerable<int> GetNonRepeatingParts()
        {
            if (!Part1IsRepeating && Part1UxFieldNid.HasValue)
            {
                yield return Part1UxFieldNid.Value;
            }
            if (!Part2IsRepeating && Part2UxFieldNid.HasValue)
            {
                yield return Part2UxFieldNid.Value;
            }
            if (!Part3IsRepeating && Part3UxFieldNid.HasValue)
            {
                yield return Part3UxFieldNid.Value;
            }
            if (!Part4IsRepeating && Part4UxFieldNid.HasValue)
            {
                yield return Part4UxFieldNid.Value;
            }
            if (!Part5IsRepeating && Part5UxFieldNid.HasValue)
            {
                yield return Part5UxFieldNid.Value;
            }
            if (!Part6IsRepeating && Part6UxFieldNid.HasValue)
            {
                yield return Part6UxFieldNid.Value;
            }
            if (!Part7IsRepeating && Part7UxFieldNid.HasValue)
            {
                yield return Part7UxFieldNid.Value;
            }
            if (!Part8IsRepeating && Part8UxFieldNid.HasValue)
            {
                yield return Part8UxFieldNid.Value;
            }
            if (!Part9IsRepeating && Part9UxFieldNid.HasValue)
            {
                yield return Part9UxFieldNid.Value;
            }
            if (!Part10IsRepeating && Part10UxFieldNid.HasValue)
            {
                yield return Part10UxFieldNid.Value;
            }
        }

        /// <summary>
        /// Every filled slot in order 1 to 10, whatever its repeating flag.
        /// </summary>
        public IEnumerable<int> GetRepeatingAndNonRepeatingParts()
        {
            if (Part1UxFieldNid.HasValue)
            {
                yield return Part1UxFieldNid.Value;
            }
            if (Part2UxFieldNid.HasValue)
            {
                yield return Part2UxFieldNid.Value;
            }
            if (Part3UxFieldNid.HasValue)
            {
                yield return Part3UxFieldNid.Value;
            }
            if (Part4UxFieldNid.HasValue)
            {
                yield return Part4UxFieldNid.Value;
            }
            if (Part5UxFieldNid.HasValue)
            {
                yield return Part5UxFieldNid.Value;
            }
            if (Part6UxFieldNid.HasValue)
            {
                yield return Part6UxFieldNid.Value;
            }
            if (Part7UxFieldNid.HasValue)
            {
                yield return Part7UxFieldNid.Value;
            }
            if (Part8UxFieldNid.HasValue)
            {
                yield return Part8UxFieldNid.Value;
            }
            if (Part9UxFieldNid.HasValue)
            {
                yield return Part9UxFieldNid.Value;
            }
            if (Part10UxFieldNid.HasValue)
            {
                yield return Part10UxFieldNid.Value;
            }
        }

        /// <summary>
        /// Builds a column name from RecName. It keeps upper- and lowercase letters, digits and
        /// underscores, drops all other characters, and uppercases a lowercase letter that starts
        /// the name or follows whitespace. Example: "first name 2" gives F, then "irst"; the space
        /// is dropped but remembered, so "n" becomes N; then "ame" and the digit 2, giving
        /// "FirstName2". A lowercase letter after punctuation keeps its case, so "e-mail" gives
        /// "email". A null RecName throws in the foreach.
        /// </summary>
        public string GetSqlColumnName()
        {
            var scn = new StringBuilder();
            // Starting as a space makes the first character count as following whitespace.
            char previousChar = ' ';
            foreach (char thisChar in RecName)
            {
                if (Char.IsLower(thisChar))
                {
                    if (Char.IsWhiteSpace(previousChar))
                    {
                        scn.Append(Char.ToUpper(thisChar));
                    }
                    else
                    {
                        scn.Append(thisChar);
                    }
                }
                else if (Char.IsUpper(thisChar) || Char.IsDigit(thisChar) || (thisChar == '_'))
                {
                    scn.Append(thisChar);
                }
                // Dropped characters still update previousChar, which is how a removed space
                // capitalizes the next letter.
                previousChar = thisChar;
            }
            return scn.ToString();
        }

        /// <summary>
        /// Sets the level on f and, recursively, on its parts: a repeating part sits one level
        /// deeper and a non-repeating part stays at the same level. It overwrites levels already
        /// set, and it assumes the part links form no cycle, since a cycle would recurse without
        /// end.
        /// </summary>
        private static void SetLevel(UxField f, int level)
        {
            f._Level = level;
            f.IsLevelInitialized = true;
            foreach (var p in f.RepeatingParts)
            {
                SetLevel(p, level + 1);
            }
            foreach (var p in f.NonRepeatingParts)
            {
                SetLevel(p, level);
            }
        }

        /// <summary>
        /// Scans the repeating part ids of every field in turn. A field counts as repeating as soon
        /// as one container lists it that way, even if others list it as non-repeating.
        /// </summary>
        private static bool IsRepeatingField(int UxFieldNid, IEnumerable<UxField> UxFields)
        {
            foreach (var field in UxFields)
            {
                if (field.GetRepeatingParts().Contains(UxFieldNid))
                {
                    return true;
                }
            }
            return false;
        }

        public string DataFormatString
        {
            get
            {
                // These are .NET format strings: "d" is the short date, "g" is the short date with
                // short time, and "c2" is currency with two decimals.
                switch (this.UxFieldType)
                {
                    // DigitsAfterDecimal 2 gives "n2"; a null value formats as empty and gives
                    // plain "n".
                    case eUxFieldType.IsDecimal: { return String.Format("n{0}", this.DigitsAfterDecimal); }
                    case eUxFieldType.IsDate: { return "d"; }
                    case eUxFieldType.IsTime: { return "g"; }
                    case eUxFieldType.IsDateTime: { return "g"; }
                    case eUxFieldType.IsMoney: { return "c2"; }
                    case eUxFieldType.IsInteger: { return String.Empty; }
                    // The backslash makes the percent sign a literal suffix, so the value is not
                    // multiplied by 100 as an unescaped % would do; 45 shows as 45%.
                    case eUxFieldType.IsPercent: { return @"#\%"; }
                    default: { return String.Empty; }
                }
            }
        }

        /// <summary>
        /// Identity rests on UxFieldNid alone, so two objects with the same id are equal whatever
        /// their other properties.
        /// </summary>
        public override bool Equals(object obj)
        {
            var that = obj as UxField;
            return (that != null) && (this.UxFieldNid == that.UxFieldNid);
        }

        public static bool operator ==(UxField thisField, UxField otherField)
        {
            // Static object.Equals handles nulls: two nulls are equal and a single null is not;
            // otherwise it calls the Equals override above.
            return Equals(thisField, otherField);
        }

        public static bool operator !=(UxField thisField, UxField otherField)
        {
            return !(thisField == otherField);
        }

        public override int GetHashCode()
        {
            // Matches Equals, since both use only UxFieldNid, so the id must not change while the
            // field is a key in a hashed collection.
            return this.UxFieldNid;
        }
    }
}
