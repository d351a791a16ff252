/*
 * Holds a warehouse, product-set and company id triple in which zero for warehouse or product set
 * means any. IsByWarehouse and IsByProductSet only test for that zero. Default yields any
 * warehouse, any product set and company 1. Company and product set can be changed later, but the
 * warehouse cannot.
 */
namespace sollevik.PricingLogic
{
	public class CompanyItem
	{
		public const int AnyWarehouseWhseNid = 0;
		public const int AnyProductSetNid = 0;

		public int HostWhseNid { get; private set; }
		public int ProductSetNid { get; private set; }
		public int CompanyNid { get; private set; }
		public bool IsByWarehouse { get { return HostWhseNid != AnyWarehouseWhseNid; } }
		public bool IsByProductSet { get { return ProductSetNid != AnyProductSetNid; } }

		public CompanyItem(int hostWhseNid, int productSetNid, int companyNid)
		{
			HostWhseNid = hostWhseNid;
			ProductSetNid = productSetNid;
			CompanyNid = companyNid;
		}

		public static CompanyItem Default()
		{
			return new CompanyItem(AnyWarehouseWhseNid, AnyProductSetNid, 1);
		}
		public void SetCompanyNid(int newCompanyNid)
		{
			CompanyNid = newCompanyNid;
		}

		public void SetProductSetNid(int newProductSetNid)
		{
			ProductSetNid = newProductSetNid;
		}
	}
}
