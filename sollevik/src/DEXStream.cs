using System;
using System.Linq;

namespace sollevik
{
	/// <summary>
	/// Immutable. Basically a struct with some clone-with-new-data methods.
	/// </summary>
	public class DEXStream
	{
		public readonly int DEXStreamID;
		public readonly int? CusNid;
		public readonly int? EquipNid;
		public readonly int EnteredByEmpNid;
		public readonly DateTime EntryTime;
		public readonly string OriginalDEXDataWithTildes;
		public readonly string DEXDataWithTildes;

		/// <summary>
		/// If true, then this object is for a row in SQL.  
		/// Otherwise it's a dummy DEXStream with just the DEX data that came from a unit.
		/// </summary>
		public bool IsInSQL { get { return DEXStreamID != 0; } }

		/// <summary>
		/// All AddVendMachine codes operate on a DEXStream.
		/// Null means "delete the current dex array" in one of those code sets.
		/// </summary>
		public bool HasData { get { return DEXDataWithTildes != null; } }

		/// <summary>
		/// SQRT can have CRLF or just LF. We always want to replace with tildes.
		/// </summary>
		/// <param name="dexData"></param>
		/// <returns></returns>
		public static string GetDEXDataWithTildes(string dexData)
		{
			if (dexData == null) return null;
			
			// CRLF must be replaced before LF; the reverse order would leave a stray carriage
			// return before each tilde.
			dexData = dexData.Replace("\r\n", "~").Replace("\n", "~");
			return dexData;
	
		}
		public DEXStream(int dexStreamID, int? cusNid, int? equipNid, int enteredByEmpNid, DateTime entryTime, string originalDEXData, string dexData)
		{
			DEXStreamID = dexStreamID;
			CusNid = cusNid;
			EquipNid = equipNid;
			EnteredByEmpNid = enteredByEmpNid;
			EntryTime = entryTime;
			OriginalDEXDataWithTildes = GetDEXDataWithTildes(originalDEXData);
			DEXDataWithTildes = GetDEXDataWithTildes(dexData);

			// Empty strings become null, so HasData is false for them too.
			if (string.IsNullOrEmpty(OriginalDEXDataWithTildes))
			{
				OriginalDEXDataWithTildes = null;
			}

			if (string.IsNullOrEmpty(DEXDataWithTildes))
			{
				DEXDataWithTildes = null;
			}
		}

		/// <summary>
		/// Useful on the DSR where we don't have a CusNid, EquipNid, EnteredByEmpNid, or EntryTime.
		/// But we may have an original DEX stream.
		/// </summary>
		public DEXStream CloneForDeletion()
		{
			// Keeps the original data and IDs; only the current data is cleared, so HasData
			// becomes false.
			return CloneWithNewDEXData(null);
		}
		/// <summary>
		/// Useful on the DSR where we don't have a CusNid, EquipNid, EnteredByEmpNid, or EntryTime.
		/// But we may have an original DEX stream.
		/// </summary>
		public DEXStream CloneWithNewDEXData(string dexData)
		{
			// The original is already tilded, and running it through the constructor again changes
			// nothing, as no line feeds remain.
			return new DEXStream(DEXStreamID, CusNid, EquipNid, EnteredByEmpNid, EntryTime, OriginalDEXDataWithTildes, dexData);
		}

		public static DEXStream ForVendMachine(int? cusNid, int equipNid, int enteredByEmpNid, DateTime entryTime, string dexData)
		{
			// ID 0 makes IsInSQL false; the original and current data start out the same.
			return new DEXStream(0, cusNid, equipNid, enteredByEmpNid, entryTime, dexData, dexData);
		}

		public static DEXStream ForDSDCustomer(int cusNid, int enteredByEmpNid, DateTime entryTime, string dexData)
		{
			return new DEXStream(0, cusNid, default(int?), enteredByEmpNid, entryTime, dexData, dexData);
		}
	}
}
