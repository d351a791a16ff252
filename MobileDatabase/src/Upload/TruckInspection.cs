/*
 * Holds one truck inspection and moves it between a downloaded history record, explicit values,
 * and the TokenBlob string produced by ToBlob. Defects are kept as a set of inspection item nids,
 * and HasNoDefects and DefectCount are derived from that set. The blob constructor and Clear both
 * rely on the set already existing. While an inspection is under way, HasDefect, AddDefect and
 * RemoveDefect edit the set, HasData reports whether anything has been entered, and IsFinished
 * checks the fields required before it counts as complete.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;

using sollevik;

namespace MobileDatabase.Upload
{
    public class TruckInspection
    {
        /// <summary>
        /// Each member's character tags its field in the blob, and the blob constructor ignores
        /// fields whose characters match none of these.
        /// </summary>
        private enum eToken
        {
            TIInspectionNid    = 'c',
            InspectionTime     = 'd', 
            InspectorEmpNid    = 'e', 
            TruckNid           = 'x', 
            OdometerReading    = 'y', 
            TruckCondition     = 'z', 
            Comment            = 'n', 
            IsDriverInsp       = 's', 
            IsMechanicInsp     = 'i',
            HasNoDefects       = 'h', 
            SignatureVectors   = 'v', 
            TemperatureReading = 't',
            TruckNumber        = 'a',
            TrailerNumber      = 'b',
            BeginningOfDayInspection = 'f',
            EndOfDayInspection = 'g',
            Items              = 'T',
        }

        public int TIInspectionNid    { get; set; }
        public DateTime InspectionTime{ get; set; }
        public int InspectorEmpNid    { get; set; }
        public int TruckNid           { get; set; }
        public int OdometerReading    { get; set; }
        public string TruckCondition  { get; set; }
        public string Comment         { get; set; }
        public bool IsDriverInsp      { get; set; }
        public bool IsMechanicInsp    { get; set; }
        public bool HasNoDefects      { get { return !DefectTiItemNids.Any(); } } // To avoid having two properties and dealing with keeping them synced, HasNoDefects is serialized for ease of transferring data. When it is deserialized, this will be true if defectTiItemNids is empty
        public decimal TemperatureReading { get; set; }
        public string TruckNumber     { get; set; }
        public string TrailerNumber   { get; set; }
        public bool BeginningOfDayInspection { get; set; }
        public bool EndOfDayInspection { get; set; }

        /// <summary>
        /// The setter is private, and the set is assigned only by AssignDefectTiItemNids and the
        /// blob constructor. Because it is a set, adding the same item twice records a single
        /// defect.
        /// </summary>
        public System.Collections.Generic.HashSet<int> DefectTiItemNids { get; private set; }
        public int DefectCount        { get { return DefectTiItemNids.Count; } }

        // For use while doing a TI
        public bool HasDefect(int tiItemNid) { return DefectTiItemNids.Contains(tiItemNid); }
        public void AddDefect(int tiItemNid) { DefectTiItemNids.Add(tiItemNid); }
        public void RemoveDefect(int tiItemNid) { DefectTiItemNids.Remove(tiItemNid); }
        /// <summary>
        /// Copies the given nids into a new set, so later changes to the caller's collection do not
        /// reach this inspection and duplicate nids collapse into one.
        /// </summary>
        public void AssignDefectTiItemNids(IEnumerable<int> defectTiItemNids) { DefectTiItemNids = new System.Collections.Generic.HashSet<int>(defectTiItemNids); }
        public byte[] SignatureBytes  { get; set; }
        public SignatureVector[] SignatureVectors { get; set; }

        /// <summary>
        /// An inspection with no inspector, meaning InspectorEmpNid is 0, counts as held.
        /// </summary>
        public bool IsHeld            { get { return InspectorEmpNid == 0; } }

        /// <summary>
        /// Builds from a downloaded history record through the full constructor and then takes the
        /// record's signature vectors.
        /// </summary>
        public TruckInspection(Download.TruckInspectionHist hist) : this(hist.TIInspectionNid, hist.InspectionTime, hist.InspectorEmpNid, hist.TruckNid, hist.OdometerReading, hist.TruckCondition, hist.Comment, hist.IsDriverInsp, hist.IsMechanicInsp, hist.DefectTiItemNids, hist.TemperatureReading, hist.TruckNumber, hist.TrailerNumber)
        {
            SignatureVectors = hist.SignatureVectors;
        }

        public TruckInspection(int tiInspectionNid, DateTime inspectionTime, int inspectorEmpNid, int truckNid, int odometerReading, string truckCondition, string comment, bool isDriverInsp, bool isMechanicInsp, IEnumerable<int> defectTiItemNids, decimal temperatureReading, string truckNumber, string trailerNumber)
        {
            TIInspectionNid    = tiInspectionNid;
            InspectionTime     = inspectionTime;
            InspectorEmpNid    = inspectorEmpNid;
            TruckNid           = truckNid;
            OdometerReading    = odometerReading;
            TruckCondition     = truckCondition;
            Comment            = comment;
            IsDriverInsp       = isDriverInsp;
            IsMechanicInsp     = isMechanicInsp;
            TruckNumber        = truckNumber;
            TrailerNumber      = trailerNumber;
            AssignDefectTiItemNids(defectTiItemNids);
            TemperatureReading = temperatureReading;
        }

        /// <summary>
        /// Parses a blob written by ToBlob. The defect set is created first, so the Items field can
        /// add to it and the derived defect properties still work when the blob has no Items field.
        /// </summary>
        public TruckInspection(string blob)
        {
            DefectTiItemNids = new System.Collections.Generic.HashSet<int>();
            foreach (TokenBlob.Field field in TokenBlob.Tokens(blob))
            {
                eToken token = (eToken)field.Token;

                switch (token)
                {
                    case eToken.TIInspectionNid   : TIInspectionNid    = field.IntValue; break;
                    case eToken.InspectionTime    : InspectionTime     = field.DateTimeValue; break;
                    case eToken.InspectorEmpNid   : InspectorEmpNid    = field.IntValue; break;
                    case eToken.TruckNid          : TruckNid           = field.IntValue; break;
                    case eToken.OdometerReading   : OdometerReading    = field.IntValue; break;
                    case eToken.TruckCondition    : TruckCondition     = field.StringValue; break;
                    case eToken.Comment           : Comment            = field.StringValue; break;
                    case eToken.IsDriverInsp      : IsDriverInsp       = field.BoolValue; break;
                    case eToken.IsMechanicInsp    : IsMechanicInsp     = field.BoolValue; break;
                    case eToken.SignatureVectors  : SignatureVectors   = SignatureVector.Deserialize(field.StringValue).ToArray(); break;
                    // Items holds entries of the form inspectionNid-itemNid, each followed by ';'.
                    // For TIInspectionNid 7 with defects 3 and 5 the string is "7-3;7-5;".
                    // Splitting on ';' gives "7-3", "7-5" and a trailing empty piece, which is
                    // skipped.
                    case eToken.Items:
                        string allDefectTiItems = field.StringValue;
                        string[] defectTiItemAndTruckInspectionNids = allDefectTiItems.Split(';');
                        foreach (string defectItemAndTruckInspectionNid in defectTiItemAndTruckInspectionNids)
                        {
                            if (defectItemAndTruckInspectionNid.Trim() == String.Empty) continue;
                            string[] inspectionAndItemNid = defectItemAndTruckInspectionNid.Split(new char[] { '-' });
                            // Only the part after '-' is used, giving 3 and 5 in that example, and
                            // it is parsed with the invariant culture. A piece without a dash, or
                            // with a non-numeric item part, raises an exception.
                            int tiItemNid = int.Parse(inspectionAndItemNid[1], CultureInfo.InvariantCulture);
                            DefectTiItemNids.Add(tiItemNid);
                        }
                        break;
                    case eToken.TemperatureReading: TemperatureReading = field.Decimal2Value; break;
                    case eToken.TruckNumber       : TruckNumber        = field.StringValue; break;
                    case eToken.TrailerNumber     : TrailerNumber      = field.StringValue; break;
                    case eToken.BeginningOfDayInspection: BeginningOfDayInspection = field.BoolValue; break;
                    case eToken.EndOfDayInspection: EndOfDayInspection = field.BoolValue; break;
                    case eToken.HasNoDefects      : break; // Ignore. We let DefectCount be the distinguishing factor.
                    default                       : break;
                }
            }
        }

        /// <summary>
        /// Writes every field on each call, including empty strings and zeros. It also writes
        /// HasNoDefects, which the blob constructor ignores because the Items field already
        /// determines it.
        /// </summary>
        public string ToBlob()
        {
            TokenBlob b = new TokenBlob();
            b.AddInt((char)eToken.TIInspectionNid, TIInspectionNid);
            b.AddDateTime((char)eToken.InspectionTime, InspectionTime);
            b.AddInt((char)eToken.InspectorEmpNid, InspectorEmpNid);
            b.AddInt((char)eToken.TruckNid, TruckNid);
            b.AddInt((char)eToken.OdometerReading, OdometerReading);
            b.AddString((char)eToken.TruckCondition, TruckCondition);
            b.AddString((char)eToken.Comment, Comment);
            b.AddBool((char)eToken.IsDriverInsp, IsDriverInsp);
            b.AddBool((char)eToken.IsMechanicInsp, IsMechanicInsp);
            b.AddBool((char)eToken.HasNoDefects, HasNoDefects);
            b.AddString((char)eToken.SignatureVectors, SignatureVector.Serialize(SignatureVectors));
            string allDefectTiItems = "";
            if (DefectTiItemNids != null)
            {
                foreach (int tiItemNid in DefectTiItemNids)
                {
                    allDefectTiItems += TIInspectionNid+ "-" + tiItemNid + ";";
                }
            }
            b.AddString((char)eToken.Items, allDefectTiItems);
            b.AddDecimal2((char)eToken.TemperatureReading, TemperatureReading);
            b.AddString((char)eToken.TruckNumber, TruckNumber);
            b.AddString((char)eToken.TrailerNumber, TrailerNumber);
            b.AddBool((char)eToken.BeginningOfDayInspection, BeginningOfDayInspection);
            b.AddBool((char)eToken.EndOfDayInspection, EndOfDayInspection);
            return b.ToString();
        }

        /// <summary>
        /// An inspection is finished when truck and trailer numbers are present (checked only if
        /// the handheld record requires them), at least one signature vector exists, the odometer
        /// is above 0 and a truck condition has been entered. For example, with the requirement
        /// off, odometer 45210, one signature vector and condition "Good" return true, while the
        /// same values with odometer 0 return false.
        /// </summary>
        public bool IsFinished(MobileCache mobileCache)
        {
            bool requireTruckAndTrailerNumber = mobileCache.MobileDownload.HandheldRecord.RequireTruckAndTrailerNumber;
            if (!requireTruckAndTrailerNumber || (!string.IsNullOrEmpty(TruckNumber) && !string.IsNullOrEmpty(TrailerNumber)))
            {
                if (SignatureVectors.Any() && OdometerReading > 0)
                {
                    return !string.IsNullOrEmpty(TruckCondition);
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as any one entered value is present: a truck or trailer number, a
        /// comment, a positive odometer or temperature, or at least one defect.
        /// </summary>
        public bool HasData()
        {
            return !(    String.IsNullOrEmpty(TruckNumber) 
                      && String.IsNullOrEmpty(TrailerNumber) 
                      && OdometerReading <= 0
                      && HasNoDefects
                      && TemperatureReading <= 0
                      && String.IsNullOrEmpty(Comment)
                      && DefectCount <= 0);
        }

        /// <summary>
        /// Resets the values HasData checks, so HasData returns false afterwards. The nids,
        /// inspection time, truck condition, signatures and the inspection type flags are left
        /// unchanged.
        /// </summary>
        public void Clear()
        {
            TruckNumber = TrailerNumber = Comment = String.Empty;
            OdometerReading = 0;
            TemperatureReading = 0M;
            DefectTiItemNids.Clear();
        }
    }
}
