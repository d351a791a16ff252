/*
 * Carries one database change from a mobile client to the server as a token blob: the kind of
 * change, the target record id, an optional string value and the employee id. The blob constructor
 * reads tokens in any order, and any token that is absent leaves its property at the default.
 * ToBlob writes all four tokens under the same keys. FriendlyName and TableName map the kind of
 * change to display text and to "Contacts" or "Customers".
 */
using System;
using sollevik;
using MobileDatabase.Download;
using MobileDatabase.Upload;

namespace MobileDatabase.Upload
{
  /// <summary>
  /// Indicates to the server to make one change to the database.  Parsable 
  /// by the sollevik service.
  /// </summary>
  public class MobileChange
  {
    /// <summary>
    /// The numbers are what travel in the blob, because ToBlob casts Change to int, so existing
    /// values must keep their numbers. A new member also needs cases in FriendlyName and TableName,
    /// or it gets their default results.
    /// </summary>
    public enum eChange
    {
      ContactName = 1,
      ContactTitle = 2,
      ContactNote = 3,
      ContactPhoneNumber = 4,
      ContactPhoneNumber2 = 5,
      ContactEmail = 6,
      ContactOrdersFlag = 7,
      ContactDecisionMakerFlag = 8,
      CustomerOrderNote = 9,
      CustomerLiquorLicenseNumber = 10,
      CustomerLiquorLicenseExpirationDate = 11,
      CustomerLiquorLicenseTo = 12,
      CustomerHasDraftBeerFlag = 13,
      CustomerDisplayAccountStatus = 14,
      StopEquipNids = 15,
    }

    /// <summary>
    /// Single-character keys, cast to char when written.
    /// </summary>
    public enum eToken
    {
      Change = 'c',
      RecNid = 'r',
      Value = 'v',
      EmpNid = 'e',
    }

    public MobileChange()
    {
    }

    /// <summary>
    /// The int is cast to eChange without a range check, so a value such as 99 is stored as is and
    /// shows up later as "99" in FriendlyName and "" in TableName.
    /// </summary>
    public MobileChange( string blob)
    {
      foreach( var field in TokenBlob.Tokens( blob))
      {
        switch( (eToken)field.Token)
        {
        case eToken.Change:
          Change = (eChange)field.IntValue;
          break;
        case eToken.RecNid:
          RecNid = field.IntValue;
          break;
        case eToken.Value:
          Value = field.StringValue;
          break;
        case eToken.EmpNid:
          EmpNid = field.IntValue;
          break;
        }
      }
    }

    public eChange Change { get; set; }
    public int RecNid { get; set; }
    /// <summary>
    /// String value, when applicable.
    /// </summary>
    public string Value { get; set; }
    public int EmpNid { get; set; }
    public string FriendlyName
    {
      get
      {
        switch( Change)
        {
        case eChange.ContactName:
          return "Contact name";
        case eChange.ContactTitle:
          return "Contact title";
        case eChange.ContactNote:
          return "Contact note";
        case eChange.ContactPhoneNumber:
          return "Contact phone number";
        case eChange.ContactPhoneNumber2:
          return "Contact phone number 2";
        case eChange.ContactEmail:
          return "Contact email";
        case eChange.ContactOrdersFlag:
          return "Contact may order flag";
        case eChange.ContactDecisionMakerFlag:
          return "Contact makes decisions flag";
        case eChange.CustomerOrderNote:
          return "Customer order note";
        case eChange.CustomerLiquorLicenseNumber:
          return "Customer liquor license number";
        case eChange.CustomerLiquorLicenseExpirationDate:
          return "Customer liquor license expiration";
        case eChange.CustomerLiquorLicenseTo:
          return "Customer liquor license to";
        case eChange.CustomerHasDraftBeerFlag:
          return "Customer has draft beer flag";
        case eChange.CustomerDisplayAccountStatus:
          return "Customer display account status setting";
        case eChange.StopEquipNids:
          return "Equipment associated with stop";
        // Gives the member name, or the bare number for a value the enum does not define.
        default:
          return Change.ToString();
        }
      }
    }
    public string TableName
    {
      get
      {
        switch( Change)
        {
        case eChange.ContactName:
        case eChange.ContactTitle:
        case eChange.ContactNote:
        case eChange.ContactPhoneNumber:
        case eChange.ContactPhoneNumber2:
        case eChange.ContactEmail:
        case eChange.ContactOrdersFlag:
        case eChange.ContactDecisionMakerFlag:
          return "Contacts";
        case eChange.CustomerOrderNote:
        case eChange.CustomerLiquorLicenseNumber:
        case eChange.CustomerLiquorLicenseExpirationDate:
        case eChange.CustomerLiquorLicenseTo:
        case eChange.CustomerHasDraftBeerFlag:
        case eChange.CustomerDisplayAccountStatus:
        // Stop equipment changes are grouped with the customer fields.
        case eChange.StopEquipNids:
          return "Customers";

        default:
          // Any kind that is not listed above gets an empty table name.
          return "";
        }
      }
    }

    public string ToBlob()
    {
      var t = new TokenBlob();
      t.AddInt( (char)eToken.Change, (int)Change);
      t.AddInt( (char)eToken.RecNid, RecNid);
      // Value is written even when it is null.
      t.AddString( (char)eToken.Value, Value);
      t.AddInt( (char)eToken.EmpNid, EmpNid);
      return t.ToString();
    }

  }
}
