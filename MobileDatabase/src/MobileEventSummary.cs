/*
 * Keeps a running summary of a worker's mobile events. The constructor replays every stored event,
 * oldest first, and each later action appends a new event to the event files and then sends it
 * through the same ProcessMobileEvent logic. That logic tracks open merchandising, pause and
 * clock-in periods by their latest start and end events, records each closed period as a
 * TimeRange, and adds up GPS distance, split into driving and walking by the current driving flag.
 * Most queries read this state under one shared lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonTypes;
using static CommonTypes.MobileEvents;

namespace MobileDatabase
{
	public class MobileEventSummary
	{
		/// <summary>
		/// Guards the lists and fields below; AddMobileEvent holds it across both the file append
		/// and the state update.
		/// </summary>
		object _syncLock = new object();

		readonly List<MobileEvent> _mobileEvents = new List<MobileEvent>();
		readonly List<MobileService> _merchandisingEvents = new List<MobileService>();
		/// <summary>
		/// Holds closed periods only; an open period stays in its start field until its end event
		/// arrives.
		/// </summary>
		readonly List<TimeRange> _timeRanges = new List<TimeRange>();

		MobileService _startedMerchandising;
		MobileService _finishedMerchandising;
		MobileEvent _pausedWork;
		MobileEvent _resumedWork;
		MobileOdometer _clockIn;
		MobileOdometer _clockOut;
		int _loggedInEmpNid;
		bool _isDriving;
		bool _hasLastLocation;
		double _lastLatitude;
		double _lastLongitude;
		double _drivingMileage;
		double _walkingMileage;

		enum eTimeRangeType
		{
			Merchandising,
			Paused,
			ClockedIn,
		}

		/// <summary>
		/// Pairs the event that opened a period with the one that closed it; the duration comes
		/// from their EventTime values.
		/// </summary>
		struct TimeRange
		{
			public readonly MobileEvent StartEvent;
			public readonly MobileEvent EndEvent;
			public readonly eTimeRangeType TimeRangeType;

			public TimeSpan TimeSpan { get { return EndEvent.EventTime.Subtract(StartEvent.EventTime); } }

			public TimeRange(MobileEvent startEvent, MobileEvent endEvent, eTimeRangeType timeRangeType)
			{
				StartEvent = startEvent;
				EndEvent = endEvent;
				TimeRangeType = timeRangeType;
			}
		}

		public bool HasClockedInSinceLastSync
		{
			get
			{
				lock (_syncLock)
				{
					// True once any clock-out has closed a clock-in among the loaded or added
					// events, even if the worker has clocked in again since.
					return _timeRanges.Any(x => x.TimeRangeType == eTimeRangeType.ClockedIn);
				}
			}
		}

		public bool IsClockedIn
		{
			get
			{
				lock (_syncLock)
				{
					// A clock-in clears _clockOut, so clocking in again after a clock-out makes
					// this true again.
					return (_clockIn != null && _clockOut == null);
				}
			}
		}

		public bool IsClockedOut
		{
			get
			{
				lock (_syncLock)
				{
					return _clockOut != null;
				}
			}
		}

		public bool IsPausedWork
		{
			get
			{
				lock (_syncLock)
				{
					return _pausedWork != null && _resumedWork == null;
				}
			}
		}

		public bool IsMerchandising
		{
			get
			{
				lock (_syncLock)
				{
					return _startedMerchandising != null && _finishedMerchandising == null;
				}
			}
		}

		public DateTime? StartTime
		{
			get
			{
				lock (_syncLock)
				{
					return _clockIn != null ? (DateTime?)_clockIn.EventTime : null;
				}
			}
		}

		public DateTime? EndTime
		{
			get
			{
				lock (_syncLock)
				{
					return _clockOut != null ? (DateTime?)_clockOut.EventTime : null;
				}
			}
		}

		public int? StartMileage
		{
			get
			{
				lock (_syncLock)
				{
					return _clockIn != null ? (int?)_clockIn.OdometerReading : null;
				}
			}
		}
		public int? EndMileage
		{
			get
			{
				lock (_syncLock)
				{
					return _clockOut != null ? (int?)_clockOut.OdometerReading : null;
				}
			}
		}
		public double DrivingMileage 
		{
			get
			{
				lock (_syncLock)
				{
					return _drivingMileage;
				}
			}
		}
		public double WalkingMileage 
		{
			get
			{
				lock (_syncLock)
				{
					return _walkingMileage;
				}
			}
		}
		public double TotalGPSMileage
		{
			get
			{
				lock (_syncLock)
				{
					return _drivingMileage + _walkingMileage;
				}
			}
		}

		/// <summary>
		/// Replays the stored events without taking the lock, because no other thread can reach the
		/// object yet. The emp nid is only used for new events, so setting it last does not change
		/// the replay.
		/// </summary>
		public MobileEventSummary(int loggedInEmpNid)
		{
			_mobileEvents = MobileEventFiles.GetAllMobileEventsOldestFirst().ToList();
			foreach (var mobileEvent in _mobileEvents)
			{
				ProcessMobileEvent(mobileEvent);
			}
			_loggedInEmpNid = loggedInEmpNid;
		}

		public IEnumerable<MobileEvent> GetAllMobileEvents()
		{
			// The lock stays held until the caller finishes or disposes the enumeration, so the
			// other locked members block while a foreach over this runs.
			lock (_syncLock)
			{
				foreach (var mobileEvent in _mobileEvents)
				{
					yield return mobileEvent;
				}
			}
		}

		/// <summary>
		/// The first fix only sets the reference point. A later fix closer than 0.012 miles is
		/// dropped without moving the reference, so slow drift still counts once it passes the
		/// threshold: fixes 0.008 and then 0.015 miles from the reference add 0.015.
		/// </summary>
		private void RecomputeDistance(double latitude, double longitude)
		{
			if (!_hasLastLocation)
			{
				_hasLastLocation = true;
				_lastLatitude = latitude;
				_lastLongitude = longitude;
				return;
			}

			var fromLastInMiles = Miles.GetDistanceInMiles(latitude, longitude, _lastLatitude, _lastLongitude);
			if (fromLastInMiles < 0.012)
			{
				return;
			}

			// The mode comes from the last StartedDriving or StoppedDriving event processed;
			// before either arrives, distance counts as walking.
			if (_isDriving)
			{
				_drivingMileage += fromLastInMiles;
			}
			else
			{
				_walkingMileage += fromLastInMiles;
			}
			_lastLatitude = latitude;
			_lastLongitude = longitude;
		}

		public void SetLoggedInEmpNid(int loggedInEmpNid)
		{
			lock (_syncLock)
			{
				_loggedInEmpNid = loggedInEmpNid;
			}
		}

		public IEnumerable<MobileService> GetAllMerchandisingStartAndFinishEvents()
		{
			lock (_syncLock)
			{
				foreach (var mobileEvent in _merchandisingEvents)
				{
					yield return mobileEvent;
				}
			}
		}

		public MobileService GetLastMerchandisingEvent(int cusNid)
		{
			lock (_syncLock)
			{
				return _merchandisingEvents.LastOrDefault(x => x.CusNid == cusNid);
			}
		}
		
		public MobileService GetLastMerchandisingEvent()
		{
			lock (_syncLock)
			{
				return _merchandisingEvents.LastOrDefault();
			}
		}
		
		/// <summary>
		/// Returns a customer only while the most recent recorded start or finish is a start; a
		/// finish for any customer clears it.
		/// </summary>
		public int? GetCusNidBeingMerchandisedCurrently()
		{
			var mobileService = GetLastMerchandisingEvent();
			if (mobileService != null && mobileService.ServiceType == eServiceType.StartedMerchandising)
			{
				return mobileService.CusNid;
			}
			return null;
		}

		/// <summary>
		/// A start event replaces the previous start and clears its end, so only the latest period
		/// can be open, and an end event with no start before it is ignored. A cast throws
		/// InvalidCastException if an event's runtime type does not match its ServiceType.
		/// </summary>
		private void ProcessMobileEvent(MobileEvent mobileEvent)
		{
			switch (mobileEvent.ServiceType)
			{
				case eServiceType.StartedMerchandising:
					_startedMerchandising = (MobileService)mobileEvent;
					_finishedMerchandising = null;
					_merchandisingEvents.Add(_startedMerchandising);
					break;
				case eServiceType.FinishedMerchandising:
					if (_startedMerchandising != null)
					{
						_finishedMerchandising = (MobileService)mobileEvent;
						_timeRanges.Add(new TimeRange(_startedMerchandising, _finishedMerchandising, eTimeRangeType.Merchandising));
						_merchandisingEvents.Add(_finishedMerchandising);
					}
					break;
				case eServiceType.PausedWork:
					_pausedWork = mobileEvent;
					_resumedWork = null;
					break;
				case eServiceType.ResumedWork:
					if (_pausedWork != null)
					{
						_resumedWork = mobileEvent;
						_timeRanges.Add(new TimeRange(_pausedWork, _resumedWork, eTimeRangeType.Paused));
					}
					break;
				case eServiceType.ClockIn:
					_clockIn = (MobileOdometer)mobileEvent;
					_clockOut = null;
					break;
				case eServiceType.ClockOut:
					if (_clockIn != null)
					{
						_clockOut = (MobileOdometer)mobileEvent;
						_timeRanges.Add(new TimeRange(_clockIn, _clockOut, eTimeRangeType.ClockedIn));
					}
					break;
				case eServiceType.MobileLocation:
					{
						var gpsEvent = (MobileLocation)mobileEvent;
						RecomputeDistance(gpsEvent.Latitude, gpsEvent.Longitude);
					}
					break;
				case eServiceType.StartedDriving:
					_isDriving = true;
					break;
				case eServiceType.StoppedDriving:
					_isDriving = false;
					break;
				case eServiceType.MobileMessage:
					break;
				case eServiceType.FinishedDeliveryStop:
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Adds the closed pauses to the open one, which is measured up to now: closed pauses of 10
		/// and 5 minutes plus one begun 3 minutes ago give 18 minutes.
		/// </summary>
		public TimeSpan GetTotalTimePaused()
		{
			var time = new TimeSpan();

			if (IsPausedWork)
			{
				time = DateTime.Now.Subtract(_pausedWork.EventTime);
			}

			foreach (var timeRange in _timeRanges.Where(x => x.TimeRangeType == eTimeRangeType.Paused))
			{
				time += timeRange.TimeSpan;
			}
			return time;
		}

		/// <summary>
		/// Writes the event to the event files before adding it to memory, so if the append throws,
		/// the in-memory state is left unchanged.
		/// </summary>
		void AddMobileEvent(MobileEvent mobileEvent)
		{
			lock (_syncLock)
			{
				MobileEventFiles.AppendToMobileEventsBeingCollected(mobileEvent);
				_mobileEvents.Add(mobileEvent);
				ProcessMobileEvent(mobileEvent);
			}
		}

		/// <summary>
		/// Each action below stamps its event with DateTime.Now and the emp nid from the
		/// constructor or from the latest SetLoggedInEmpNid call.
		/// </summary>
		public void AddGPSEvent(double latitude, double longitude)
		{
			AddMobileEvent(new MobileLocation(DateTime.Now, _loggedInEmpNid, latitude, longitude));
		}

		public void StartDriving()
		{
			AddMobileEvent(new MobileEvent(DateTime.Now, _loggedInEmpNid, eServiceType.StartedDriving));
		}
		public void StopDriving()
		{
			AddMobileEvent(new MobileEvent(DateTime.Now, _loggedInEmpNid, eServiceType.StoppedDriving));
		}
		public void ClockInNow(int odometerReading)
		{
			AddMobileEvent(new MobileOdometer(DateTime.Now, _loggedInEmpNid, eServiceType.ClockIn, odometerReading));
		}
		public void ClockOutNow(int odometerReading)
		{
			AddMobileEvent(new MobileOdometer(DateTime.Now, _loggedInEmpNid, eServiceType.ClockOut, odometerReading));
		}
		public void ResumeWork()
		{
			AddMobileEvent(new MobileEvent(DateTime.Now, _loggedInEmpNid, eServiceType.ResumedWork));
		}
		public void PauseWork()
		{
			AddMobileEvent(new MobileEvent(DateTime.Now, _loggedInEmpNid, eServiceType.PausedWork));
		}
		public void FinishedDeliveryStop(int cusNid)
		{
			AddMobileEvent(new MobileService(DateTime.Now, _loggedInEmpNid, cusNid, eServiceType.FinishedDeliveryStop));
		}
		public void StartMerchandising(int cusNid)
		{
			AddMobileEvent(new MobileService(DateTime.Now, _loggedInEmpNid, cusNid, eServiceType.StartedMerchandising));
		}
		public void FinishMerchandising(int cusNid)
		{
			AddMobileEvent(new MobileService(DateTime.Now, _loggedInEmpNid, cusNid, eServiceType.FinishedMerchandising));
		}
		public void AddMessage(string message)
		{
			AddMobileEvent(new CommonTypes.MobileEvents.MobileMessage(DateTime.Now, _loggedInEmpNid, message));
		}
	}
}
