/*
 * Carries one employee's pick work, the pallet lines to pick and their item details, and turns it
 * into XML: one element with EmpNid and AssignmentsAreFresh attributes, followed by each pallet
 * line's element and then each item info's element.
 */
using System.Linq;
using System.Xml.Linq;
using sollevik.PricingLogic;

namespace MobileDatabase.Download
{
	public class EmployeePickData
	{
		public EmployeePickData()
		{
		}

		public EmployeePickData(int EmpNid)
		{
			this.EmpNid = EmpNid;
		}

		public int EmpNid { get; set; }

		public PalletLine[] PalletLinesToPick { get; set; }

		public TinyItemInfo[] ItemInfos { get; set; }

		public bool AssignmentsAreFresh { get; set; }

		public XElement ToXElement()
		{
			return ToXElement("EmployeePickData");
		}

		public XElement ToXElement(string Name)
		{
			var Result = new XElement(Name,
				new XAttribute("EmpNid", EmpNid),
				new XAttribute("AssignmentsAreFresh", AssignmentsAreFresh));

			// A null array adds no children instead of failing.
			if (PalletLinesToPick != null)
				Result.Add(PalletLinesToPick.Select(x => x.ToXElement()).ToArray());

			if (ItemInfos != null)
				Result.Add(ItemInfos.Select(x => x.ToXElement()).ToArray());

			return Result;
		}
	}
}
