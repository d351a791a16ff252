/*
 * Carries a Guid together with a string of serialized events.
 */
using System;

namespace MobileDatabase
{
	public class InfoForMobileEventsToUploadNow
	{
		public Guid MobileEventsGuid;
		public string SerializedEvents;
	}
}
