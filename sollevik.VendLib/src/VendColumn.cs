/*
 * Holds one machine column's equipment ID, column ID, par and vend price as a mutable value with
 * field-by-field equality and a shallow clone.
 */
namespace sollevik.VendLib
{
public class VendColumn
{
	public VendColumn(int EquipNid, string ColumnID, int Par, Money2 VendPrice)
	{
		this.EquipNid = EquipNid;
		this.ColumnID = ColumnID;
		this.Par = Par;
		this.VendPrice = VendPrice;
	}

	public int EquipNid { get; private set; }
	public string ColumnID { get; private set; }
	public int Par { get; set; }
	public Money2 VendPrice { get; set; }

	public override string ToString()
	{
		return string.Format("eq={0}; id={1}; par={2}; price={3}", EquipNid, ColumnID, Par, VendPrice);
	}

	public override bool Equals(object obj)
	{
		var x = obj as VendColumn;
		if (x == null)
			return false;

		return EquipNid == x.EquipNid && ColumnID == x.ColumnID && Par == x.Par && VendPrice == x.VendPrice;
	}

	/// <summary>
	/// Hashes on ColumnID alone, so changing Par or VendPrice never changes the hash while equal
	/// objects still hash alike.
	/// </summary>
	public override int GetHashCode()
	{
		return ColumnID.GetHashCode();
	}

	/// <summary>
	/// The fields are value types or an immutable string, so the memberwise copy shares nothing
	/// that can change.
	/// </summary>
	public VendColumn GetClone()
	{
		return (VendColumn)this.MemberwiseClone();
	}
}
}
