using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using sollevik;
using MobileDatabase.Download;

namespace MobileDatabase
{
	public static class SharedCache
	{
		#region Key
		private struct Key
		{
			private readonly int _handheldRecNid;
			private readonly int _handheldEmpNid;
			private readonly int _handheldTrkNid;
			private readonly int _handheldRouteWhseNid;
			private readonly int _serviceZoneNid;
			private readonly string databaseName;

			public Key(MobileDownload mobileDownload)
			{
				HandheldRecord handheld = mobileDownload.HandheldRecord;
				_handheldEmpNid = handheld.HandheldEmpNid;
				_handheldRecNid = handheld.RecNid;
				_handheldTrkNid = handheld.TrkNid;
				_handheldRouteWhseNid = handheld.RouteWhseNid;

				IEnumerable<ServiceZone> serviceZones = mobileDownload.AllServiceZones;
				if (serviceZones == null)
					_serviceZoneNid = 0;
				else
				{
					// A zone with this employee as its regular tech wins over one where they are
					// only the temporary tech.
					ServiceZone serviceZone = serviceZones.FirstOrDefault(x => x.ServiceTechEmpNid == handheld.HandheldEmpNid) ??
					                          serviceZones.FirstOrDefault(x => x.TemporaryServiceTechEmpNid == handheld.HandheldEmpNid);
					if (serviceZone == null)
						_serviceZoneNid = 0;
					else
						_serviceZoneNid = serviceZone.RecNid;
				}
				// The database name is part of the key, so the same handheld on another database
				// still forces a reset.
				databaseName = mobileDownload.DatabaseName;
			}
		}

		#endregion

		#region Reset

		private static Key _currentKey;
		private static int _loggedInEmpNid;

		/// <summary>
		/// Clears all session state for a new key; callers set the employee, truck and zone again
		/// afterwards.
		/// </summary>
		private static void Reset(Key key)
		{
			_currentKey = key;
			BusinessReviewUserName = null;
			BusinessReviewLoginNid = 0;
			BusinessReviewEmpNid = 0;
			SetLoggedInEmpNid(0);
			LoggedInTrkNid = 0;
			LoggedInTrkWhseNid = 0;
			LoggedInServiceZoneNid = 0;
			EnteredEmployeePassword = false;
			GlobalDeliveryDate = null;
		}

		#endregion

		/// <summary>
		/// True when any stored nid is missing from the current download, so a matching key alone
		/// does not skip the reset.
		/// </summary>
		private static bool HasInvalidRecNid(MobileDownload mobileDownload)
		{
			try
			{
				mobileDownload.Employee(BusinessReviewEmpNid);
				mobileDownload.Truck(LoggedInTrkNid);
				mobileDownload.Employee(LoggedInEmpNid);
				mobileDownload.Warehouse(LoggedInTrkWhseNid);
				return false;
			}
			catch (NidNotDownloadedException)
			{
				return true;
			}
		}

		public static string BusinessReviewUserName { get; set; }

		public static int BusinessReviewLoginNid { get; set; }

		public static int BusinessReviewEmpNid { get; set; }

		/// <summary>
		/// Only use this if not using a MobileCache....
		/// </summary>
		public static int LoggedInEmpNid { get { return _loggedInEmpNid; } }
		/// <summary>
		/// Only use this if not using a MobileCache....
		/// </summary>
		public static void SetLoggedInEmpNid(int loggedInEmpNid)
		{
			_loggedInEmpNid = loggedInEmpNid;
		}

		public static int LoggedInTrkNid { get; private set; }

		public static int LoggedInTrkWhseNid { get; private set; }

		public static int LoggedInServiceZoneNid { get; private set; }

		public static bool EnteredEmployeePassword { get; private set; }

		public static bool EnteredNonReturnablesOverridePresellPassword { get; set; }

		public static ShortDate? GlobalDeliveryDate { get; set; }

		/// <summary>
		/// Called after every change of the logged-in employee, with the cache and the new nid.
		/// </summary>
		public static Action<MobileCache, int> OptionalSetLoggedInEmpNidAction { get; set; }

		/// <summary>
		/// Make the caches (without checkin) freshen up as necessary the next time they are accessed
		/// </summary>
		public static void ResetAfterNewMobileDownloadWillForceReset()
		{
			// The default key never equals a key built from a download, so the next reset call
			// rebuilds state.
			_currentKey = default(Key);
		}

		/// <summary>
		/// With no cache, everything is cleared to zero; with one, the state is rebuilt only when
		/// the key changed or a stored nid is no longer downloaded.
		/// </summary>
		public static void ResetCachedDataAfterNewMobileDownload(MobileCache mobileCache)
		{
			if (mobileCache == null)
			{
				Reset(default(Key));
				SetLoggedInEmpNidCore(null, 0, false);
				SetLoggedInTrkAndWhseNids(0, 0);
				LoggedInServiceZoneNid = 0;
			}
			else
			{
				var key = new Key(mobileCache.MobileDownload);

				// Returns before notifying, so listeners hear nothing when nothing changed.
				if (key.Equals(_currentKey) && !HasInvalidRecNid(mobileCache.MobileDownload))
					return;

				Reset(key);

				HandheldRecord handheldRecord = mobileCache.MobileDownload.HandheldRecord;
				SetLoggedInEmpNidCore(mobileCache, handheldRecord.HandheldEmpNid, false);
				SetLoggedInTrkAndWhseNids(handheldRecord.TrkNid, mobileCache.GetTruckWhseNid(handheldRecord.TrkNid));
				LoggedInServiceZoneNid = 0;
				// Only the MSSer app looks up the zone; other apps keep zone 0.
				if (mobileCache.App == eoTouchApp.Service) // for performance only do this where needed
				{
					ServiceZone serviceZone = mobileCache.MobileDownload.AllServiceZones.FirstOrDefault(x => x.ServiceTechEmpNid == LoggedInEmpNid);
					if (serviceZone == null)
						serviceZone = mobileCache.MobileDownload.AllServiceZones.FirstOrDefault(x => x.TemporaryServiceTechEmpNid == LoggedInEmpNid);
					if (serviceZone != null)
						LoggedInServiceZoneNid = serviceZone.RecNid;
				}
			}
			NotifyOthersOfLoggedInEmpNidChange(mobileCache);
		}
		
		private static void NotifyOthersOfLoggedInEmpNidChange(MobileCache mobileCache)
		{
			EmployeePasswordManager.ChangePrimaryUser(LoggedInEmpNid);
			if (OptionalSetLoggedInEmpNidAction != null)
				OptionalSetLoggedInEmpNidAction(mobileCache, LoggedInEmpNid);
		}

		/// <summary>
		/// Only call this on login (which is where we need the extra info about the user entering their password, so not relying on EmployeePasswsordsManager)...
		/// </summary>
		public static void SetLoggedInEmpNid(MobileCache mobileCache, int loggedInEmpNid, bool userEnteredPassword)
		{
			SetLoggedInEmpNidCore(mobileCache, loggedInEmpNid, userEnteredPassword);
			NotifyOthersOfLoggedInEmpNidChange(mobileCache);
		}

		/// <summary>
		/// Only call this on login (which is where we need the extra info about the user entering their password, so not relying on EmployeePasswsordsManager)...
		/// </summary>
		public static void SetLoggedInEmpNidForMGDCurrentEmployee(int loggedInEmpNid)
		{
			SetLoggedInEmpNid(loggedInEmpNid);
		}

		/// <summary>
		/// Updates the shared value and, when a cache is given, the cache and the employee record;
		/// the employee must exist in the download.
		/// </summary>
		private static void SetLoggedInEmpNidCore(MobileCache mobileCache, int loggedInEmpNid, bool userEnteredPassword)
		{
			SetLoggedInEmpNid(loggedInEmpNid);
			EnteredEmployeePassword = userEnteredPassword;
			if (mobileCache != null)
			{
				mobileCache.SetLoggedInEmpNid(loggedInEmpNid);
				mobileCache.MobileDownload.Employee(loggedInEmpNid).AlreadyEnteredAccessPassword = userEnteredPassword;
			}
		}

		public static void SetLoggedInTrkAndWhseNids(int trkNid, int trkWhseNid)
		{
			LoggedInTrkNid = trkNid;
			LoggedInTrkWhseNid = trkWhseNid;
		}

		public static void SetLoggedInServiceZoneNid(int serviceZoneNid)
		{
			LoggedInServiceZoneNid = serviceZoneNid;
		}

		public static string GetUserTagForPushNotifications(int empNid, string serverName, string databaseName)
		{
			// Server, database and employee nid joined by dots, for example "srv.db.42".
			string result = serverName + "." + databaseName + "." + empNid.ToString();
			// Azure tag spec at http://msdn.microsoft.com/en-us/library/azure/jj927170.aspx:
			//A tag can be any non-null string up to 120 characters. 
			//The following ranges are excluded: 
			//%x00-1F (Control characters such as line-feed, carriage return or null terminator) 
			//%x7F-9F (Control characters and C1 control characters) 
			//Any space (0x20) in the tag will be ignored (noOp).
			string result2 = Regex.Replace(result, @"([^-a-zA-Z0-9@.:#]|_)+", "_");
			return result2;
		}

		public static IEnumerable<string> GetUserTagsForPushNotifications(MobileDownload mobileDownload)
		{
			var handheld = mobileDownload.HandheldRecord;
			// Zeros are dropped and duplicates removed, so one employee in several roles yields
			// one tag; sorting keeps the order stable.
			var recNids = new[] { handheld.RouteEmpNid, handheld.ActualEmpNid, handheld.HandheldEmpNid }.Where(x => x != 0).Distinct().OrderBy(x => x).ToArray();
			string serverName = mobileDownload.ServerName;
			string databaseName = mobileDownload.DatabaseName;
			foreach (int recNid in recNids)
				yield return GetUserTagForPushNotifications(recNid, serverName, databaseName);
		}
	}
}
