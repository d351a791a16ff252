namespace MobilePrinting
{
	using System.Collections.Generic;
	using System.Linq;

	using CommonTypes;

	using sollevik.PricingLogic;
	using sollevik.VendLib;


	/// <summary>
	/// The printing Spooler.
	/// </summary>
	public static partial class Spooler
	{
		#region Vending

		#region Report

		/// <summary>
		/// Returns an enumerable of print contracts the eterminal should pass to the printer bridge to process.
		/// </summary>
		/// <param name="pi">
		/// The print info.
		/// </param>
		/// <param name="tickets">
		/// The tickets to generate.
		/// </param>
		/// <returns>
		/// The <see cref="IEnumerable"/>.
		/// </returns>
		public static IEnumerable<PrintRequest> VendReport(PrintInfo pi, VendTicket[] tickets)
		{
			// The log entry is written only when enumeration starts, since this is a lazy
			// iterator.
			pi.AddSessionLogEntry("Printing vending invoices");
			foreach (var ticket in tickets)
			{
				// Tickets without vend fills produce no print request.
				if (ticket.GetVendFills().Any())
				{
					yield return new ThermalVendInvoice().Generate(pi, ticket);
				}
			}

			yield break;
		}
		#endregion
		#endregion
    }
}
