/*
 * Downloaded survey line: after the base fields it reads the survey, field, line number, trigger
 * field, trigger value, max score and two flags, in that order.
 */
namespace MobileDatabase.Download
{
  public class UxSurveyLine : PlusOptionRecord
  {
    public int    UxSurveyNid;
    public int    UxFieldNid;
    public int    LineNumber;
    public int    TriggerUxFieldNid;
    public string TriggerValue;
    public int    MaxScore;
    public bool   IsBlind;
    public bool   IsRequired;
    /// <summary>
    /// Exposes the base record id under the survey-line name.
    /// </summary>
    public int    UxSurveyLineNid { get { return RecNid; } }
    public UxSurveyLine() { }

    internal UxSurveyLine(FieldScanner rr) : base(rr) 
    { 
      UxSurveyNid = rr.FetchInt(); 
      UxFieldNid = rr.FetchInt(); 
      LineNumber = rr.FetchInt(); 
      TriggerUxFieldNid = rr.FetchInt(); 
      TriggerValue = rr.FetchField(); 
      MaxScore = rr.FetchInt(); 
      IsBlind = rr.FetchBool(); 
      IsRequired = rr.FetchBool();
    }
  }
}
