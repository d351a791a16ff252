/*
 * Keeps service tickets, one per ServiceTicketNumber. Adding removes any ticket with that number,
 * appends the new one and journals it as "@@c". Removal journals the whole removed ticket after
 * "!!", and only when a ticket was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MobileDatabase
{
  public partial class MobileUpload
  {
    readonly List<Upload.MobileServiceTicket> _serviceTickets = new List<Upload.MobileServiceTicket>();

    public int NbrServiceTicketsToUpload => _serviceTickets.Count(x => true);

    public IEnumerable<Upload.MobileServiceTicket> ServiceTickets => _serviceTickets;

    public void AddOrReplaceServiceTicket(Upload.MobileServiceTicket serviceTicket)
    {
      RemoveServiceTicketCore(serviceTicket.ServiceTicketNumber);
      _serviceTickets.Add(serviceTicket);
      AppendAndBackupServiceTicket(serviceTicket);
    }

    public void RemoveServiceTicket(int serviceTicketNumber)
    {
      var tkt = RemoveServiceTicketCore(serviceTicketNumber);
      if (tkt != null)
        AppendAndBackupServiceTicketRemoval(tkt);
    }

    private Upload.MobileServiceTicket RemoveServiceTicketCore(int serviceTicketNumber)
    {
      var ticket = _serviceTickets.FirstOrDefault(x => x.ServiceTicketNumber == serviceTicketNumber);
      if (ticket == null)
        return null;

      _serviceTickets.Remove(ticket);
      return ticket;
    }
  }
}
