/*
 * Keeps vending tickets keyed by TicketNumber, replacing in place and journaling "@V". Lookups by
 * customer and by equipment filter the list, and NbrVendTicketLines totals the lines over all
 * tickets.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using sollevik.VendLib;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    private System.Collections.Generic.List<VendTicket> _VendTickets = new System.Collections.Generic.List<VendTicket>();

    public IEnumerable<VendTicket> VendTickets { get { return _VendTickets; } }
    public int NbrVendTickets { get { return _VendTickets.Count; } }
    public int NbrVendTicketLines { get { return _VendTickets.SelectMany(x => x.Lines).Count(); } }
    
    public void AddOrReplaceVendTicket(VendTicket VendTicket)
    {
      AppendAndBackupVendTicket(VendTicket);
      AddOrReplaceVendTicketCore(VendTicket);
    }
    public void AddOrReplaceVendTicketCore(VendTicket VendTicket)
    {
      for (int i = 0; i < _VendTickets.Count; i++)
      {
        if (_VendTickets[i].TicketNumber == VendTicket.TicketNumber)
        {
          _VendTickets[i] = VendTicket;
          return;
        }
      }
      _VendTickets.Add(VendTicket);
    }
    public System.Collections.Generic.IEnumerable<sollevik.VendLib.VendTicket> GetVendTicketsForCustomer(int cusNid)
    {
      return _VendTickets.Where(x => x.CusNid == cusNid);
    }
    public sollevik.VendLib.VendTicket[] GetVendTicketsByEquipNid(int EquipNid)
    {
      // Returns an array snapshot, unlike the lazy per-customer query.
      return _VendTickets.Where(x => x.EquipNid == EquipNid).ToArray();
    }
    public int GetNumberOfVendingTicketsForCustomer(int cusNid)
    {
      var totalCount = 0;
      foreach (var p in _VendTickets)
      {
        if (p.CusNid == cusNid)
        {
          ++totalCount;
        }
      }
      return totalCount;
    }
  }
}
