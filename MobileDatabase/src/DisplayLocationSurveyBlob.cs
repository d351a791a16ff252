/*
 * Converts a display location survey and its lines to a token blob for upload, and back. ToBlob
 * writes the survey id, location, employee and time, then for each line its id, each nullable
 * field only when it has a value, and a ';' terminator; the whole string then passes through
 * GetSafeMobileString with a space. FromBlob decodes that string, then reads the tokens in order.
 * It sets the survey fields directly and gathers line fields into a pending Line that is added on
 * each ';'. Line fields after the last terminator are never added.
 */
#region snippet_PartNamespaceAndUsing

using System;
using MobileDatabase.Upload;

namespace MobileDatabase
{
  public static class DisplayLocationSurveyBlob
  {
    /// <summary>
    /// Uppercase letters are survey fields and lowercase letters are line fields. ToBlob writes
    /// these same characters as literals, so changing a value here needs the matching literal
    /// changed there.
    /// </summary>
    private enum eTokens
    {
      DisplayLocationSurveyNid = 'A',
      DisplayLocationNid = 'B',
      RecordedByEmpNid = 'C',
      RecordedTime = 'D',
      DisplayLocationSurveyLineNid = 'a',
      Count = 'b',
      ItemNid = 'c',
      BrandNid = 'd',
      PkgNid = 'e',
      Note = 'f',
      LineTerminator = ';',
    }

    public static string ToBlob( this sollevik.DisplayLocationSurvey survey)
    {
      var t = new MobileDatabase.Upload.TokenBlob();
      
      t.AddInt( 'A', survey.DisplayLocationSurveyNid);
      t.AddInt( 'B', survey.DisplayLocationNid);
      t.AddInt( 'C', survey.RecordedByEmpNid);
      t.AddDateTime( 'D', survey.RecordedTime);
      foreach( var line in survey.Lines)
      {
        t.AddInt( 'a', line.DisplayLocationSurveyLineNid);
        if( line.Count != null)
          t.AddInt( 'b', line.Count.Value);
        if( line.ItemNid != null)
          t.AddInt( 'c', line.ItemNid.Value);
        if( line.BrandNid != null)
          t.AddInt( 'd', line.BrandNid.Value);
        if( line.PkgNid != null)
          t.AddInt( 'e', line.PkgNid.Value);
        if( line.Note != null)
          t.AddString( 'f', line.Note);
        // The terminator carries an empty value; FromBlob reacts only to the token, not to its
        // value.
        t.AddString( ';', String.Empty);
      }
      var blob = t.ToString();
      var safeBlob = TokenBlob.GetSafeMobileString( ' ', blob);
      return safeBlob;
    }
    
    public static sollevik.DisplayLocationSurvey FromBlob( string blob)
    {
      blob = TokenBlob.DecodeSafeMobileString( blob);
      var fields = TokenBlob.Tokens( blob, null);
      var survey = new sollevik.DisplayLocationSurvey();
      var line = new sollevik.DisplayLocationSurvey.Line();
      foreach( var field in fields)
      {
        // Tokens that match no member fall through the switch and are ignored.
        switch( (eTokens)field.Token)
        {
        case eTokens.DisplayLocationSurveyNid:
          survey.DisplayLocationSurveyNid = field.IntValue;
          break;
        case eTokens.DisplayLocationNid:
          survey.DisplayLocationNid = field.IntValue;
          break;
        case eTokens.RecordedByEmpNid:
          survey.RecordedByEmpNid = field.IntValue;
          break;
        case eTokens.RecordedTime:
          survey.RecordedTime = field.DateTimeValue;
          break;
        case eTokens.DisplayLocationSurveyLineNid:
          line.DisplayLocationSurveyLineNid = field.IntValue;
          break;
        case eTokens.Count:
          line.Count = field.IntValue;
          break;
        case eTokens.ItemNid:
          line.ItemNid = field.IntValue;
          break;
        case eTokens.BrandNid:
          line.BrandNid = field.IntValue;
          break;
        case eTokens.PkgNid:
          line.PkgNid = field.IntValue;
          break;
        case eTokens.Note:
          line.Note = field.StringValue;
          break;
        case eTokens.LineTerminator:
          survey.AddLine( line);
          // A fresh Line is created for the next one, so its absent optional fields stay null
          // instead of keeping the previous line's values.
          line = new sollevik.DisplayLocationSurvey.Line();
          break;
        }
      }
      return survey;
    }
  }
}

#endregion snippet_PartNamespaceAndUsing
