/*
 * Holds a downloaded field definition: ten part slots, each with a nid and a repeating flag, ten
 * choice strings, integer and money limits, several names and texts, a type value and an optional
 * set of selection nids. The scanner constructor fills all of these in one fixed sequence after
 * the base record fields, and the public members expose them read-only. Derived members split the
 * filled part slots by their repeating flag and list the non-empty choices when the type is
 * IsChoice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sollevik;
namespace MobileDatabase.Download
{
    public class UxField : PlusOptionRecord
    {
        /// <summary>
        /// Part nids for slots one to ten; the derived part lists treat 0 as an empty slot and skip
        /// it.
        /// </summary>
        private int part1UxFieldNid;
        private int part2UxFieldNid;
        private int part3UxFieldNid;
        private int part4UxFieldNid;
        private int part5UxFieldNid;
        private int part6UxFieldNid;
        private int part7UxFieldNid;
        private int part8UxFieldNid;
        private int part9UxFieldNid;
        private int part10UxFieldNid;
        /// <summary>
        /// Repeating flags, each paired with the part nid of the same slot number; a flag on an
        /// empty slot is ignored by the derived lists.
        /// </summary>
        private bool part1IsRepeating;
        private bool part2IsRepeating;
        private bool part3IsRepeating;
        private bool part4IsRepeating;
        private bool part5IsRepeating;
        private bool part6IsRepeating;
        private bool part7IsRepeating;
        private bool part8IsRepeating;
        private bool part9IsRepeating;
        private bool part10IsRepeating;
        /// <summary>
        /// Choice texts for slots one to ten; GetChoices drops null and empty ones.
        /// </summary>
        private string choice1;
        private string choice2;
        private string choice3;
        private string choice4;
        private string choice5;
        private string choice6;
        private string choice7;
        private string choice8;
        private string choice9;
        private string choice10;
        private int intMinimum;
        private int intMaximum;
        /// <summary>
        /// Money limits are held as integer hundredths and scaled by the Money properties.
        /// </summary>
        private int moneyMinimum;
        private int moneyMaximum;
        private string recordName;
        private int maxTextLength;
        private int digitsBeforeDecimal;
        private int digitsAfterDecimal;
        private eUxFieldType uxFieldType;
        private string hostRecordName;
        private string surveyQuestionText;
        private string singularName;
        private string pluralName;
        private string parts_SingularName;
        private string parts_PluralName;
        public UxField()
        {
        }
        /// <summary>
        /// Returns the record nid from the base, so a field's own nid and RecNid are the same
        /// value.
        /// </summary>
        public int UxFieldNid { get { return RecNid; } }
        public int Part1UxFieldNid { get { return part1UxFieldNid; } }
        public int Part2UxFieldNid { get { return part2UxFieldNid; } }
        public int Part3UxFieldNid { get { return part3UxFieldNid; } }
        public int Part4UxFieldNid { get { return part4UxFieldNid; } }
        public int Part5UxFieldNid { get { return part5UxFieldNid; } }
        public int Part6UxFieldNid { get { return part6UxFieldNid; } }
        public int Part7UxFieldNid { get { return part7UxFieldNid; } }
        public int Part8UxFieldNid { get { return part8UxFieldNid; } }
        public int Part9UxFieldNid { get { return part9UxFieldNid; } }
        public int Part10UxFieldNid { get { return part10UxFieldNid; } }
        public bool Part1IsRepeating { get { return part1IsRepeating; } }
        public bool Part2IsRepeating { get { return part2IsRepeating; } }
        public bool Part3IsRepeating { get { return part3IsRepeating; } }
        public bool Part4IsRepeating { get { return part4IsRepeating; } }
        public bool Part5IsRepeating { get { return part5IsRepeating; } }
        public bool Part6IsRepeating { get { return part6IsRepeating; } }
        public bool Part7IsRepeating { get { return part7IsRepeating; } }
        public bool Part8IsRepeating { get { return part8IsRepeating; } }
        public bool Part9IsRepeating { get { return part9IsRepeating; } }
        public bool Part10IsRepeating { get { return part10IsRepeating; } }
        public string Choice1 { get { return choice1; } }
        public string Choice2 { get { return choice2; } }
        public string Choice3 { get { return choice3; } }
        public string Choice4 { get { return choice4; } }
        public string Choice5 { get { return choice5; } }
        public string Choice6 { get { return choice6; } }
        public string Choice7 { get { return choice7; } }
        public string Choice8 { get { return choice8; } }
        public string Choice9 { get { return choice9; } }
        public string Choice10 { get { return choice10; } }
        public int IntMinimum { get { return intMinimum; } }
        public int IntMaximum { get { return intMaximum; } }
        /// <summary>
        /// Divides the stored hundredths by 100 in decimal, so 1250 gives exactly 12.50 with no
        /// floating-point rounding.
        /// </summary>
        public decimal MoneyMinimum { get { return Convert.ToDecimal(moneyMinimum) / 100M; } }
        public decimal MoneyMaximum { get { return Convert.ToDecimal(moneyMaximum) / 100M; } }
        public string RecordName { get { return recordName; } }
        //-----------------------------------------------
        public int MaxTextLength { get { return maxTextLength; } }
        public int DigitsBeforeDecimal { get { return digitsBeforeDecimal; } }
        public int DigitsAfterDecimal { get { return digitsAfterDecimal; } }
        public eUxFieldType UxFieldType { get { return uxFieldType; } }
        public string HostRecordName { get { return hostRecordName; } }
        public string SurveyQuestionText { get { return surveyQuestionText; } }
        public string SingularName { get { return singularName; } }
        public string PluralName { get { return pluralName; } }
        //-----------------------------------------------
        public string Parts_SingularName { get { return parts_SingularName; } }
        public string Parts_PluralName { get { return parts_PluralName; } }
        /// <summary>
        /// Null, not empty, when the record carried a selector count of zero, so callers must check
        /// for null before using it.
        /// </summary>
        public RecNidSet RecordSelectionNids { get; private set; }
        //-----------------------------------------------
        // compute some derived information ********************************
        public int[] NonRepeatingPartsUxFieldNids
        {
            // Builds a new array on each read, in slot order, from slots with a nonzero nid and a
            // false flag; with slot 1 = 5 repeating, slot 2 = 8 not repeating and slot 3 = 0, this
            // gives [8].
            get
            {
                var result = new List<int>();
                if (part1UxFieldNid != 0 && !part1IsRepeating) result.Add(part1UxFieldNid);
                if (part2UxFieldNid != 0 && !part2IsRepeating) result.Add(part2UxFieldNid);
                if (part3UxFieldNid != 0 && !part3IsRepeating) result.Add(part3UxFieldNid);
                if (part4UxFieldNid != 0 && !part4IsRepeating) result.Add(part4UxFieldNid);
                if (part5UxFieldNid != 0 && !part5IsRepeating) result.Add(part5UxFieldNid);
                if (part6UxFieldNid != 0 && !part6IsRepeating) result.Add(part6UxFieldNid);
                if (part7UxFieldNid != 0 && !part7IsRepeating) result.Add(part7UxFieldNid);
                if (part8UxFieldNid != 0 && !part8IsRepeating) result.Add(part8UxFieldNid);
                if (part9UxFieldNid != 0 && !part9IsRepeating) result.Add(part9UxFieldNid);
                if (part10UxFieldNid != 0 && !part10IsRepeating) result.Add(part10UxFieldNid);
                // ToArray gives the caller its own array, so changes to it do not touch this
                // record.
                return result.ToArray();
            }
        } 
        public int[] RepeatingPartsUxFieldNids
        {
            // Mirror of NonRepeatingPartsUxFieldNids taking the flagged slots instead; the same
            // example gives [5], and the two arrays together cover every nonzero slot exactly
            // once.
            get
            {
                var result = new List<int>();
                if (part1UxFieldNid != 0 && part1IsRepeating) result.Add(part1UxFieldNid);
                if (part2UxFieldNid != 0 && part2IsRepeating) result.Add(part2UxFieldNid);
                if (part3UxFieldNid != 0 && part3IsRepeating) result.Add(part3UxFieldNid);
                if (part4UxFieldNid != 0 && part4IsRepeating) result.Add(part4UxFieldNid);
                if (part5UxFieldNid != 0 && part5IsRepeating) result.Add(part5UxFieldNid);
                if (part6UxFieldNid != 0 && part6IsRepeating) result.Add(part6UxFieldNid);
                if (part7UxFieldNid != 0 && part7IsRepeating) result.Add(part7UxFieldNid);
                if (part8UxFieldNid != 0 && part8IsRepeating) result.Add(part8UxFieldNid);
                if (part9UxFieldNid != 0 && part9IsRepeating) result.Add(part9UxFieldNid);
                if (part10UxFieldNid != 0 && part10IsRepeating) result.Add(part10UxFieldNid);
                return result.ToArray();
            }
        }
        //=== GetChoices() =============================================================
        /// <summary>
        /// Return the list of strings in the choice fields of a ChoiceField.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<string> GetChoices()
        {
            // Any other field type yields an empty sequence even when choice texts are present; as
            // an iterator, the check and the filtering run again on each enumeration.
            if (this.UxFieldType == eUxFieldType.IsChoice)
            {
                // Empty slots are skipped rather than ending the list, so with choices 1 and 3 set
                // and 2 blank, two strings come back in slot order.
                if (string.IsNullOrEmpty(this.Choice1) == false) yield return this.Choice1;
                if (string.IsNullOrEmpty(this.Choice2) == false) yield return this.Choice2;
                if (string.IsNullOrEmpty(this.Choice3) == false) yield return this.Choice3;
                if (string.IsNullOrEmpty(this.Choice4) == false) yield return this.Choice4;
                if (string.IsNullOrEmpty(this.Choice5) == false) yield return this.Choice5;
                if (string.IsNullOrEmpty(this.Choice6) == false) yield return this.Choice6;
                if (string.IsNullOrEmpty(this.Choice7) == false) yield return this.Choice7;
                if (string.IsNullOrEmpty(this.Choice8) == false) yield return this.Choice8;
                if (string.IsNullOrEmpty(this.Choice9) == false) yield return this.Choice9;
                if (string.IsNullOrEmpty(this.Choice10) == false) yield return this.Choice10;
            }
        }
        //-----------------------------------------------
        internal UxField(FieldScanner rr)
            : base(rr)
        {
            //--------- scan the fields from the Rec Format file
            part1UxFieldNid = rr.FetchInt();
            part2UxFieldNid = rr.FetchInt();
            part3UxFieldNid = rr.FetchInt();
            part4UxFieldNid = rr.FetchInt();
            part5UxFieldNid = rr.FetchInt();

            part6UxFieldNid = rr.FetchInt();
            part7UxFieldNid = rr.FetchInt();
            part8UxFieldNid = rr.FetchInt();
            part9UxFieldNid = rr.FetchInt();
            part10UxFieldNid = rr.FetchInt();

            // After the ten part nids come the ten repeating flags in the same slot order; each
            // fetch takes the next field from the scanner, so this sequence has to match the
            // record layout exactly.
            part1IsRepeating = rr.FetchBool();
            part2IsRepeating = rr.FetchBool();
            part3IsRepeating = rr.FetchBool();
            part4IsRepeating = rr.FetchBool();
            part5IsRepeating = rr.FetchBool(); 

            part6IsRepeating = rr.FetchBool();
            part7IsRepeating = rr.FetchBool();
            part8IsRepeating = rr.FetchBool();
            part9IsRepeating = rr.FetchBool();
            part10IsRepeating = rr.FetchBool();

            choice1 = rr.FetchField();
            choice2 = rr.FetchField();
            choice3 = rr.FetchField();
            choice4 = rr.FetchField();
            choice5 = rr.FetchField();

            choice6 = rr.FetchField();
            choice7 = rr.FetchField();
            choice8 = rr.FetchField();
            choice9 = rr.FetchField();
            choice10 = rr.FetchField();

            // Read as plain ints and exposed unchanged, unlike the money pair that follows.
            intMinimum = rr.FetchInt();
            intMaximum = rr.FetchInt();

            // Stored unscaled; MoneyMinimum and MoneyMaximum divide by 100 when read.
            moneyMinimum = rr.FetchInt();
            moneyMaximum = rr.FetchInt();

            recordName = rr.FetchField();

            maxTextLength = rr.FetchInt();

            digitsBeforeDecimal = rr.FetchInt();
            digitsAfterDecimal = rr.FetchInt();
            // The enum cast accepts any integer, so an unknown code becomes an unnamed
            // eUxFieldType value rather than an error.
            uxFieldType = (eUxFieldType)rr.FetchInt();
            hostRecordName = rr.FetchField();
            surveyQuestionText = rr.FetchField();
            singularName = rr.FetchField();
            pluralName = rr.FetchField();
            parts_SingularName = rr.FetchField();
            parts_PluralName = rr.FetchField();

            // A count comes before the selector nids; with a count of 3, the next three ints are
            // added to a new set, while 0 leaves the property null and reads nothing more.
            int numSelectors = rr.FetchInt();
            if (numSelectors != 0)
            {
                RecordSelectionNids = new RecNidSet();
                // The loop reads exactly numSelectors ints; a negative count skips the loop but
                // still creates an empty set.
                for (int i = 0; i < numSelectors; i++)
                    RecordSelectionNids.Add(rr.FetchInt());
            }
            else RecordSelectionNids = null;

        } // end of constructor
    } // end of class
}
