/*
 * Describes one piece of pick equipment and writes it to XML as a single element whose values are
 * all attributes.
 */
using System.Xml.Linq;

namespace MobileDatabase.Download
{
	public class PickEquipment
	{
		public int PickEquipmentNid { get; set; }

		public string RecKey { get; set; }

		public string RecName { get; set; }

		public string VocollectEquipmentDescription { get; set; }

		public int? VocollectEquipmentNumber { get; set; }

		public XElement ToXElement()
		{
			return ToXElement("PickEquipment");
		}

		public XElement ToXElement(string Name)
		{
			// A null RecKey or RecName yields null content, which XElement skips, so that
			// attribute is simply absent; the two Vocollect values below are left out the same way
			// when null.
			var Result = new XElement(Name,
				new XAttribute("PickEquipmentNid", PickEquipmentNid),
				RecKey == null ? null : new XAttribute("RecKey", RecKey),
				RecName == null ? null : new XAttribute("RecName", RecName));

			if (VocollectEquipmentDescription != null)
				Result.Add(new XAttribute("VocollectEquipmentDescription", VocollectEquipmentDescription));

			if (VocollectEquipmentNumber != null)
				Result.Add(new XAttribute("VocollectEquipmentNumber", VocollectEquipmentNumber));

			return Result;
		}
	}
}
