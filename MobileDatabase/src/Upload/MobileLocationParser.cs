/*
 * Writes a learned item location as a token blob, and reads one back. ToBlob writes ItemNid last,
 * and FromBlob depends on that order. FromBlob collects the other fields into locals and builds a
 * LearnedLocation only when it reaches the ItemNid token, then resets those locals. With several
 * records in one blob, only the last is returned; with no ItemNid token, the result is null.
 */
using System;
using sollevik;

namespace MobileDatabase.Upload
{
  public static class MobileLocationParser
  {
    public static string ToBlob( LearnedLocation loc)
    {
      var blob = new TokenBlob();

      blob.AddInt( (char)eToken.EnteredByNid, loc.EnteredByNid);
      blob.AddDateTime( (char)eToken.EnteredTime, loc.EnteredTime);
      blob.AddString( (char)eToken.Location, loc.Location);
      blob.AddString( (char)eToken.OldLocation, loc.OldLocation);
      blob.AddString( (char)eToken.Backstock, loc.Backstock);
      blob.AddString( (char)eToken.OldBackstock, loc.OldBackstock);
      blob.AddInt( (char)eToken.Warehouse, loc.WhseNid);
      blob.AddInt( (char)eToken.Status, loc.Status);
      // ItemNid must stay the final token, because reading it is what makes FromBlob create the
      // object.
      blob.AddInt( (char)eToken.ItemNid, loc.ItemNid);

      return blob.ToString();
    }

    public enum eToken
    {
      EnteredByNid = 'E',
      EnteredTime = 'T',
      ItemNid = 'I',
      Location = 'L',
      Backstock = 'B',
      Status = 'S',
      OldLocation = 'O',
      OldBackstock = 'Q',
      Warehouse = 'W',
    }

    public static LearnedLocation FromBlob( string blob)
    {
      // Stays null unless an ItemNid token is read.
      LearnedLocation rc = null;

      var loc = "";
      var oldLoc = "";
      var bstk = "";
      var oldBstk = "";
      var status = 0;
      var whse = 0;
      var enteredBy = 0;
      var enteredTime = DateTime.MinValue;
      foreach( var field in TokenBlob.Tokens( blob))
      {
        switch( (eToken)field.Token)
        {
        case eToken.Location:
          loc = field.StringValue;
          break;
        case eToken.OldLocation:
          oldLoc = field.StringValue;
          break;
        case eToken.Backstock:
          bstk = field.StringValue;
          break;
        case eToken.OldBackstock:
          oldBstk = field.StringValue;
          break;
        case eToken.Status:
          status = field.IntValue;
          break;
        case eToken.EnteredByNid:
          enteredBy = field.IntValue;
          break;
        case eToken.EnteredTime:
          enteredTime = field.DateTimeValue;
          break;
        case eToken.Warehouse:
          whse = field.IntValue;
          break;
        case eToken.ItemNid:
          // Old values go before new ones in the argument order, which differs from the order
          // ToBlob writes them.
          rc = new LearnedLocation( field.IntValue, oldLoc, loc, oldBstk, bstk, status, enteredBy, whse, enteredTime);
          // The reset keeps a following record in the same blob from taking this record's values.
          loc = "";
          oldLoc = "";
          bstk = "";
          oldBstk = "";
          enteredBy = 0;
          enteredTime = DateTime.MinValue;
          status = 0;
          whse = 0;
          break;
        }
      }
      return rc;
    }
  }
}
