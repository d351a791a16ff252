using System.Xml.Linq;

namespace MobileDatabase.Download
{
	/// <summary>
	/// One line to pick onto a pallet: the item and quantity for one order.
	/// </summary>
	public class PalletLine
	{
		public string PalletID { get; set; }

		public int OrderNumber { get; set; }

		public int ItemNid { get; set; }

		public int Qty { get; set; }

		public XElement ToXElement()
		{
			return ToXElement("PalletLine");
		}

		public XElement ToXElement(string Name)
		{
			return new XElement(Name,
				new XAttribute("PalletID", PalletID ?? ""),
				new XAttribute("OrderNumber", OrderNumber),
				new XAttribute("ItemNid", ItemNid),
				new XAttribute("Qty", Qty));
		}
	}
}
