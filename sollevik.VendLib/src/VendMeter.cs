/*
 * Holds one meter of a piece of equipment, identified by type and sequence, with an optional price
 * and reading and value equality over every field.
 */
namespace sollevik.VendLib
{
public class VendMeter
{
	public VendMeter(int EquipNid, eVendTicketMeterType MeterType, int MeterSequence, Money2? MeterPrice, int? MeterReading)
	{
		this.EquipNid = EquipNid;
		this.MeterType = MeterType;
		this.MeterSequence = MeterSequence;
		this.MeterPrice = MeterPrice;
		this.MeterReading = MeterReading;
	}

	public int EquipNid { get; private set; }
	public eVendTicketMeterType MeterType { get; set; }
	public int MeterSequence { get; set; }
	public Money2? MeterPrice { get; set; }
	public int? MeterReading { get; set; }

	public override bool Equals(object obj)
	{
		var x = obj as VendMeter;
		if (x == null)
			return false;

		// Lifted comparisons on the nullable price and reading treat two nulls as equal and a null
		// against a value as unequal.
		return
			EquipNid == x.EquipNid &&
			MeterType == x.MeterType &&
			MeterSequence == x.MeterSequence &&
			MeterPrice == x.MeterPrice &&
			MeterReading == x.MeterReading;
	}

	/// <summary>
	/// The hash is the meter sequence itself, so meters of different types with the same sequence
	/// share a hash.
	/// </summary>
	public override int GetHashCode()
	{
		return MeterSequence;
	}
}
}
