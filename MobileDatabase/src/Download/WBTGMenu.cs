/*
 * A download record that adds a customer nid after the base PlusOptionRecord fields.
 */
using sollevik;

namespace MobileDatabase.Download
{
    public class WBTGMenu : PlusOptionRecord
    {
		public int CusNid { get; private set; }


		public WBTGMenu()
        {

        }

        internal WBTGMenu(FieldScanner rr)
            : base(rr)
        {
			// Read after the base constructor has consumed its own fields.
			CusNid = rr.FetchInt();
        }
	}
}
