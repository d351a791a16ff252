using System;
using System.IO.Ports;

namespace AlveZo.Printer.Configuration
{
    /// <summary>
    /// This class contains the information that comprises the printer IRDA Configuration
    /// </summary>
    public class IrDAConfiguration : PrinterState
    {
        #region Properties

        /// <summary>
        /// The numbers 0 to 8 follow the order of the protocol names matched in Protocol; Unset and
        /// Unknown are negative so they never clash with a received value.
        /// </summary>
        public enum IrDAProtocolValue
        {
            /// <summary>
            /// Protocol is not set.  This is the value when the printer is not connected or data is not received from the printer.
            /// </summary>
            Unset = -2,

            /// <summary>
            /// Protocol is set to an unrecognized value
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// The IRDa Protocol is Set to OFF
            /// </summary>
            OFF = 0,

            /// <summary>
            /// The IRDa Protocol is Set to None
            /// </summary>
            None = 1,

            /// <summary>
            /// The IRDa Protocol is Set to IRDA
            /// </summary>
            IrDA = 2,

            /// <summary>
            /// The IRDa Protocol is Set to a/synchronous protocol
            /// </summary>
            ASK = 3,

            /// <summary>
            /// The IRDa Protocol is Set to a/synchronous protocol with CRC
            /// </summary>
            ASK_CRC = 4,

            /// <summary>
            /// The IRDa Protocol is Set to DIRECT IR
            /// </summary>
            Direct = 5,

            /// <summary>
            /// The IRDa Protocol is Set to DIRECT IR with CRC
            /// </summary>
            Direct_CRC = 6,

            /// <summary>
            /// The IRDa Protocol is Set to PULSE INVERTED
            /// </summary>
            Pulse = 7,

            /// <summary>
            /// The IRDa Protocol is Set to PULSE INVERTED with CRC
            /// </summary>
            Pulse_CRC = 8,
        }

        /// <summary>
        /// Indicates if the value in the DirectVersion is set (Read Only)
        /// </summary>
        public bool DirectVersion_IsPresent
        {
            // Present needs the key both received and held as a string; a key that arrived in some
            // other form reads as absent here.
            get { return ContainsData("DV") && IsString("DV"); }
        }

        /// <summary>
        /// Gets the printer's current Direct Version (Read Only)
        /// </summary>
        public string DirectVersion
        {
            // What Parse_string returns for a missing key is up to PrinterState; use
            // DirectVersion_IsPresent to tell absent from empty.
            get { return Parse_string("DV"); }
        }

        /// <summary>
        /// Indicates if the value in the IrDANickname is set
        /// </summary>
        public bool IrDANickname_IsPresent
        {
            get { return ContainsData("ID") && IsString("ID"); }
        }

        /// <summary>
        /// Gets the printer's current IRDa Nickname
        /// </summary>
        public string IrDANickname
        {
            get { return Parse_string("ID"); }
        }

        /// <summary>
        /// Indicates if the value in the IrDAName is set (Read Only)
        /// </summary>
        public bool IrDAName_IsPresent
        {
            get { return ContainsData("IN") && IsString("IN"); }
        }

        /// <summary>
        /// Gets the printer's current IrDa Name
        /// </summary>
        public string IrDAName
        {
            get { return Parse_string("IN"); }
        }

        /// <summary>
        /// Indicates if the value in the IrDAVersion is set (Read Only)
        /// </summary>
        public bool IrDAVersion_IsPresent
        {
            get { return ContainsData("IV") && IsString("IV"); }
        }

        /// <summary>
        /// Gets the printer's current IRDa Version
        /// </summary>
        public string IrDAVersion
        {
            get { return Parse_string("IV"); }
        }

        /// <summary>
        /// Indicates if the value in the Protocol is set
        /// </summary>
        public bool Protocol_IsPresent
        {
            get { return ContainsData("P") && IsString("P"); }
        }

        /// <summary>
        /// Gets the printer's current IRDa Protocol
        /// </summary>
        public IrDAProtocolValue Protocol
        {
            get
            {
                // Unset is the result both when the printer sent no P field and when it sent a
                // text not listed below, so Unset alone does not say the field was missing; check
                // Protocol_IsPresent for that.
                IrDAProtocolValue P = IrDAProtocolValue.Unset;
                if (ContainsData("P"))
                {
                    // Each branch reads the P field again and compares whole strings, matching
                    // case exactly, so "off" or " OFF" falls through to Unset.
                    if (QueryResult("P") == "OFF")
                    {
                        P = IrDAProtocolValue.OFF;
                    }
                    else if (QueryResult("P") == "None")
                    {
                        P = IrDAProtocolValue.None;
                    }
                    else if (QueryResult("P") == "IrDA")
                    {
                        P = IrDAProtocolValue.IrDA;
                    }
                    else if (QueryResult("P") == "ASK")
                    {
                        P = IrDAProtocolValue.ASK;
                    }
                    else if (QueryResult("P") == "ASK_CRC")
                    {
                        P = IrDAProtocolValue.ASK_CRC;
                    }
                    else if (QueryResult("P") == "Direct")
                    {
                        P = IrDAProtocolValue.Direct;
                    }
                    else if (QueryResult("P") == "Direct_CRC")
                    {
                        P = IrDAProtocolValue.Direct_CRC;
                    }
                    else if (QueryResult("P") == "Pulse")
                    {
                        P = IrDAProtocolValue.Pulse;
                    }
                    else if (QueryResult("P") == "Pulse_CRC")
                    {
                        P = IrDAProtocolValue.Pulse_CRC;
                    }
                    else
                    {
                        P = IrDAProtocolValue.Unset;
                    }
                }
                return P;
            }
        }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// creates the default configuration(IrDA Configuration {IR})
        /// </summary>
        public IrDAConfiguration()
        {
            // The query text and the response header must agree on the same two letters, IR here,
            // or replies to this query will not match the header.
            m_QueryDescription = "IrDA Configuration";
            m_Query = "{IR?}";
            m_QueryResponseHeader = "{IR!";

            // The keys registered here are the same literal strings the properties read; renaming
            // one on either side breaks that property silently.
            AddName("DV", "Direct Version");
            AddName("ID", "IrDA Nickname");
            AddName("IN", "IrDA Name");
            AddName("IV", "IrDA Version");
            AddName("P", "Protocol");
        }

        #endregion // Constructors
    }


    /// <summary>
    /// This class contains the information that comprises the printer General Configuration
    /// </summary>
    public class GeneralConfiguration : PrinterState
    {
        #region Properties

        #region Enumerations

        /// <summary>
        /// Except for Unset and Unknown, each value equals its rate in bits per second, so a
        /// received rate can be cast to int for a serial port setting.
        /// </summary>
        public enum BaudValue
        {
            /// <summary>
            /// Baud is not set.  This is the value when the printer is not connected or data is not received from the printer.
            /// </summary>
            Unset = -2,

            /// <summary>
            /// Baud Rate is set to an unrecognized value
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// The Baud Rate is Set to 1200
            /// </summary>
            Baud_1200 = 1200,

            /// <summary>
            /// The Baud Rate is Set to 2400
            /// </summary>
            Baud_2400 = 2400,

            /// <summary>
            /// The Baud Rate is Set to 4800
            /// </summary>
            Baud_4800 = 4800,

            /// <summary>
            /// The Baud Rate is Set to 9600
            /// </summary>
            Baud_9600 = 9600,

            /// <summary>
            /// The Baud Rate is Set to 19200
            /// </summary>
            Baud_19200 = 19200,

            /// <summary>
            /// The Baud Rate is Set to 38400
            /// </summary>
            Baud_38400 = 38400,

            /// <summary>
            /// The Baud Rate is Set to 57600
            /// </summary>
            Baud_57600 = 57600,

            /// <summary>
            /// The Baud Rate is Set to 115200
            /// </summary>
            Baud_115200 = 115200,

            /// <summary>
            /// The Baud Rate is Set to 230400
            /// </summary>
            Baud_230400 = 230400,

            /// <summary>
            /// The Baud Rate is Set to 460800
            /// </summary>
            Baud_460800 = 460800,

            /// <summary>
            /// The Baud Rate is Set to 921600
            /// </summary>
            Baud_921600 = 921600,
        }

        /// <summary>
        /// The numbers are not in name order: PK80 is 13 and EMZ5 is 14, so any table indexed by
        /// these values must follow the numbers, not the declaration order.
        /// </summary>
        public enum EmulationProtocolValue
        {
            /// <summary>
            /// Emulation Protocol is not set.  This is the value when the printer is not connected or data is not received from the printer.
            /// </summary>
            Unset = -2,

            /// <summary>
            /// Emulation Protocol is set to an unrecognized value
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// PK80 Default
            /// </summary>
            PK80 = 13,

            /// <summary>
            /// EMZ/PR01 compatibility
            /// </summary>
            EZ = 0,

            /// <summary>
            /// ACK/NACK Standard
            /// </summary>
            ESC = 1,

            /// <summary>
            /// Line Print compatibility
            /// </summary>
            LP = 2,

            /// <summary>
            /// A
            /// </summary>
            EMZ1 = 3,

            /// <summary>
            /// B
            /// </summary>
            EMZ2 = 4,

            /// <summary>
            /// C
            /// </summary>
            EMZ3 = 5,

            /// <summary>
            /// D
            /// </summary>
            EMZ4 = 6,

            /// <summary>
            /// F
            /// </summary>
            EMC1 = 7,

            /// <summary>
            /// G
            /// </summary>
            EMC2 = 8,

            /// <summary>
            /// H
            /// </summary>
            EMC3 = 9,

            /// <summary>
            /// I
            /// </summary>
            EMC4 = 10,

            /// <summary>
            /// J
            /// </summary>
            EMP1 = 11,

            /// <summary>
            /// K
            /// </summary>
            EMM1 = 12,

            /// <summary>
            /// E
            /// </summary>
            EMZ5 = 14,

            /// <summary>
            /// U
            /// </summary>
            EMC6 = 15,

        }

        /// <summary>
        /// Received digits 0 to 4 map to the same numbers here, so OneBeep is 0, not Unset.
        /// </summary>
        public enum PaperOutBeepValue
        {
            /// <summary>
            /// Paper Out Beep is not set.  This is the value when the printer is not connected or data is not received from the printer.
            /// </summary>
            Unset = -2,

            /// <summary>
            /// Paper Out Beep is set to an unrecognized value
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// One Beep per sweep
            /// </summary>
            OneBeep = 0,

            /// <summary>
            /// Five Beep's once - No repeat
            /// </summary>
            FiveBeepsOnce = 1,

            /// <summary>
            /// Repeat Paper Out every 15 seconds - until done
            /// </summary>
            FiveBeepsEvery15Sec = 2,

            /// <summary>
            /// Repeat Paper Out every 30 seconds - until done
            /// </summary>
            FiveBeepsEvery30Sec = 3,

            /// <summary>
            /// Repeat Paper Out every 60 seconds - until done
            /// </summary>
            FiveBeepsEvery60Sec = 4,
        }

        /// <summary>
        /// Received digits 0 to 3 map to the same numbers, in the same order as the USBClass
        /// property checks them.
        /// </summary>
        public enum USBClassType
        {
            /// <summary>
            /// USB Class Type is not set.  This is the value when the printer is not connected or data is not received from the printer.
            /// </summary>
            Unset = -2,

            /// <summary>
            /// USB Class Type is set to an unrecognized value
            /// </summary>
            Unknown = -1,

            /// <summary>
            /// USB Communication Device Class
            /// </summary>
            CDC = 0,

            /// <summary>
            /// Printer Mode
            /// </summary>
            Printer = 1,

            /// <summary>
            /// CDC/Printer
            /// </summary>
            PrinterCDC = 2,

            /// <summary>
            /// CDC/Printer with Interface Association Descriptor
            /// </summary>
            PrinterCDC_IAD = 3,
        }

        #endregion // Enumerations

        /// <summary>
        /// Indicates if the value in the WhiteSpaceAdvance is set
        /// </summary>
        public bool WhiteSpaceAdvance_IsPresent
        {
            get { return ContainsData("A") && IsString("A"); }
        }

        /// <summary>
        /// Gets the printer's current WhiteSpaceAdvance
        /// </summary>
        public bool WhiteSpaceAdvance
        {
            // Parse_boolean takes the field key, then the text for true, then the text for false;
            // here Y means true and N means false.
            get { return Parse_boolean("A", "Y", "N"); }
        }

        /// <summary>
        /// Indicates if the value in the Baud is set
        /// </summary>
        public bool BaudRate_IsPresent
        {
            get { return ContainsData("B") && IsString("B"); }
        }

        /// <summary>
        /// Gets the printer's current Baud Rate
        /// </summary>
        public BaudValue BaudRate
        {
            get
            {
                // The printer reports the rate as three digits taken from the leading figures of
                // the rate, for example "096" for 9600 and "115" for 115200, not as the full
                // number.
                BaudValue B = BaudValue.Unset;
                if (ContainsData("B"))
                {
                    // Matches compare whole strings exactly, so "96" without the leading zero does
                    // not match "096" and gives Unset.
                    if (QueryResult("B") == "012")
                    {
                        B = BaudValue.Baud_1200;
                    }
                    else if (QueryResult("B") == "024")
                    {
                        B = BaudValue.Baud_2400;
                    }
                    else if (QueryResult("B") == "048")
                    {
                        B = BaudValue.Baud_4800;
                    }
                    else if (QueryResult("B") == "096")
                    {
                        B = BaudValue.Baud_9600;
                    }
                    else if (QueryResult("B") == "192")
                    {
                        B = BaudValue.Baud_19200;
                    }
                    else if (QueryResult("B") == "384")
                    {
                        B = BaudValue.Baud_38400;
                    }
                    else if (QueryResult("B") == "576")
                    {
                        B = BaudValue.Baud_57600;
                    }
                    else if (QueryResult("B") == "115")
                    {
                        B = BaudValue.Baud_115200;
                    }
                    else if (QueryResult("B") == "230")
                    {
                        B = BaudValue.Baud_230400;
                    }
                    else if (QueryResult("B") == "460")
                    {
                        B = BaudValue.Baud_460800;
                    }
                    else if (QueryResult("B") == "921")
                    {
                        B = BaudValue.Baud_921600;
                    }
                    else
                    {
                        B = BaudValue.Unset;
                    }
                }
                return B;
            }
        }

        /// <summary>
        /// Indicates if the value in the DarknessAdjustment is set
        /// </summary>
        public bool DarknessAdjustment_IsPresent
        {
            // Numeric fields use IsInteger rather than IsString, so a D value that does not read
            // as an integer counts as absent.
            get { return ContainsData("D") && IsInteger("D"); }
        }

        /// <summary>
        /// Gets the printer's current DarknessAdjustment
        /// </summary>
        public long DarknessAdjustment
        {
            get { return Parse_long("D"); }
        }

        /// <summary>
        /// Indicates if the value in the FormFeed is set
        /// </summary>
        public bool FormFeed_IsPresent
        {
            get { return ContainsData("F") && IsString("F"); }
        }

        /// <summary>
        /// Gets the printer's current FormFeed
        /// </summary>
        public bool FormFeed
        {
            get { return Parse_boolean("F", "Y", "N"); }
        }

        /// <summary>
        /// Indicates if the value in the ChargerBeep is set
        /// </summary>
        public bool ChargerBeep_IsPresent
        {
            get { return ContainsData("G") && IsString("G"); }
        }

        /// <summary>
        /// Gets the printer's current ChargerBeep
        /// </summary>
        public bool ChargerBeep
        {
            get { return Parse_boolean("G", "Y", "N"); }
        }

        /// <summary>
        /// Indicates if the value in the RS232Handshake is set
        /// </summary>
        public bool RS232Handshake_IsPresent
        {
            get { return ContainsData("H") && IsString("H"); }
        }

        /// <summary>
        /// Gets the printer's current RS232 Handshake Setting
        /// </summary>
        public Handshake RS232Handshake
        {
            get
            {
                // Handshake.None is the default and also the result for "N", for an unknown letter
                // and for a missing field; only RS232Handshake_IsPresent tells these apart.
                Handshake H = Handshake.None;
                if (ContainsData("H"))
                {
                    // One letter per mode: N none, H hardware RTS, S software XON/XOFF, B both.
                    if (QueryResult("H") == "N")
                    {
                        H = Handshake.None;
                    }
                    else if (QueryResult("H") == "H")
                    {
                        H = Handshake.RequestToSend;
                    }
                    else if (QueryResult("H") == "S")
                    {
                        H = Handshake.XOnXOff;
                    }
                    else if (QueryResult("H") == "B")
                    {
                        H = Handshake.RequestToSendXOnXOff;
                    }
                    else
                    {
                        H = Handshake.None;
                    }
                }
                return H;
            }
        }

        /// <summary>
        /// Indicates if the value in the LinesPerPage is set
        /// </summary>
        public bool LinesPerPage_IsPresent
        {
            get { return ContainsData("I") && IsInteger("I"); }
        }

        /// <summary>
        /// Gets the printer's current LinesPerPage
        /// </summary>
        public long LinesPerPage
        {
            get { return Parse_long("I"); }
        }

        /// <summary>
        /// Indicates if the value in the EZPrintJobStatusReport is set
        /// </summary>
        public bool EZPrintJobStatusReport_IsPresent
        {
            get { return ContainsData("J") && IsString("J"); }
        }

        /// <summary>
        /// Gets the printer's current EZPrintJobStatusReport
        /// </summary>
        public bool EZPrintJobStatusReport
        {
            get { return Parse_boolean("J", "Y", "N"); }
        }

        /// <summary>
        /// Indicates if the value in the DefaultProtocol is set
        /// </summary>
        public bool DefaultProtocol_IsPresent
        {
            get { return ContainsData("L") && IsString("L"); }
        }

        /// <summary>
        /// Gets the printer's current Emulation Protocol Setting
        /// </summary>
        public EmulationProtocolValue DefaultProtocol
        {
            get
            {
                // Unset covers both a missing L field and any protocol name not in this list.
                EmulationProtocolValue L = EmulationProtocolValue.Unset;
                if (ContainsData("L"))
                {
                    if (QueryResult("L") == "PK80")
                    {
                        L = EmulationProtocolValue.PK80;
                    }
                    else if (QueryResult("L") == "EZ")
                    {
                        L = EmulationProtocolValue.EZ;
                    }
                    else if (QueryResult("L") == "ESC")
                    {
                        L = EmulationProtocolValue.ESC;
                    }
                    else if (QueryResult("L") == "LP")
                    {
                        L = EmulationProtocolValue.LP;
                    }
                    else if (QueryResult("L") == "EMZ1")
                    {
                        L = EmulationProtocolValue.EMZ1;
                    }
                    else if (QueryResult("L") == "EMZ2")
                    {
                        L = EmulationProtocolValue.EMZ2;
                    }
                    else if (QueryResult("L") == "EMZ3")
                    {
                        L = EmulationProtocolValue.EMZ3;
                    }
                    else if (QueryResult("L") == "EMZ4")
                    {
                        L = EmulationProtocolValue.EMZ4;
                    }
                    else if (QueryResult("L") == "EMC1")
                    {
                        L = EmulationProtocolValue.EMC1;
                    }
                    else if (QueryResult("L") == "EMC2")
                    {
                        L = EmulationProtocolValue.EMC2;
                    }
                    else if (QueryResult("L") == "EMC3")
                    {
                        L = EmulationProtocolValue.EMC3;
                    }
                    else if (QueryResult("L") == "EMC4")
                    {
                        L = EmulationProtocolValue.EMC4;
                    }
                    else if (QueryResult("L") == "EMP1")
                    {
                        L = EmulationProtocolValue.EMP1;
                    }
                    else if (QueryResult("L") == "EMM1")
                    {
                        L = EmulationProtocolValue.EMM1;
                    }
                    else if (QueryResult("L") == "EMZ5")
                    {
                        L = EmulationProtocolValue.EMZ5;
                    }
                    else if (QueryResult("L") == "EMC6")
                    {
                        L = EmulationProtocolValue.EMC6;
                    }
                    else
                    {
                        L = EmulationProtocolValue.Unset;
                    }
                }
                return L;
            }
        }

        /// <summary>
        /// Indicates if the value in the SelfTestPrintLanguage is set
        /// </summary>
        public bool SelfTestPrintLanguage_IsPresent
        {
            // LT shares its first letter with L; the keys are matched as whole strings, so the two
            // fields stay separate.
            get { return ContainsData("LT") && IsInteger("LT"); }
        }

        /// <summary>
        /// Gets the printer's current SelfTestPrintLanguage
        /// </summary>
        public long SelfTestPrintLanguage
        {
            get { return Parse_long("LT"); }
        }

        /// <summary>
        /// Indicates if the value in the FormFeedCentering is set
        /// </summary>
        public bool FormFeedCentering_IsPresent
        {
            get { return ContainsData("M") && IsString("M"); }
        }

        /// <summary>
        /// Gets the printer's current FormFeedCentering
        /// </summary>
        public bool FormFeedCentering
        {
            get { return Parse_boolean("M", "Y", "N"); }
        }

        /// <summary>
        /// Indicates if the value in the RS232DataBits is set
        /// </summary>
        public bool RS232DataBits_IsPresent
        {
            get { return ContainsData("N") && IsInteger("N"); }
        }

        /// <summary>
        /// Gets the printer's current RS232DataBits
        /// </summary>
        public long RS232DataBits
        {
            get { return Parse_long("N"); }
        }

        /// <summary>
        /// Indicates if the value in the RS232Parity is set
        /// </summary>
        public bool RS232Parity_IsPresent
        {
            // This P key belongs to the general configuration; the P in IrDAConfiguration is a
            // different query and a different field.
            get { return ContainsData("P") && IsString("P"); }
        }

        /// <summary>
        /// Gets the printer's current RS232 Parity Setting
        /// </summary>
        public Parity RS232Parity
        {
            get
            {
                // As with Handshake, Parity.None is returned for "N", for any unknown letter and
                // for a missing field.
                Parity r = Parity.None;
                if (ContainsData("P"))
                {
                    if (QueryResult("P") == "N")
                    {
                        r = Parity.None;
                    }
                    else if (QueryResult("P") == "E")
                    {
                        r = Parity.Even;
                    }
                    else if (QueryResult("P") == "O")
                    {
                        r = Parity.Odd;
                    }
                    else
                    {
                        r = Parity.None;
                    }
                }
                return r;
            }
        }

        /// <summary>
        /// Indicates if the value in the FormfeedButtonDisabled is set
        /// </summary>
        public bool FormfeedButtonDisabled_IsPresent
        {
            get { return ContainsData("PF") && IsString("PF"); }
        }

        /// <summary>
        /// Gets the printer's current FormfeedButtonDisabled
        /// </summary>
        public bool FormfeedButtonDisabled
        {
            get { return Parse_boolean("PF", "Y", "N"); }
        }

        /// <summary>
        /// Indicates if the value in the PowerButtonDisabled is set
        /// </summary>
        public bool PowerButtonDisabled_IsPresent
        {
            get { return ContainsData("PO") && IsString("PO"); }
        }

        /// <summary>
        /// Gets the printer's current PowerButtonDisabled
        /// </summary>
        public bool PowerButtonDisabled
        {
            get { return Parse_boolean("PO", "Y", "N"); }
        }

        /// <summary>
        /// Indicates if the value in the RFButtonDisabled is set
        /// </summary>
        public bool RFButtonDisabled_IsPresent
        {
            get { return ContainsData("PR") && IsString("PR"); }
        }

        /// <summary>
        /// Gets the printer's current RFButtonDisabled
        /// </summary>
        public bool RFButtonDisabled
        {
            get { return Parse_boolean("PR", "Y", "N"); }
        }

        /// <summary>
        /// Indicates if the value in the QStopMultiplier is set
        /// </summary>
        public bool QStopMultiplier_IsPresent
        {
            get { return ContainsData("QC") && IsInteger("QC"); }
        }

        /// <summary>
        /// Gets the printer's current QStopMultiplier
        /// </summary>
        public long QStopMultiplier
        {
            get { return Parse_long("QC"); }
        }

        /// <summary>
        /// Indicates if the value in the RFPowerTimeout is set
        /// </summary>
        public bool RFPowerTimeout_IsPresent
        {
            get { return ContainsData("R") && IsInteger("R"); }
        }

        /// <summary>
        /// Gets the printer's current RFPowerTimeout
        /// </summary>
        public long RFPowerTimeout
        {
            get { return Parse_long("R"); }
        }

        /// <summary>
        /// Indicates if the value in the SoundEnabled is set
        /// </summary>
        public bool SoundEnabled_IsPresent
        {
            get { return ContainsData("S") && IsString("S"); }
        }

        /// <summary>
        /// Gets the printer's current SoundEnabled
        /// </summary>
        public bool SoundEnabled
        {
            get { return Parse_boolean("S", "Y", "N"); }
        }

        /// <summary>
        /// Indicates if the value in the SystemTimeout is set
        /// </summary>
        public bool SystemTimeout_IsPresent
        {
            // SystemTimeout is kept as raw text, unlike RFPowerTimeout, which is parsed as a long.
            get { return ContainsData("T") && IsString("T"); }
        }

        /// <summary>
        /// Gets the printer's current SystemTimeout
        /// </summary>
        public string SystemTimeout
        {
            get { return Parse_string("T"); }
        }

        /// <summary>
        /// Indicates if the value in the SpecialTestPrint is set
        /// </summary>
        public bool SpecialTestPrint_IsPresent
        {
            get { return ContainsData("TP") && IsInteger("TP"); }
        }

        /// <summary>
        /// Gets the printer's current SpecialTestPrint
        /// </summary>
        public long SpecialTestPrint
        {
            get { return Parse_long("TP"); }
        }

        /// <summary>
        /// Indicates if the value in the PaperOutBeep is set
        /// </summary>
        public bool PaperOutBeep_IsPresent
        {
            get { return ContainsData("U") && IsString("U"); }
        }

        /// <summary>
        /// Gets the printer's current Paper Out Beep Setting
        /// </summary>
        public PaperOutBeepValue PaperOutBeep
        {
            get
            {
                PaperOutBeepValue U = PaperOutBeepValue.Unset;
                if (ContainsData("U"))
                {
                    // The beep setting comes as one digit, compared as text, so "00" or " 0" falls
                    // through to Unset.
                    if (QueryResult("U") == "0")
                    {
                        U = PaperOutBeepValue.OneBeep;
                    }
                    else if (QueryResult("U") == "1")
                    {
                        U = PaperOutBeepValue.FiveBeepsOnce;
                    }
                    else if (QueryResult("U") == "2")
                    {
                        U = PaperOutBeepValue.FiveBeepsEvery15Sec;
                    }
                    else if (QueryResult("U") == "3")
                    {
                        U = PaperOutBeepValue.FiveBeepsEvery30Sec;
                    }
                    else if (QueryResult("U") == "4")
                    {
                        U = PaperOutBeepValue.FiveBeepsEvery60Sec;
                    }
                    else
                    {
                        U = PaperOutBeepValue.Unset;
                    }
                }
                return U;
            }
        }

        /// <summary>
        /// Indicates if the value in the USBClass is set
        /// </summary>
        public bool USBClass_IsPresent
        {
            get { return ContainsData("UC") && IsString("UC"); }
        }

        /// <summary>
        /// Gets the printer's current USB Class Setting
        /// </summary>
        public USBClassType USBClass
        {
            get
            {
                USBClassType U = USBClassType.Unset;
                if (ContainsData("UC"))
                {
                    if (QueryResult("UC") == "0")
                    {
                        U = USBClassType.CDC;
                    }
                    else if (QueryResult("UC") == "1")
                    {
                        U = USBClassType.Printer;
                    }
                    else if (QueryResult("UC") == "2")
                    {
                        U = USBClassType.PrinterCDC;
                    }
                    else if (QueryResult("UC") == "3")
                    {
                        U = USBClassType.PrinterCDC_IAD;
                    }
                    else
                    {
                        U = USBClassType.Unset;
                    }
                }
                return U;
            }
        }

        /// <summary>
        /// Indicates if the value in the UsingUSB is set
        /// </summary>
        public bool UsingUSB_IsPresent
        {
            get { return ContainsData("USB") && IsString("USB"); }
        }

        /// <summary>
        /// Gets the printer's current UsingUSB
        /// </summary>
        public bool UsingUSB
        {
            // USB uses "1" for true and "0" for false, unlike the Y/N flags above.
            get { return Parse_boolean("USB", "1", "0"); }
        }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// creates the default configuration(General Configuration {CF})
        /// </summary>
        public GeneralConfiguration()
        {
            // m_Query is the text sent to the printer, and m_QueryResponseHeader is the start a
            // reply must have; both use the same CF letters.
            m_QueryDescription = "General Configuration";
            m_Query = "{CF?}";
            m_QueryResponseHeader = "{CF!";

            // Each key here must match the literal used by its property, and the order of these
            // calls has no effect on parsing.
            AddName("A", "White Space Advance");
            AddName("B", "Baud Rate");
            AddName("D", "Darkness Adjustment");
            AddName("F", "Form Feed");
            AddName("G", "Charger Beep");
            AddName("H", "RS232 Handshake");
            AddName("I", "Lines Per Page");
            AddName("J", "EZ Print Job Status Report");
            AddName("L", "Default Protocol");
            AddName("LT", "Self Test Print Language");
            AddName("M", "Form Feed Centering");
            AddName("N", "RS232 Data Bits");
            AddName("P", "RS232 Parity");
            AddName("PF", "Formfeed Button Disabled");
            AddName("PO", "Power Button Disabled");
            AddName("PR", "RF Button Disabled");
            AddName("QC", "QStop Multiplier");
            AddName("R", "RF Power Timeout");
            AddName("S", "Sound Enabled");
            AddName("T", "System Timeout");
            AddName("TP", "Special Test Print");
            AddName("U", "Paper Out Beep");
            AddName("UC", "USB Class");
            AddName("USB", "Using USB");
        }

        #endregion // Constructors
    }
}
