/*
 * Holds which item sits in a column of a piece of equipment and at what level, with equality over
 * all four fields.
 */
namespace sollevik.VendLib
{
public class VendLevel
{
	public VendLevel(int EquipNid, string ColumnID, int ItemNid, int Level)
	{
		this.EquipNid = EquipNid;
		this.ColumnID = ColumnID;
		this.ItemNid = ItemNid;
		this.Level = Level;
	}

	public int EquipNid { get; private set; }
	public string ColumnID { get; set; }
	public int ItemNid { get; set; }
	public int Level { get; set; }

	public override string ToString()
	{
		return string.Format("eq={0}; id={1}; item={2}; level={3}", EquipNid, ColumnID, ItemNid, Level);
	}

	public override bool Equals(object obj)
	{
		var x = obj as VendLevel;
		if (x == null)
			return false;

		return EquipNid == x.EquipNid && ColumnID == x.ColumnID && ItemNid == x.ItemNid && Level == x.Level;
	}

	/// <summary>
	/// Hashes on ColumnID only, so ItemNid and Level can change without moving the object's hash.
	/// </summary>
	public override int GetHashCode()
	{
		return ColumnID.GetHashCode();
	}
}
}
