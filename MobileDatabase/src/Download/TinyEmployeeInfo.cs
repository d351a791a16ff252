/*
 * Serializes an employee's pick settings to XML, with ZoneInfo as a small helper type for zones.
 * The employee element carries its scalar settings as attributes and nests zone and equipment
 * elements. The currently assigned zone and equipment are written under the names
 * CurrentlyAssignedZoneInfo and CurrentlyAssignedPickEquipment, while the full lists use each
 * type's default element name. A reader can therefore tell the current choice from the list
 * options by element name alone.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace MobileDatabase.Download
{
	public class ZoneInfo
	{
		public int ZoneNid { get; set; }

		public string RecKey { get; set; }

		public string RecName { get; set; }

		public int WhseNid { get; set; }

		public XElement ToXElement()
		{
			return ToXElement("ZoneInfo");
		}

		public XElement ToXElement(string Name)
		{
			// RecKey and RecName are left out when null because XElement ignores null content; the
			// numeric ids are always written.
			var Result = new XElement(Name,
				new XAttribute("ZoneNid", ZoneNid),
				RecKey == null ? null : new XAttribute("RecKey", RecKey),
				RecName == null ? null : new XAttribute("RecName", RecName),
				new XAttribute("WhseNid", WhseNid));

			return Result;
		}
	}

	public class TinyEmployeeInfo
	{
		public int EmpNid { get; set; }

		public string RecKey { get; set; }

		public string RecName { get; set; }

		public int VoicePickNumberOfPalletsForEmployee { get; set; }

		public int? VoicePickPrinterNumber { get; set; }

		public bool IsLayerPicker { get; set; }

		public bool CanChangeEquipment { get; set; }

		public DateTime ServerTime { get; set; }

		public ZoneInfo CurrentlyAssignedZoneInfo { get; set; }

		public ZoneInfo[] ZoneInfosForEmployeesWarehouse { get; set; }

		public PickEquipment CurrentlyAssignedPickEquipment { get; set; }

		public PickEquipment[] AllPickEquipment { get; set; }

		public int PickSessionID { get; set; }

		public XElement ToXElement()
		{
			return ToXElement("TinyEmployeeInfo");
		}

		public XElement ToXElement(string Name)
		{
			var Result = new XElement(Name,
				new XAttribute("EmpNid", EmpNid),
				RecKey == null ? null : new XAttribute("RecKey", RecKey),
				RecName == null ? null : new XAttribute("RecName", RecName),
				new XAttribute("VoicePickNumberOfPalletsForEmployee", VoicePickNumberOfPalletsForEmployee),
				new XAttribute("IsLayerPicker", IsLayerPicker),
				new XAttribute("CanChangeEquipment", CanChangeEquipment),
				new XAttribute("ServerTime", ServerTime),
				new XAttribute("PickSessionID", PickSessionID));

			// Added only when set, so a missing attribute means there is no printer number rather
			// than a number of 0.
			if (VoicePickPrinterNumber != null)
				Result.Add(new XAttribute("VoicePickPrinterNumber", VoicePickPrinterNumber));

			if (CurrentlyAssignedZoneInfo != null)
				Result.Add(CurrentlyAssignedZoneInfo.ToXElement("CurrentlyAssignedZoneInfo"));

			if (CurrentlyAssignedPickEquipment != null)
				Result.Add(CurrentlyAssignedPickEquipment.ToXElement("CurrentlyAssignedPickEquipment"));

			if (ZoneInfosForEmployeesWarehouse != null)
				Result.Add(ZoneInfosForEmployeesWarehouse.Select(x => x.ToXElement()).ToArray());

			if (AllPickEquipment != null)
				Result.Add(AllPickEquipment.Select(x => x.ToXElement()).ToArray());

			return Result;
		}
	}
}
