/*
 * Serializes three kinds of DEX-feed log records to and from a compact token blob built with
 * TokenBlob. Each class has a constructor taking the field values, a constructor that rebuilds an
 * instance from a blob, and a ToBlob method that writes each field under a single-character token.
 * The blob constructors walk the parsed fields and use each field's token character to pick the
 * property it fills. The characters passed to TokenBlob in ToBlob must equal the matching eToken
 * values, or a round trip loses that field.
 */
using System;



namespace MobileDatabase.Upload {
	// used to record transactions where we received an invalid DEX file from a business partner when they call us
	public class CustomerDEXErrorLogEntry {
		public enum eToken {
			CusNid = 'c',
			OrderNumber = 'o',
			Log = 'l',
			Audit = 'a'
		}
		
		public int CusNid { get; private set; }
		public int OrderNumber { get; private set; }
		public string Log { get; private set; }
		public string Audit { get; private set; }

		public CustomerDEXErrorLogEntry(int CusNid, int OrderNumber, string Log, string Audit) {
			this.CusNid = CusNid;
			this.OrderNumber = OrderNumber;
			this.Log = Log;
			this.Audit = Audit;
		}

		/// <summary>
		/// A token character that matches no eToken value still casts without error, matches no
		/// case and is skipped. A field whose token is absent from the blob keeps its default, 0
		/// for the ints and null for Log and Audit.
		/// </summary>
		public CustomerDEXErrorLogEntry(string blob) {
			foreach( TokenBlob.Field b in TokenBlob.Tokens( blob ) ) {
				eToken TokenID = (eToken)b.Token;
				switch( TokenID ) {
					case eToken.CusNid: CusNid = b.IntValue; break;
					case eToken.OrderNumber: OrderNumber = b.IntValue; break;
					case eToken.Log: Log = b.StringValue; break;
					case eToken.Audit: Audit = b.StringValue; break;
				}
			}
		}

		/// <summary>
		/// Writes the same four letters that the eToken enum maps back on reading, so renaming a
		/// letter here without changing eToken leaves that property at its default after a round
		/// trip.
		/// </summary>
		public string ToBlob() {
			TokenBlob b = new TokenBlob();
			b.AddInt( 'c', CusNid );
			b.AddInt( 'o', OrderNumber );
			b.AddString( 'l', Log );
			b.AddString( 'a', Audit );
			return b.ToString();
		}
	}

	// used to record transactions where we received an invalid DEX file
	public class VendingDEXErrorLogEntry {
		enum eToken {
			CusNid = 'c',
			EquipNid = 'e',
			Log = 'l'
		}
		
		public int CusNid { get; private set; }
		public int EquipNid { get; private set; }
		public string Log { get; private set; }

		public VendingDEXErrorLogEntry(int CusNid, int EquipNid, string Log) {
			this.CusNid = CusNid;
			this.EquipNid = EquipNid;
			this.Log = Log;
		}

		/// <summary>
		/// As in the class above, unrecognized tokens are ignored and missing ones leave 0 or null.
		/// </summary>
		public VendingDEXErrorLogEntry(string blob) {
			foreach( TokenBlob.Field b in TokenBlob.Tokens( blob ) ) {
				eToken TokenID = (eToken)b.Token;
				switch( TokenID ) {
					case eToken.CusNid: CusNid = b.IntValue; break;
					case eToken.EquipNid: EquipNid = b.IntValue; break;
					case eToken.Log: Log = b.StringValue; break;
				}
			}
		}

		public string ToBlob() {
			TokenBlob b = new TokenBlob();
			b.AddInt( 'c', CusNid );
			b.AddInt( 'e', EquipNid );
			b.AddString( 'l', Log );
			return b.ToString();
		}
	}

	// used to save a copy of all data we receive via DEX feed
	public class VendingMachineDEXDump {
		enum eToken {
			CusNid = 'c',
			EquipNid = 'e',
			EnteredByEmpNid = 'm',			
			EntryTime = 't',
			DEXFileText = 'f',
		}
		
		public readonly int CusNid;
		public readonly int EquipNid;
		public readonly string DEXFileText;
		public readonly int EnteredByEmpNid;
		public readonly DateTime EntryTime;

		public VendingMachineDEXDump(int cusNid, int equipNid, int enteredByEmpNid, DateTime entryTime, string DEXFileText) {
			this.CusNid = cusNid;
			this.EquipNid = equipNid;
			this.EnteredByEmpNid = enteredByEmpNid;
			this.EntryTime = entryTime;
			// Only this constructor passes the text through GetDEXDataWithTildes. ToBlob writes
			// the converted text and the blob constructor stores it as read, so a round trip does
			// not convert it a second time.
			this.DEXFileText = sollevik.DEXStream.GetDEXDataWithTildes( DEXFileText );
		}

		public VendingMachineDEXDump(string blob) {
			foreach( TokenBlob.Field b in TokenBlob.Tokens( blob ) ) {
				eToken TokenID = (eToken)b.Token;
				switch( TokenID ) {
					case eToken.CusNid: CusNid = b.IntValue; break;
					case eToken.EquipNid: EquipNid = b.IntValue; break;
					case eToken.EnteredByEmpNid: EnteredByEmpNid = b.IntValue; break;
					// If the blob has no 't' token, EntryTime stays default(DateTime).
					case eToken.EntryTime: EntryTime = b.DateTimeValue; break;
					case eToken.DEXFileText: DEXFileText = b.StringValue; break;
				}
			}
		}

		public string ToBlob() {
			TokenBlob b = new TokenBlob();
			b.AddInt( 'c', CusNid );
			b.AddInt( 'e', EquipNid );
			b.AddInt( 'm', EnteredByEmpNid );
			b.AddDateTime( 't', EntryTime );
			b.AddString( 'f', DEXFileText );
			return b.ToString();
		}
	}
}
