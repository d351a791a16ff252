

/*
 * Declares enumerations for vend ticket meter types, ticket line kinds and meter statuses; the two
 * meter enums give explicit numeric values.
 */
namespace sollevik.VendLib
{
	public enum eVendTicketMeterType
	{
		Cash = 0,
		Unit = 1,
	}

	public enum eVendTicketLineType
	{ 
		PriceChange, 
		ParChange, 
		Count, 
		Fill, 
		AddColumn, 
		DropColumn, 
		AddItemToColumn, 
		RemoveItemFromColumn, 
		MoveColumn, 
		LegacySale, 
		LegacyQty, 
		SaleAdjustment, 
		SwapColumn,
		FillDEX,
		Return,
	}

	public enum eVendTicketMeterStatus
	{
		None = 0,
		Roll = 1,
		Set = 2,
		Pull = 3,
	}
}
