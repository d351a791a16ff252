/*
 * Converts a truck count to and from a token blob, where each value is tagged with a one-character
 * token. Each line's quantity is written before its item token, and parsing relies on that order
 * to pair them.
 */
using sollevik.PricingLogic;

namespace MobileDatabase.Upload
{
  public static class MobileTruckCountParser
  {
    /// <summary>
    /// Tokens are case-sensitive characters, so 'c' and 'C' are different fields.
    /// </summary>
    public enum eToken
    {
      TrkNid           = 'b',
      EnteredDateTime  = 'd',
      EnteredByNid     = 'c',
      ItemNid          = 'A',
      QtyCounted       = 'C',
    }

    public static TruckCount FromBlob(IDatabaseCache databaseCache, OrderCalculatorCache orderCalculatorCache, string blob)
    {
      var truckCount = new TruckCount(orderCalculatorCache);
      // Holds the most recent QtyCounted until the next ItemNid creates a line with it. It is
      // never reset, so an item without its own quantity reuses the previous one, or 0 if no
      // quantity came first.
      var qty = 0;

      foreach (var field in TokenBlob.Tokens(blob))
      {
        // Token values not in eToken match no case and are ignored.
        switch ((eToken)field.Token)
        {
          case eToken.EnteredByNid:
            truckCount.EnteredByNid = field.GetRecNid();
            break;
          case eToken.TrkNid:
            truckCount.TrkNid = field.GetRecNid();
            break;
          case eToken.EnteredDateTime:
            truckCount.EnteredDateTime = field.DateTimeValue;
            break;
          case eToken.QtyCounted:
            qty = field.IntValue;
            break;
          case eToken.ItemNid:
            var recNid = field.GetRecNid();
            var line = new TruckCountLine(databaseCache) {ItemNid = recNid, QtyCounted = qty};
            truckCount.AddLine(line);
            break;
        }
      }
      truckCount.EndConstructor(false);
      return truckCount;
    }

    public static string ToBlob(TruckCount truckCount)
    {
      var tb = new TokenBlob();
      tb.AddInt((char) eToken.TrkNid, truckCount.TrkNid);
      tb.AddDateTime((char)eToken.EnteredDateTime, truckCount.EnteredDateTime);
      tb.AddInt((char)eToken.EnteredByNid, truckCount.EnteredByNid);
      foreach (var line in truckCount.Lines)
      {
        tb.AddInt((char) eToken.QtyCounted, line.QtyCounted);
        tb.AddRecNid((char) eToken.ItemNid, line.ItemNid);
      }
      return tb.ToString();
    }
  }
}
