/*
 * Reads a message record from a FieldScanner, including which employees it was sent to and which
 * of them have not read it yet, and lets one employee's unread flag be cleared later.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using sollevik;

namespace MobileDatabase.Download
{
	public class Message : PlusOptionRecord
	{
		public RecNidSet ToEmpNids { get; private set; }
		private int FromEmpNid { get; set; }
		public RecNidSet UnreadEmpNids { get; private set; }
		public DateTime SentDate { get; private set; }
		public string FromEmpName { get; private set; }

		internal Message(FieldScanner rr)
			: base(rr)
		{
			FromEmpNid = rr.FetchInt();
			SentDate = DateTime.Parse(rr.FetchNullableString(), CultureInfo.InvariantCulture);

			var nidList = new List<int>();
			var unreadNidList = new List<int>();
			// Recipients arrive as "nid,read" fields until a null or "~" ends the list: "42,False"
			// puts 42 in both sets, and "7,True" puts 7 only in ToEmpNids; FromEmpName is read
			// after the terminator.
			while (true)
			{
				string nid = rr.FetchNullableString();

				if (nid == null || nid == "~")
					break;

				string[] nidsPlusReadStatus = nid.Split(',');
				int nidFound = int.Parse(nidsPlusReadStatus[0], CultureInfo.InvariantCulture);
				nidList.Add(nidFound);

				bool isRead = bool.Parse(nidsPlusReadStatus[1]);

				if (!isRead)
					unreadNidList.Add(nidFound);
			}

			ToEmpNids = new RecNidSet(nidList);
			UnreadEmpNids = new RecNidSet(unreadNidList);
			FromEmpName = rr.FetchNullableString();
		}

		public void MarkAsReadForEmployee(int empNid)
		{
			// Replaces the set instead of changing it; an empNid that is not in the set leaves its
			// contents the same.
			UnreadEmpNids = new RecNidSet(UnreadEmpNids.Where(x => x != empNid));
		}
	}
}
