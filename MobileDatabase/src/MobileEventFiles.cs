using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static CommonTypes.MobileEvents;

namespace MobileDatabase
{
	/// <summary>
	/// Event log kept as text files, one blob per line. An event moves from BeingCollected to
	/// ToUploadNext to ToUploadNow, and then into a per-day UploadedAt file. Every public method
	/// that touches the files takes MobileFolders.Singleton.SyncLock.
	/// </summary>
	internal static class MobileEventFiles
	{
		/// <summary>
		/// Matches every stage file and every UploadedAt file, so anything listing by this pattern
		/// also sees ToUploadNowGuid.
		/// </summary>
		private const string _mobileEventFilePattern = "MobileEvents.*.txt";
		/// <summary>
		/// The upload date follows this prefix directly as yyyyMMdd, for example
		/// MobileEvents.UploadedAt20180315.txt.
		/// </summary>
		private const string _uploadedMobileEventsAtPrefix = "MobileEvents.UploadedAt";

		// only for internal use by methods *within this file*...
		// and these settings are set by "SetCache" (guarded by a lock)
		private static string RootFolder, FilenameForMobileEventsBeingCollected, FilenameForMobileEventsToUploadNext, FilenameForMobileEventsToUploadNow, FilenameForMobileEventsToUploadNowGuid;

		// all your code calls the following public methods, all of which are "high level" CRUD-like methods
		// nobody is supposed to call anything in the FileHelper class; its just helper functions for the low-level C# file codes

		public static IEnumerable<MobileEvent> GetAllMobileEventsOldestFirst()
		{
			// Uploaded files are sorted by the date parsed from the name. The stage files are then
			// added in pipeline order, so the result runs oldest first.
			var previouslyUploadedFileNames = GetAllFileNames().Where(x => GetDateOfUploadOrNullFromFileName(x).HasValue).OrderBy(x => GetDateOfUploadOrNullFromFileName(x)).ToList();
			previouslyUploadedFileNames.Add(FilenameForMobileEventsToUploadNow);
			previouslyUploadedFileNames.Add(FilenameForMobileEventsToUploadNext);
			previouslyUploadedFileNames.Add(FilenameForMobileEventsBeingCollected);

			// Reads only the files that exist, skipping the rest. The whole result is materialized
			// here, before any caller enumerates it.
			var allMobileEvents = previouslyUploadedFileNames.SelectMany(x => GetAllMobileEventsFromOneFile(x)).ToArray();
			return allMobileEvents;
		}

		/// <summary>
		/// An absent file yields no events. Blank lines and blobs that MobileEvent.GetFromBlob
		/// returns null for are dropped.
		/// </summary>
		private static IEnumerable<MobileEvent> GetAllMobileEventsFromOneFile(string fileName)
		{
			if (!File.Exists(fileName))
				return new MobileEvent[0];

			// ToArray drains the lazy reader at once, so the StreamReader is closed before parsing
			// begins.
			var blobs = FileHelper.ReadLines(fileName).ToArray();
			var ret = blobs.Where(x => x != "").Select(x => MobileEvent.GetFromBlob(x)).Where(x => x != null).ToArray();
			return ret;
		}

		/// <summary>
		/// Must run before any other method, since every path here is built from dataFolder.
		/// </summary>
		public static void SetCache(string dataFolder)
		{
			lock(MobileFolders.Singleton.SyncLock)
			{
				RootFolder = dataFolder;
				FilenameForMobileEventsBeingCollected = Path.Combine(dataFolder, "MobileEvents.BeingCollected.txt");
				FilenameForMobileEventsToUploadNext = Path.Combine(dataFolder, "MobileEvents.ToUploadNext.txt");
				FilenameForMobileEventsToUploadNow = Path.Combine(dataFolder, "MobileEvents.ToUploadNow.txt");
				FilenameForMobileEventsToUploadNowGuid = Path.Combine(dataFolder, "MobileEvents.ToUploadNowGuid.txt");
			}
		}

		/// <summary>
		/// Each event becomes one CRLF-terminated line, which GetAllMobileEventsFromOneFile later
		/// splits on.
		/// </summary>
		public static void AppendToMobileEventsBeingCollected(MobileEvent mobileEvent)
		{
			lock (MobileFolders.Singleton.SyncLock)
			{
				var blob = mobileEvent.GetBlob();
				var blob2 = blob + "\r\n";
				FileHelper.AppendAllText(FilenameForMobileEventsBeingCollected, blob2);
			}
		}

		/// <summary>
		/// Appends rather than overwrites, so events already waiting in ToUploadNext are kept. The
		/// source is deleted only after the append returns.
		/// </summary>
		public static void AddMobileEventsBeingCollectedToMobileEventsToUploadNext()
		{
			lock (MobileFolders.Singleton.SyncLock)
			{
				if (!File.Exists(FilenameForMobileEventsBeingCollected))
				{
					// nothing to move
					return;
				}
				var content = FileHelper.ReadAllText(FilenameForMobileEventsBeingCollected);

				FileHelper.AppendAllText(FilenameForMobileEventsToUploadNext, content);
				File.Delete(FilenameForMobileEventsBeingCollected);
			}
		}

		/// <summary>
		/// Uploaded events are appended into a file named for today's date, so all uploads on one
		/// day share one file.
		/// </summary>
		public static void MoveMobileEventsToUploadNowToMobileEventsUploadedAlready()
		{
			lock (MobileFolders.Singleton.SyncLock)
			{
				var todayDate = DateTime.Today; // same date since we're using yyyyMMdd offsets when encoding date in the file's name
				var content = FileHelper.ReadAllText(FilenameForMobileEventsToUploadNow);
				var filenameForUploaded = GetFilenameForUploadedMobileEvents(todayDate);

				FileHelper.AppendAllText(filenameForUploaded, content);
				File.Delete(FilenameForMobileEventsToUploadNow);
			}
		}

		private static string GetFilenameForUploadedMobileEvents(DateTime date)
		{
			var x = Path.Combine(RootFolder, string.Format("{0}{1:yyyyMMdd}.txt", _uploadedMobileEventsAtPrefix, date));
			return x;
		}

		/// <summary>
		/// Returns null when there is nothing to upload. If ToUploadNow already exists, it and its
		/// saved Guid are returned unchanged, so a retry sends the same batch with the same Guid.
		/// </summary>
		public static InfoForMobileEventsToUploadNow GetOrCreateMobileEventsToUploadNow()
		{
			lock (MobileFolders.Singleton.SyncLock)
			{
				if (!File.Exists(FilenameForMobileEventsToUploadNow))
				{
					// only move to "ToUploadNow" if there is anything to move
					if (!File.Exists(FilenameForMobileEventsToUploadNext))
						return null;

					// The Guid is written before the move. If the move never happens, the next
					// call writes a new Guid, because ToUploadNow still doesn't exist.
					var guid = Guid.NewGuid().ToString();
					FileHelper.WriteAllText(FilenameForMobileEventsToUploadNowGuid, guid);
					File.Move(FilenameForMobileEventsToUploadNext, FilenameForMobileEventsToUploadNow);
				}

				return new InfoForMobileEventsToUploadNow
				{
					MobileEventsGuid = new Guid(FileHelper.ReadAllText(FilenameForMobileEventsToUploadNowGuid)),
					SerializedEvents = FileHelper.ReadAllText(FilenameForMobileEventsToUploadNow),
				};
			}
		}

		/// <summary>
		/// Deletes every file matching the event pattern, including the Guid file and all
		/// uploaded-day files.
		/// </summary>
		public static void DeleteAllMobileEventFilesAndGetFreshState()
		{
			lock (MobileFolders.Singleton.SyncLock)
			{
				var names = GetAllFileNames();

				var nonNullNames = names.Where(x => !string.IsNullOrEmpty(x)).ToArray();
				foreach (var name in nonNullNames)
				{
					File.Delete(name);
				}
			}
		}


		// end of methods to call

		// internal helper methods //

		private static IEnumerable<string> GetAllFileNames()
		{
			var x = Directory.GetFiles(RootFolder, _mobileEventFilePattern);
			return x;
		}

		/// <summary>
		/// Returns null for any name without the UploadedAt prefix. The match ignores case and can
		/// fall anywhere in the full path.
		/// </summary>
		private static DateTime? GetDateOfUploadOrNullFromFileName(string fileName)
		{
			// "MobileEvents.UploadedAt20180315.txt"
			var p = fileName.IndexOf(_uploadedMobileEventsAtPrefix, StringComparison.InvariantCultureIgnoreCase);
			if (p < 0)
				return null;

			// "20180315.txt"
			var s = fileName.Substring(p + _uploadedMobileEventsAtPrefix.Length).Replace(".txt", "");

			// Expects exactly eight digits after the prefix. Any other text there throws from
			// int.Parse or from the DateTime constructor.
			var yyyy = int.Parse(s.Substring(0, 4));
			var MM = int.Parse(s.Substring(4, 2));
			var dd = int.Parse(s.Substring(6, 2));

			return new DateTime(yyyy, MM, dd);
		}

		/// <summary>
		/// This just helps to organize, so we can bundle all the low-level C# code in one place, so we don't have "read" and "parse" code mixed with "validate" and "update" code
		/// </summary>
		private static class FileHelper
		{
			/// <summary>
			/// Lazy iterator. The file stays open until enumeration finishes or the enumerator is
			/// disposed.
			/// </summary>
			public static IEnumerable<string> ReadLines(string fileName)
			{
				using (var reader = new StreamReader(fileName))
				{
					string line;
					while ((line = reader.ReadLine()) != null)
					{
						yield return line;
					}
				}
			}
			public static string ReadAllText(string fileName)
			{
				using (var reader = new StreamReader(fileName))
				{
					var ret = reader.ReadToEnd();
					return ret;
				}
			}

			public static void WriteAllText(string fileName, string content)
			{
				using (var writer = new StreamWriter(fileName, append: false, encoding: Encoding.UTF8))
				{
					writer.Write(content);
				}
			}

			public static void AppendAllText(string fileName, string content)
			{
				// append true creates the file if it is missing, which the stage moves rely on for
				// ToUploadNext and the uploaded-day files.
				using (var writer = new StreamWriter(fileName, append: true, encoding: Encoding.UTF8))
				{
					writer.Write(content);
				}
			}
		}
	}
}
