/*
 * Drives a printer's magnetic card reader. MagCard holds three Track objects and builds a reader
 * command from their Enabled flags, the echo flag and the reader timeout. Read sends that command
 * through a Comm object and splits the reply into track texts. Track only holds an enable flag and
 * the text last read. Settings come from the MagCard that calls Read, while results are written
 * into the MagCard passed by reference, which may be the same object.
 */
using System;

namespace Zebra.Printing
{
    public class Track
    {
        public bool Enabled;

        /// <summary>
        /// Starts as an empty string, but the setter accepts null, so Text is non-null only until
        /// someone assigns it.
        /// </summary>
        public String Text
        {
            get { return _Text; }
            set { _Text = value; }
        }
        private String _Text = "";

        public Track()
        {
            _Text = "";
        }

        public void Clear ()
        {
            _Text = "";
        }

    }


    public class MagCard
    {
        public bool EchoPrint;
        public CpclPrinterTimer Reader;
        public Track Track1;
        public Track Track2;
        public Track Track3;

        private string _Command = "";
        /// <summary>
        /// Rebuilt on every read from the current settings. For example, EchoPrint false with
        /// tracks 1 and 2 enabled gives "! U1 MCR " + Reader.Timeout125MS + " T1 T2" and a CRLF.
        /// Reader and all three tracks must be non-null.
        /// </summary>
        internal String Command
        {
            get
            {
                _Command = "";
                _Command = "! U1 MCR " + Reader.Timeout125MS;
                if (EchoPrint)
                {
                    _Command += " ECHO";
                }
                if (Track1.Enabled)
                {
                    _Command += " T1";
                }
                if (Track2.Enabled)
                {
                    _Command += " T2";
                }
                if (Track3.Enabled)
                {
                    _Command += " T3";
                }
                _Command += "\r\n";
                return _Command;
            }
        }

        private string _sPrefix = "T";
        public String sPrefix
        {
            get { return _sPrefix; }
            set { _sPrefix = value; }
        }

        private string _sPostfix = "\r\n";
        public String sPostfix
        {
            get { return _sPostfix; }
            set { _sPostfix = value; }
        }

        /// <summary>
        /// By default tracks 1 and 2 are read and track 3 is not, with a 10000 ms reader timeout.
        /// </summary>
        public MagCard()
        {
            Track1 = new Track();
            Track2 = new Track();
            Track3 = new Track();
            Reader = new CpclPrinterTimer();

            Track1.Enabled = true;
            Track2.Enabled = true;
            Track3.Enabled = false;
            Reader.TimeoutMS = 10000;
            _Command = "";

        }

        public void ClearTracks()
        {
            Track1.Clear();
            Track2.Clear();
            Track3.Clear();
        }
        /// <summary>
        /// The tracks of mc are blanked first, so a failed read leaves them empty or only partly
        /// filled. A timeout of zero or less is replaced with 1000 ms before it is copied to the
        /// connection's ReceiveTimeout. A zero return from SendAndReceive counts as no reply.
        /// </summary>
        internal bool Read(Zebra.Communication.Comm cComm, ref MagCard mc)
        {
            mc.Track1.Text = "";
            mc.Track2.Text = "";
            mc.Track3.Text = "";
            String res = "";
            if (Reader.TimeoutMS <= 0)
            {
                Reader.TimeoutMS = 1000;
            }
            cComm.ReceiveTimeout = Reader.TimeoutMS;

            if (cComm.SendAndReceive(Command, ref res, Zebra.Communication.Comm.ReceiveType.variableLength, 1024) == 0)
            {
                return false;
            }
            // An exception while slicing the reply returns false, but tracks parsed before it keep
            // their text.
            try
            {
                // Each track starts at prefix + track number + colon and runs to the next postfix
                // after it. With the defaults, the reply "T1:ABC" CRLF "T2:123" CRLF gives Track1
                // "ABC" (start 0, end 6, Substring(3, 3)) and Track2 "123". Track3 is empty
                // because "T3:" is absent.
                int startindex, endindex;
                String data = sPrefix + "1:";
                startindex = res.IndexOf(data);
                endindex = -1;
                if (startindex != -1)
                {
                    // Searching from startindex stops an earlier postfix, such as the end of
                    // another track's line, from being taken as this track's end.
                    endindex = res.IndexOf(sPostfix, startindex);
                }
                if (startindex != -1 && endindex != -1)
                {
                    mc.Track1.Text = res.Substring(startindex + data.Length, endindex - startindex - data.Length);
                }
                else
                {
                    mc.Track1.Text = "";
                }

                data = sPrefix + "2:";
                startindex = res.IndexOf(data);
                endindex = -1;
                if (startindex != -1)
                {
                    endindex = res.IndexOf(sPostfix, startindex);
                }
                if (startindex != -1 && endindex != -1)
                {
                    mc.Track2.Text = res.Substring(startindex + data.Length, endindex - startindex - data.Length);
                }
                else
                {
                    mc.Track2.Text = "";
                }

                data = sPrefix + "3:";
                startindex = res.IndexOf(data);
                endindex = -1;
                if (startindex != -1)
                {
                    endindex = res.IndexOf(sPostfix, startindex);
                }
                if (startindex != -1 && endindex != -1)
                {
                    mc.Track3.Text = res.Substring(startindex + data.Length, endindex - startindex - data.Length);
                }
                else
                {
                    mc.Track3.Text = "";
                }
                return true;
            }
            catch
            {
                return false;
            }

        }
    }
    
}
