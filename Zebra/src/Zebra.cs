/*
 * Wraps a printer connection to read and change configuration values, decode a one-byte status
 * reply, list, copy, delete, rename and upload printer files, and forward raw sends and receives.
 * Most public operations first call CommHelper.CheckConnection, do their work through
 * CommHelper._myComm, then call CommHelper.CloseConditional. Higher-level methods such as Get,
 * UpdateStatus and CopyFileFromPrinter go through the class's own Send, Receive and SendAndReceive
 * wrappers, which repeat that check and close, so one operation can reach CloseConditional several
 * times. Results land in the shared Status and FileDirectory objects, which keep their old values
 * until a later update succeeds. The remaining enums and the ICommunication interface hold
 * transport defaults and CPCL printing option codes.
 */
using System.Windows.Forms;
using System.IO;
using System;
using Zebra.Communication;

namespace Zebra
{
    /// <summary>
    /// Members are cast to int where used; MaxStringLength sets the receive limit for configuration
    /// replies and directory listings.
    /// </summary>
    internal enum Defaults
    {
        CodepageWindows1252 = 1252,
        MaxPrinterFileCount = 200,
        MaxStringLength = 32000,
    }

}



namespace Zebra.Configuration
{
    // the printer status and configuration uses a special set of commands (configuration commands)
    // this class provides an interface for these functions
    public class CpclPrinterStatusAndConfiguration
    {
        /// <summary>
        /// 32000 characters, passed as the maximum receive length by Get and by the directory
        /// listing request.
        /// </summary>
        private const int MaxGetResponseBufferSize = (int)(int)(Defaults.MaxStringLength);
        /// <summary>
        /// Owns the connection; the constructors hand it either a configuration or an existing
        /// Comm, and every call reaches the transport through its _myComm.
        /// </summary>
        private CommConnectionHelper CommHelper = new CommConnectionHelper();
        /// <summary>
        /// Filled only by UpdateStatus, so its flags reflect the last successful status query.
        /// </summary>
        public CpclPrinterStatus Status = new CpclPrinterStatus();
        /// <summary>
        /// Repopulated by UpdateFileDirectory; it is cleared only after a listing with both its
        /// header and its trailer has been received.
        /// </summary>
        public CpclPrinterFileDirectory FileDirectory = new CpclPrinterFileDirectory();
        /// <summary>
        /// CreateCrc16DownloadableHeader stores its output in crc16DownloadableHeader, which
        /// SaveFileToPrinter then sends ahead of the file body.
        /// </summary>
        internal CpclSaveFileToPrinter FileSave = new CpclSaveFileToPrinter();

        public CpclPrinterStatusAndConfiguration(CommConfig commConfig)
        {
                CommHelper.ConnectConditional(commConfig);
        }

        /// <summary>
        /// The list box is passed by reference to ConnectConditional along with the configuration.
        /// </summary>
        public CpclPrinterStatusAndConfiguration(CommConfig commConfig, ref ListBox lstStatus)
        {
                CommHelper.ConnectConditional(commConfig, ref lstStatus);
        }

        public CpclPrinterStatusAndConfiguration(Comm comm)
        {
                CommHelper.ConnectConditional(comm);
        }

        public CpclPrinterStatusAndConfiguration(Comm comm, ref ListBox lstBox)
        {
                CommHelper.ConnectConditional(comm, ref lstBox);
        }
        //
        // printer configuration commands
        // 

        public bool Get(string name, ref string val)
        {
            // val is written only when a well-formed quoted reply arrives; on any failure the
            // caller's value is left as it was.
            bool bSuccess = false;

            if (false == CommHelper.CheckConnection())
                return false;

            // send the command and receive the response
            string cmd = PrinterConfigurationCommand.FormatGetCommand(name);
            string returnString = "";
            if (SendAndReceive(cmd, ref returnString, Comm.ReceiveType.DoubleQuoteDelimited, MaxGetResponseBufferSize) > 0)
            {
                // if the returned string is well formed extract the config value
                if (('"' == returnString[0]) && (returnString.Length >= 2) && ('"' == returnString[returnString.Length - 1]))
                {
                    // trim off the leading and trailing quotes
                    returnString = returnString.Substring(1, returnString.Length - 2);
                    // For a reply of "abc" including both quotes, the value stored is abc; a lone
                    // quote character fails the length test and nothing is stored.
                    val = returnString;
                    bSuccess = true;
                }
            }

            // Runs on success and failure alike; only the early return at the connection check
            // skips it.
            CommHelper.CloseConditional();
            return bSuccess;
        }

        public bool Set(string name, string val)
        {
            if (false == CommHelper.CheckConnection())
                return false;

            bool bSuccess = true;

            // No reply is read, so success means only that the formatted set command was sent.
            bSuccess = Send(PrinterConfigurationCommand.FormatSetCommand(name, val));
            
            CommHelper.CloseConditional();
            return bSuccess;
        }

        public bool Do(string name, string val)
        {
            if (false == CommHelper.CheckConnection())
                return false;

            bool bSuccess = true;

            // Same pattern as Set but with the do-command format; DeleteFile and RenameFile build
            // on this.
            bSuccess = Send(PrinterConfigurationCommand.FormatDoCommand(name, val));
            
            CommHelper.CloseConditional();
            return bSuccess;
        }
        //
        // printer status commands
        //
        public bool UpdateStatus()
        {
            if (false == CommHelper.CheckConnection())
                return false;

            bool bSuccess = false;

            // Two-byte request: escape followed by 'h'; the reply is expected to be a single
            // status byte.
            byte[] cmd = { 0x1b, (byte)'h' };
            byte[] rcv = new byte[2];
            // Exactly one byte must come back; any other count leaves every Status flag unchanged
            // and returns false.
            if (SendAndReceive(cmd, cmd.Length, ref rcv, Comm.ReceiveType.FixedLength, 1) == 1)
            {
                byte val = rcv[0];

                // Bits 0 to 3 report a good condition when clear, while bit 4 sets ResetBit when
                // set. For a byte of 0x12: ready, no paper, latch closed, battery OK, reset bit
                // set.
                if ((val & 0x1) == 0)
                    Status.IsReady = true;
                else
                    Status.IsReady = false;

                if ((val & 0x2) == 0)
                    Status.HasPaper = true;
                else
                    Status.HasPaper = false;

                if ((val & 0x4) == 0)
                    Status.LatchClosed = true;
                else
                    Status.LatchClosed = false;

                if ((val & 0x8) == 0)
                    Status.BatteryOK = true;
                else
                    Status.BatteryOK = false;

                if ((val & 0x10) == 0)
                    Status.ResetBit = false;
                else
                    Status.ResetBit = true;

                bSuccess = true;
            }
            
            CommHelper.CloseConditional();
            return bSuccess;
        }
        //
        // printer file directory and file commands
        //

        private bool UpdateFileDirectoryWithoutConnectClose()
        {
            // Caps the parse at 200 lines of the listing.
            int iNumFilesEnumerated = 200;

            string sFile;
            string sFileName;
            int iFileSize = 0;

            string sFileDirectory = "";

            // request the directory listing
            if (SendAndReceive("! U1 DIR\r\n", ref sFileDirectory, Comm.ReceiveType.variableLength, MaxGetResponseBufferSize) > 0)
            {
                // The header must be present, but parsing starts at the beginning of the response;
                // the text before the first CRLF is always skipped and never read as a file entry.
                int iFileDirectoryHeader = sFileDirectory.IndexOf("Directory\r\n");
                if (iFileDirectoryHeader < 0)
                    return false;

                // A trailer at index 0 is also rejected; its position bounds the line loop below.
                int iFileDirectoryTrailer = sFileDirectory.IndexOf("Bytes Free\r\n");
                if (iFileDirectoryTrailer <= 0)
                    return false;

                // Clearing happens only after both markers are found, so a malformed listing keeps
                // the previous entries.
                FileDirectory.Files.Clear();

                int iNewLinePos = 0, iNextNewLinePos;
                int iFileSizePos;
                int iFileEnumerated = 0;
                for (iFileEnumerated = 0; iFileEnumerated < iNumFilesEnumerated; ++iFileEnumerated)
                {
                    // Finds the CRLF ending the previous line; the next entry starts two
                    // characters later.
                    iFileDirectoryHeader = sFileDirectory.IndexOf("\r\n", iNewLinePos);
                    if (iFileDirectoryHeader < 0)
                        break;
                    if (iFileDirectoryHeader >= iFileDirectoryTrailer)
                        break;

                    iNewLinePos = iFileDirectoryHeader + 2;
                    iNextNewLinePos = sFileDirectory.IndexOf("\r\n", iNewLinePos);
                    if (iNextNewLinePos < 0)
                        break;
                    // An empty line, two CRLFs in a row, ends the scan.
                    if (iNewLinePos >= iNextNewLinePos)
                        break;

                    sFile = sFileDirectory.Substring(iNewLinePos, iNextNewLinePos - iNewLinePos);

                    iFileSizePos = sFile.IndexOf("Bytes Free");
                    if (iFileSizePos >= 0)
                    {
                        // A "Bytes Free" line with no number before it stops the scan without
                        // updating BytesFree.
                        if (iFileSizePos <= 0)
                            break;
                        sFile = sFile.Substring(0, iFileSizePos);
                        sFile = sFile.Trim();
                        // Convert.ToInt32 throws FormatException on non-numeric text, and nothing
                        // here catches it.
                        int iBytesFree = Convert.ToInt32(sFile);
                        FileDirectory.BytesFree = iBytesFree;
                        break;
                    }

                    sFile = sFile.Trim();
                    // Fixed columns after trimming: 8 characters of name, 4 of extension, then the
                    // size. For "LABEL   .LBL   1234" this yields LABEL.LBL with size 1234; a
                    // trimmed line shorter than 12 characters makes Substring throw.
                    sFileName = sFile.Substring(0, 8);
                    sFileName = sFileName.Trim();
                    sFileName += sFile.Substring(8, 4);
                    sFileName = sFileName.Trim();
                    sFile = sFile.Substring(12);
                    sFile = sFile.Trim();
                    iFileSize = Convert.ToInt32(sFile);

                    FileDirectory.AddFile(sFileName, iFileSize);
                }
                // Returns true even when the listing held no file entries.
                return true;
            }

            return false;

        }

        public bool UpdateFileDirectory()
        {
            bool bSuccess = false;
            if (false == CommHelper.CheckConnection())
                return false;

            // The private method does no open or close of its own beyond what SendAndReceive does,
            // so this wrapper supplies the check and the final close.
            bSuccess = UpdateFileDirectoryWithoutConnectClose();

            CommHelper.CloseConditional();
            return bSuccess;
        }

        public bool DeleteFile(string name)
        {
            return (Do("file.delete", name));
        }

        public bool RenameFile(string currentName, string newName)
        {
            // Both names go to file.rename as one space-separated argument, for example "A.LBL
            // B.LBL".
            string name = currentName + " " + newName;
            return (Do("file.rename", name));
        }

        public bool SetDisplayText(string text)
        {
            return (Set("display.text", text));
        }

        public bool GetDisplayText(ref string text)
        {
            return (Get("display.text", ref text));
        }

        public bool SaveFileToPrinter(string printerFileName, string pdaFileName)
        {
            if (false == CommHelper.CheckConnection())
                return false;

            // Each step runs only if the previous one succeeded; an empty header is skipped and
            // the file is still sent.
            bool bSuccess = true;

            // first transfer the header information that indicates the file name on the printer
            // and includes a 16 bit cyclic redundancy code to ensure a good transfer
            bSuccess = FileSave.CreateCrc16DownloadableHeader(pdaFileName, printerFileName);

            if (bSuccess && FileSave.crc16DownloadableHeader.Length > 0)
                bSuccess = Send(FileSave.crc16DownloadableHeader);

            // then transfer the file itself
            if (bSuccess)
                bSuccess = SendFile(pdaFileName);

            CommHelper.CloseConditional();
            return bSuccess;
        }

        public bool CopyFileFromPrinter(string printerFileName, int printerFileSize, string hostFileName)
        {
            // first turn the connection on
            if (false == CommHelper.CheckConnection())
                return false;

            // Asks the printer to emit the named file's contents over the connection.
            string cmd = "! U1 TYPE " + printerFileName + "\r\n";

            // The byte count comes from the caller, for example from FileDirectory, and exactly
            // that many bytes are read.
            int maxBytesToRead = printerFileSize;
            int readBuffSize = 1024;
            byte[] buffer = new byte[readBuffSize];
            int bytesRead = 0;
            int bytesToRead = 0;

            bool bSuccess = true;
            bSuccess = Send(cmd);
            if (false == bSuccess)
            {
                // Returns before the host file is created, without calling CloseConditional.
                return false;
            }

            // FileMode.Create overwrites any existing host file of that name.
            Stream fileStream = new FileStream(hostFileName, FileMode.Create);
            try
            {
                while (maxBytesToRead > 0)
                {
                    // Reads in chunks of at most 1024 bytes; a 2500-byte file is read as 1024,
                    // 1024 and 452.
                    if (readBuffSize < maxBytesToRead)
                        bytesToRead = readBuffSize;
                    else
                        bytesToRead = maxBytesToRead;

                    bytesRead = Receive(ref buffer, Comm.ReceiveType.variableLength, bytesToRead);
                    // Any short read aborts the copy and leaves a partial host file holding the
                    // chunks already written.
                    if ((bytesRead != bytesToRead) || (bytesRead > maxBytesToRead))
                    {
                        fileStream.Close();
                        CommHelper.CloseConditional();
                        return false;
                    }

                    // The count is reduced before writing, so the loop ends when exactly
                    // printerFileSize bytes have arrived; a size of zero writes an empty file.
                    maxBytesToRead -= bytesRead;
                    fileStream.Write(buffer, 0, bytesRead);
                }
            }
            catch
            {
                // the destination file is left truncated
                CommHelper.CloseConditional();
            	fileStream.Close();
	            return false;
            }

            CommHelper.CloseConditional();
            fileStream.Close();
            return true;
        }
        //
        // connection interface
        //
        
        public bool Send(byte[] byteData, int len)
        {
            if (false == CommHelper.CheckConnection())
                return false;

            bool bSuccess = true;

            // The Send overloads pass their arguments unchanged to the transport and return its
            // result.
            bSuccess = CommHelper._myComm.Send(byteData, len);
            
            CommHelper.CloseConditional();
            return bSuccess;
        }

        public bool Send(byte[] byteData, int offset, int len)
        {
            if (false == CommHelper.CheckConnection())
                return false;

            bool bSuccess = true;

            bSuccess = CommHelper._myComm.Send(byteData, offset, len);
            
            CommHelper.CloseConditional();
            return bSuccess;
        }

        public bool Send(string str)
        {
            if (false == CommHelper.CheckConnection())
                return false;

            bool bSuccess = true;

            bSuccess = CommHelper._myComm.Send(str);
            
            CommHelper.CloseConditional();
            return bSuccess;
        }

        public bool Send(Stream stream, int offset, int count)
        {
            if (false == CommHelper.CheckConnection())
                return false;

            bool bSuccess = true;

            bSuccess = CommHelper._myComm.Send(stream, offset, count);

            CommHelper.CloseConditional();
            return bSuccess;
        }

        public bool SendFile(string fileName)
        {
            if (false == CommHelper.CheckConnection())
                return false;

            bool bSuccess = true;

            // The transport's file check must pass before SendFile is attempted.
            bSuccess = CommHelper._myComm.CheckFileParam( fileName );

            if (bSuccess == true)
                bSuccess = CommHelper._myComm.SendFile(fileName);
            
            CommHelper.CloseConditional();
            return bSuccess;
        }

        public int Receive(ref byte[] byteArray, Comm.ReceiveType receiveType, int iMaxReceiveLength)
        {
            // A missing connection returns 0, the same value as receiving nothing.
            if (false == CommHelper.CheckConnection())
                return 0;

            int iRxLen = 0;

            iRxLen = CommHelper._myComm.Receive(ref byteArray, receiveType, iMaxReceiveLength);
            
            CommHelper.CloseConditional();
            return iRxLen;
        }

        public int SendAndReceive(string sSend, ref string sReceive, Comm.ReceiveType receiveType, int iMaxReceiveLength)
        {
            if (false == CommHelper.CheckConnection())
                return 0;

            int iRxLen = 0;

            iRxLen = CommHelper._myComm.SendAndReceive(sSend, ref sReceive, receiveType, iMaxReceiveLength);
            
            CommHelper.CloseConditional();
            return iRxLen;
        }

        public int SendAndReceive(byte[] bySend, int bySendLength, ref byte[] byReceive, Comm.ReceiveType receiveType, int iMaxReceiveLength)
        {
            if (false == CommHelper.CheckConnection())
                return 0;

            int iRxLen = 0;

            iRxLen = CommHelper._myComm.SendAndReceive(bySend, bySendLength, ref byReceive, receiveType, iMaxReceiveLength);

            CommHelper.CloseConditional();
            return iRxLen;
        }

        public void SetFeedBack(ref ListBox lstBoxFeedBack)
        {
            // No connection check or close here; the call does nothing if no transport exists yet.
            if (CommHelper._myComm != null)
                CommHelper._myComm.SetFeedBack(ref lstBoxFeedBack);
        }

        public void SetFeedBack(ref string sFeedBack)
        {
            if (CommHelper._myComm != null)
                CommHelper._myComm.SetFeedBack(ref sFeedBack);
        }
    }

}

namespace Zebra.Communication
{
    /// <summary>
    /// Timeouts are in milliseconds; 6101 is the default printer TCP port.
    /// </summary>
    internal enum TcpConstants
    {
        DefaultPrinterTcpPort = 6101,
        MaxTcpPortNumber = 65535,
        DefaultConnectTimeout = 30000, // milliseconds
        DefaultReceiveTimeout = 30000, // milliseconds
        DefaultReceiveIntercharacterTimeout = 1000, // milliseconds
        DefaultSendTimeout = 30000, // milliseconds
    }


    internal interface ICommunication
    {
        /// <summary>
        /// The two strings are either an IP address and TCP port or a serial port and baud rate,
        /// matching the parameter names.
        /// </summary>
        bool Connect(string sIpAddressOrCommPort, string sTcpPortOrBaudRate);
        void Close();

        bool Send(string str);
        bool Send(byte[] byStr, int len);
        bool Send(byte[] byStr, int offset, int len);
        bool Send(System.IO.Stream stream, int offset, int len);

        int Receive(ref string str, Comm.ReceiveType receiveType, int iReceiveMaxLength);
        int Receive(ref byte[] byStr, Comm.ReceiveType receiveType, int iMaxReceiveLength);

        bool SendFile(string sFileName);

        int SendAndReceive(string sSend, ref string sReceive, Comm.ReceiveType receiveType, int iMaxReceiveLength);
        int SendAndReceive(byte[] bySend, int bySendLength, ref byte[] byReceive, Comm.ReceiveType receiveType, int iMaxReceiveLength);

        void SetFeedBack(ref ListBox lstBoxFeedBack);
        void SetFeedBack(ref string sFeedBack);

        bool CheckFileParam(string fileName);
        /// <summary>
        /// Timeout properties are ints, in the same units as the TcpConstants defaults.
        /// </summary>
        int ReceiveTimeout { get; set; }
        int SendTimeout { get; set; }
        bool IsConnected { get; }
    }

}


namespace Zebra.Printing
{
    /// <summary>
    /// Enum values equal the rotation in degrees.
    /// </summary>
    public enum CpclBarcodeOrientation
    {
        _0_Degrees = 0,
        _90_Degrees = 90,
    }

    public enum CpclTextOrientation
    {
        _0_Degrees = 0,
        _90_Degrees = 90,
        _180_Degrees = 180,
        _270_Degrees = 270,
    }

    public enum CpclTextConcatOrientation
    {
        _0_Degrees = 0,
        _90_Degrees = 90,
    }

    public enum CpclScaleToFitTextOrientation
    {
        _0_Degrees = 0,
        _90_Degrees = 90,
    }

    public enum CpclGraphicsType
    {
        /// <summary>
        /// Values 0 and 1 select expanded or compressed graphics data.
        /// </summary>
        Expanded = 0,
        Compressed = 1,
    }

    public enum CpclGraphicsOrientation
    {
        _0_Degrees = 0,
        _90_Degrees = 90,
    }

    public enum CpclDrawingType
    {
        /// <summary>
        /// Drawing kinds are numbered 0 to 2 and do not overlap the fill pattern codes below.
        /// </summary>
        Box = 0,
        Line = 1,
        InverseLine = 2,
    }

    public enum CpclDrawingPattern
    {
        /// <summary>
        /// Pattern codes run from 100 to 106.
        /// </summary>
        FilledSolid = 100,
        HorizontalLines = 101,
        VerticalLines = 102,
        RightRisingDiagonalLines = 103,
        LeftRisingDiagonalLines = 104,
        Squares = 105,
        CrossHatch = 106,
    }

    //
    // CPCL country code page selections
    //
    
     public enum CpclCountryCodePageSelections
    {
        /// <summary>
        /// Code page selections are numbered 0 to 14.
        /// </summary>
        USA         = 0,
        GERMANY     = 1,
        FRANCE      = 2,
        SWEDEN      = 3,
        SPAIN       = 4,
        NORWAY      = 5,
        ITALY       = 6,
        CP850       = 7,
        UK          = 8,
        LATIN9      = 9,
        CP874       = 10,
        CHINA       = 11,
        KOREA       = 12,
        BIG5        = 13,
        JAPAN_S     = 14,
    }

    //
    // CPCL Paces
    //
    public enum CpclPaceSelections
    {
        /// <summary>
        /// Pace modes are numbered 0 to 2.
        /// </summary>
        NoPace = 0,
        ManualPace = 1,
        AutoPace = 2,
    }

    //
    // CPCL on feed selections
    //
    public enum CpclOnFeedSelections
    {
        /// <summary>
        /// Feed responses are numbered 0 to 2.
        /// </summary>
        Feed = 0,
        Ignore = 1,
        Reprint = 2,
    }

}
