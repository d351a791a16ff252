/*
 * Sends the server time and the list of out-of-stock item ids as XML.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace MobileDatabase.Download
{
	public class PickUpdate
	{
		public DateTime ServerTime { get; set; }

		public int[] OutOfStocks { get; set; }

		public XElement ToXElement()
		{
			return ToXElement("PickUpdate");
		}

		public XElement ToXElement(string Name)
		{
			var Result = new XElement(Name,
				new XAttribute("ServerTime", ServerTime));

			// The ids are joined into one text node, so {12, 40} gives "12,40"; a null or empty
			// array leaves the child out.
			if (OutOfStocks != null && OutOfStocks.Any())
				Result.Add(new XElement("OutOfStockItemNids", string.Join(",", OutOfStocks.Select(x => x.ToString()).ToArray())));

			return Result;
		}
	}
}
