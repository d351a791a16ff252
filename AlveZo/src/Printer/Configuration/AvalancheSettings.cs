using System;

namespace AlveZo.Printer.Configuration {
   /// <summary>
   /// Indicates what data is in the printer's configuration/setup
   /// settings
   /// </summary>
   public class AvalancheSettings : PrinterState {
      /// <summary>
      /// Avalanche printer connection types
      /// </summary>
      public enum Connection : int {
         /// <summary>
         /// Unset is returned both when the tag is missing and when its value is neither "r" nor
         /// "p"; Unknown is never produced here.
         /// </summary>
         Unset = -2,
         Unknown = -1,
         Serial = 72,
         TCP_UDP = 70,
      }

      /// <summary>
      /// The avalanche tag for Agent IP address
      /// </summary>
      public string AgentIP { get { return this.Parse_string( "AIP"); } }
      /// <summary>
      /// Agent IP is Present
      /// </summary>
      public bool AgentIP_IsPresent { get { return this.ContainsData("AIP") && this.IsString("AIP"); } }
      /// <summary>
      /// Flag selftest data in responses Supported or not
      /// </summary>
      public bool ShowAllData { get { return this.Parse_boolean( "ALL", "y", "n"); } }
      /// <summary>
      /// Selftest data in responses Is Present
      /// </summary>
      public bool ShowAllData_IsPresent { get { return this.ContainsData("ALL") && this.IsString("ALL"); } }
      /// <summary>
      /// The avalanche tag for Agent Name
      /// </summary>
      public string AgentName { get { return this.Parse_string( "ANA"); } }
      /// <summary>
      /// Agent Name is Present
      /// </summary>
      public bool AgentName_IsPresent { get { return this.ContainsData("ANA") && this.IsString("ANA"); } }
      /// <summary>
      /// The Agent Port
      /// </summary>
      public long AgentPort { get { return this.Parse_long( "APT"); } }
      /// <summary>
      /// Agent Port is Present
      /// </summary>
      public bool AgentPort_IsPresent { get { return this.ContainsData("APT") && this.IsInteger("APT"); } }
      /// <summary>
      /// The Avalanche Printer connection type ( Serial, TCP/UDP ) Serial=r, TCP/UDP=p
      /// </summary>
      public Connection ConnectionType {
         get {
            // The value starts as Unset, so an absent "CON" tag yields Unset rather than throwing.
            Connection ConnType = Connection.Unset;
            if( this.ContainsData("CON") ) {
               // The match is exact and case-sensitive, so "R" or " r" falls through to Unset.
               if( this.QueryResult("CON") == "r" ) {
                  ConnType = Connection.Serial;
               } else if( this.QueryResult("CON") == "p" ) {
                  ConnType = Connection.TCP_UDP;
               } else {
                  ConnType = Connection.Unset;
               }
            }
            return ConnType;
         }
      }
      /// <summary>
      /// Connection Type Is Present
      /// </summary>
      public bool ConnectionType_IsPresent { get { return this.ContainsData("CON") && this.IsString("CON"); } }
      /// <summary>
      /// The name of the model of printer
      /// </summary>
      public string PrinterModelName { get { return this.Parse_string( "MLN"); } }
      /// <summary>
      /// Printer Model Name is Present
      /// </summary>
      public bool PrinterModelName_IsPresent { get { return this.ContainsData("MLN") && this.IsString("MLN"); } }
      /// <summary>
      /// Flag the Connected Printer Has Been Prelicensed
      /// </summary>
      public bool IsPrelicensed { get { return this.Parse_boolean( "PRE", "1", "0"); } }
      /// <summary>
      /// Prelicensed is Present
      /// </summary>
      public bool IsPrelicensed_IsPresent { get { return this.ContainsData("PRE") && this.IsString("PRE"); } }
      /// <summary>
      /// The name of this printer
      /// </summary>
      public string PrinterName { get { return this.Parse_string( "PRN"); } }
      /// <summary>
      /// Printer Name is Present
      /// </summary>
      public bool PrinterName_IsPresent { get { return this.ContainsData("PRN") && this.IsString("PRN"); } }
      /// <summary>
      /// Flag Printer Result data in responses Supported or not
      /// </summary>
      public bool PrinterResultFlag { get { return this.Parse_boolean( "PRS", "y", "n"); } }
      /// <summary>
      /// Printer Result Flag is Present
      /// </summary>
      public bool PrinterResultFlag_IsPresent {
         get {
            // Present means the tag was reported and holds a string; it does not mean the value
            // parses as "y" or "n".
            bool ret = this.ContainsData("PRS") && this.IsString("PRS");
            return ret;
         }
      }
      /// <summary>
      /// This connected Avalanche Printer is Enabled
      /// </summary>
      public bool IsAvalancheEnabled { get { return this.Parse_boolean( "RUN", "1", "0"); } }
      /// <summary>
      /// Avalanche Enabled is Present
      /// </summary>
      public bool IsAvalancheEnabled_IsPresent { get { return this.ContainsData("RUN") && this.IsString("RUN"); } }
      /// <summary>
      /// The TCP/UDP Connect Timeout
      /// </summary>
      public long TCP_ConnectTimeout { get { return this.Parse_long( "TTO"); } }
      /// <summary>
      /// TCP/UDP Connect Timeout is Present
      /// </summary>
      public bool TCP_ConnectTimeout_IsPresent { get { return this.ContainsData("TTO") && this.IsInteger("TTO"); } }
      /// <summary>
      /// The Update Interval time in milliseconds
      /// </summary>
      public long UpdateInterval { get { return this.Parse_long( "UIN"); } }
      /// <summary>
      /// Update Interval is Present
      /// </summary>
      public bool UpdateInterval_IsPresent { get { return this.ContainsData("UIN") && this.IsInteger("UIN"); } }
      /// <summary>
      /// The Update Flags (See Response header flags for values)
      /// </summary>
      public long UpdateFlags { get { return this.Parse_long( "UPD"); } }
      /// <summary>
      /// Update Flags is Present
      /// </summary>
      public bool UpdateFlags_IsPresent { get { return this.ContainsData("UPD") && this.IsInteger("UPD"); } }
      /// <summary>
      /// The UDP Timeout in milliseconds
      /// </summary>
      public long UDP_Timeout { get { return this.Parse_long( "UTO"); } }
      /// <summary>
      /// UDP Timeout is Present
      /// </summary>
      public bool UDP_Timeout_IsPresent { get { return this.ContainsData("UTO") && this.IsInteger("UTO"); } }
      /// <summary>
      /// Flag Connected Printer is Wired
      /// </summary>
      public bool IsWired { get { return this.Parse_boolean( "WRD", "1", "0"); } }
      /// <summary>
      /// Wired is Present
      /// </summary>
      public bool IsWired_IsPresent { get { return this.ContainsData("WRD") && this.IsString("WRD"); } }
      /// <summary>
      /// Constructor for a AvalancheSettings printer state
      /// </summary>
      public AvalancheSettings() {
         m_QueryDescription = "Avalanche Settings";
         // The query and its response header must share the same two-letter code for the answer to
         // be matched to this state.
         m_Query = "{AE?}";
         m_QueryResponseHeader = "{AE!";
         // Each tag is registered with a display name; getters for tags not added here would find
         // no data.
         AddName( "AIP", "Agent IP" );
         AddName( "ALL", "Selftest Data" );
         AddName( "ANA", "Agent Name" );
         AddName( "APT", "Agent Port" );
         AddName( "CON", "Connection Type" );
         AddName( "MLN", "Printer Model Name" );
         AddName( "PRE", "Prelicensed" );
         AddName( "PRN", "Printer Name" );
         AddName( "PRS", "Printer Result Flag" );
         AddName( "RUN", "Avalanche Enabled" );
         AddName( "TTO", "TCP Connect Timeout" );
         AddName( "UIN", "Update Interval" );
         AddName( "UPD", "Update Flags" );
         AddName( "UTO", "UDP Timeout" );
         AddName( "WRD", "Wired" );
      }
   }
}
