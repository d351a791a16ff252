/*
 * Keeps trade returns keyed by TicketNumber. A return whose number is already recorded replaces it
 * in place. Any other return is given a temporary ticket number from MobileCache before it is
 * stored, and the journal line is written afterwards, so it carries that number.
 */
using System.Linq;
using System.Collections.Generic;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private List<TradeReturn> _RecordedTradeReturns = new List<TradeReturn>();
    public int NbrOfTradeReturnsToUpload { get { return _RecordedTradeReturns.Count; } }
    public IEnumerable<TradeReturn> RecordedTradeReturns { get { return _RecordedTradeReturns; } }
    public void AddOrReplaceTradeReturn(MobileCache mobileCache, TradeReturn TradeReturn)
    {
      AddOrReplaceTradeReturnCore(mobileCache, TradeReturn);
      AppendAndBackupTradeReturn(TradeReturn);      
    }
    private void AddOrReplaceTradeReturnCore(MobileCache mobileCache, TradeReturn TradeReturn)
    {
      for (int i = 0; i < _RecordedTradeReturns.Count; i++)
      {
        if (_RecordedTradeReturns[i].TicketNumber == TradeReturn.TicketNumber)
        {
          _RecordedTradeReturns[i] = TradeReturn;
          return;
        }
      }
      TradeReturn.TicketNumber = mobileCache.GetNextTradeReturnTempTicketNumber();
      _RecordedTradeReturns.Add(TradeReturn);
    }
    /// <summary>
    /// A removal is journaled only when the ticket exists.
    /// </summary>
    public void RemoveTradeReturn(int TicketNumber)
    {
      if (_RecordedTradeReturns.Any(x => x.TicketNumber == TicketNumber))
      {
        AppendAndBackupTradeReturnRemoval(TicketNumber);
        RemoveTradeReturnCore(TicketNumber);
      }
    }
    public void RemoveTradeReturnCore(int TicketNumber)
    {
      _RecordedTradeReturns.Remove(_RecordedTradeReturns.First(x => x.TicketNumber == TicketNumber));
    }
  }
}
