/*
 * Models one survey of a display location: header numbers and a recorded time, plus lines keyed by
 * their own line number. Lines live in a dictionary, so adding a line whose number is already
 * present replaces the old one. Clone copies the header and every line, IsSimilarTo compares
 * location and lines only, and Equals adds the survey number, recorder and time on top of that.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace sollevik
{
    public class DisplayLocationSurvey : IEquatable<DisplayLocationSurvey>
    {
        public int DisplayLocationSurveyNid { get; set; }

        public int DisplayLocationNid { get; set; }

        public int RecordedByEmpNid { get; set; }

        public DateTime RecordedTime { get; set; }

        /// <summary>
        /// Keyed by DisplayLocationSurveyLineNid as it was when the line was added; changing a
        /// line's number afterwards leaves it under the old key.
        /// </summary>
        private readonly Dictionary<int, Line> _lines;

        public IEnumerable<Line> Lines
        {
            get { return _lines.Values; }
        }

        public void AddLine(Line line)
        {
            _lines[line.DisplayLocationSurveyLineNid] = line;
        }

        public void RemoveLine(int displayLocationSurveyLineNid)
        {
            // Removing a number that is not present leaves the survey unchanged.
            _lines.Remove(displayLocationSurveyLineNid);
        }



        public DisplayLocationSurvey()
        {
            _lines = new Dictionary<int, Line>();
        }

        public DisplayLocationSurvey Clone()
        {
            var copyOfDisplayLocationSurvey = new DisplayLocationSurvey
                {
                    DisplayLocationSurveyNid = this.DisplayLocationSurveyNid,
                    DisplayLocationNid = this.DisplayLocationNid,
                    RecordedByEmpNid = this.RecordedByEmpNid,
                    RecordedTime = this.RecordedTime
                };
            foreach (var kvp in this._lines)
            {
                // Each Line is copied field by field; its fields are numbers, nullable numbers and
                // a string, so the copy can be changed without touching the original.
                copyOfDisplayLocationSurvey._lines[kvp.Key] = kvp.Value.Clone();
            }
            return copyOfDisplayLocationSurvey;
        }

        public bool IsSimilarTo(DisplayLocationSurvey other)
        {
            if (other == null) return false;
            if (this.DisplayLocationNid != other.DisplayLocationNid)
                return false;
            // Pairs lines by key across the union of both key sets; the surveys match only when
            // every key yields a non-null line on both sides and the two lines are Equal, so a
            // different set of line numbers fails.
            var allKeys = _lines.Keys.Concat(other._lines.Keys).Distinct();
            foreach (var key in allKeys)
            {
              var thisLine = _lines.GetOrDefault(key);
             var otherLine = other._lines.GetOrDefault(key);
              if (thisLine == null) return false;
              if (otherLine == null) return false;
              if (!thisLine.Equals(otherLine)) return false;
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            var dlo = obj as DisplayLocationSurvey;
            return Equals(dlo);
        }

        public bool Equals(DisplayLocationSurvey other)
        {
            if (other == null) return false;
            if (this.DisplayLocationSurveyNid != other.DisplayLocationSurveyNid)
                return false;
            if (this.RecordedByEmpNid != other.RecordedByEmpNid)
                return false;
            if (this.RecordedTime != other.RecordedTime)
                return false;
            if (!IsSimilarTo(other))
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Uses only the survey number, which equal surveys always share, so equality and
            // hashing stay consistent; surveys that differ in other fields may share a hash.
            return DisplayLocationSurveyNid.GetHashCode();
        }

        public class Line: IEquatable<Line>
        {
            public int DisplayLocationSurveyLineNid { get; set; }

            public int? Count { get; set; }

            public int? ItemNid { get; set; }

            public int? BrandNid { get; set; }

            public int? PkgNid { get; set; }

            public string Note { get; set; }

            /// <summary>
            /// A line with no item number counts as a competitor's item.
            /// </summary>
            public bool IsCompetitorItem { get { return !ItemNid.HasValue; } }

            public Line Clone()
            {
                var copyOfLine = (Line) this.MemberwiseClone();
                return copyOfLine;
            }

            public override bool Equals(object obj)
            {
                var line = obj as Line;
                return Equals(line);
            }

            /// <summary>
            /// Compares every stored property; Note uses string equality by value, and two nulls in
            /// the same nullable field count as equal.
            /// </summary>
            public bool Equals(Line other)
            {
                if (other == null) return false;
                if (this.DisplayLocationSurveyLineNid != other.DisplayLocationSurveyLineNid)
                    return false;
                if (this.Count != other.Count)
                    return false;
                if (this.ItemNid != other.ItemNid)
                    return false;
                if (this.BrandNid != other.BrandNid)
                    return false;
                if (this.PkgNid != other.PkgNid)
                    return false;
                if (this.Note != other.Note)
                    return false;
                return true;
            }

            public override int GetHashCode()
            {
                return DisplayLocationSurveyLineNid.GetHashCode();
            }
        }
    }
}
