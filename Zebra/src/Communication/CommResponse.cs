/*
 * Collects progress and error messages for a printer communication session and writes each one to
 * a WinForms list box, a string buffer, or both, depending on which SetFeedBack overload was
 * called. Numbered steps share one counter. A group of flags lets the Sending, Receiving and
 * closing messages appear once per connection. ResponseConnectInit must run at the start of each
 * connection to clear those flags. ReponseCloseMessages then ends the connection with Done, or
 * with an error if a send or receive failure was recorded. The class also checks that a file
 * exists and reduces a path to its file name.
 */
using System.Windows.Forms;

namespace Zebra.Communication
{
   internal class CommResponse
    {
        /// <summary>
        /// List box that receives each feedback line. It stays null until SetFeedBack(ref ListBox)
        /// is called, and every writer below checks it, so the class also works without a form.
        /// </summary>
        private ListBox lstBoxResponse;
        /// <summary>
        /// Text copy of the feedback. While it is null nothing is appended; once it holds an empty
        /// string, each line is added with a CRLF ending.
        /// </summary>
        private string sResponse;
        private int _iResponseCount;

        /// <summary>
        /// Once-per-connection guards. The three FeedBackDone flags stop the Receiving, Sending and
        /// closing lines from being written twice. The two error flags decide whether closing
        /// reports Done or Error. ResponseConnectInit clears all of them.
        /// </summary>
        internal bool bReceiveFeedBackDone = false;
        internal bool bSendFeedBackDone = false;
        internal bool bCloseFeedBackDone = false;
        internal bool bSendError = false;
        internal bool bReceiveError = false;
        /// <summary>
        /// Set by the first ResponseInit call. Nothing in this class clears it, so later calls
        /// leave the list and the counter as they are.
        /// </summary>
        internal bool bInitializationDone = false;

        /// <summary>
        /// Attaches a list box and empties it. The control is held by reference, so later lines
        /// appear on the caller's form.
        /// </summary>
        public void SetFeedBack (ref ListBox lstBoxFeedBack)
        {
            lstBoxResponse = lstBoxFeedBack;
            lstBoxResponse.Items.Clear();
        }

        public void SetFeedBack (ref string sFeedBack)
        {
            // clear string object:
            sResponse = sFeedBack;
            // Leaves the field as an empty, non-null string, which turns on text collection in the
            // writers below.
            sResponse = "";
        }

        internal void ResponseInit()
        {
            if (!bInitializationDone)
            {
                bInitializationDone = true;
                // Numbering restarts, so the next numbered line is shown as 1).
                _iResponseCount = 0;

                if (lstBoxResponse != null)
                    {
                        lstBoxResponse.Items.Clear();
                        // Green marks a normal run; ResponseFlagError switches the same list to
                        // red.
                        lstBoxResponse.ForeColor = System.Drawing.Color.DarkGreen;
                        ResponseUpdate();
                    }

                if (sResponse != null)
                    {
                    sResponse = "";
                }
            }
        }

        internal void ResponseAddNewLine(string s, bool numbered)
        {
            string sPrefix="";

            if (numbered)
            {
                _iResponseCount++;
                sPrefix = _iResponseCount + ") ";
            }

            if (lstBoxResponse != null)
            {
                try
                {
                    lstBoxResponse.Items.Add(sPrefix + s);
                    // Selecting the newest item scrolls the list so the latest message stays
                    // visible. Any exception from the control is swallowed, so feedback cannot
                    // break a send or receive.
                    lstBoxResponse.SelectedIndex = (lstBoxResponse.Items.Count - 1);
                }
                catch{}
            }

            if (sResponse != null)
            {
                sResponse += (sPrefix + s + "\r\n");
            }
        }

        internal void ResponseFlagError()
        {
            if (lstBoxResponse != null)
            {
                lstBoxResponse.ForeColor = System.Drawing.Color.Red;
            }

            if (sResponse != null)
            {
                sResponse += "  ** Warning **\r\n";
            }
        }

        internal void ResponseUpdate()
        {
            if (lstBoxResponse != null)
            {
                // Repaints at once, so messages show even while the calling thread is busy in a
                // connect, send or receive.
                lstBoxResponse.Update();
            }
        }

        internal void ResponseSendError()
        {
           // Records that a send failed. The flag stays set until ResponseConnectInit and makes
           // ReponseCloseMessages report an error.
           if (!bSendError)
            {
                bSendError = true;
               }
        }

        internal void ResponseReceiveError()
        {
            if (!bReceiveError)
            {
                bReceiveError = true;
            }
        }

        internal void ReponseCloseMessages()
        {
            // Only the first call after ResponseConnectInit writes a closing line. It is Done when
            // neither error flag is set; otherwise the list turns red and an error line follows.
            if (!bCloseFeedBackDone)
            {
                bCloseFeedBackDone = true;

                if (!bSendError && !bReceiveError)
                    {
                    ResponseAddNewLine("Done.", false);
                    }
                else
                    {
                    ResponseFlagError();
                    ResponseAddNewLine("Error. Please check comm / printer settings.", false);
                    }
                ResponseUpdate();
            }
        }
        
        internal void ResponseSendingMessage()
        {
        if (!bSendFeedBackDone)
            {
            ResponseAddNewLine("Sending...", true);
            bSendFeedBackDone = true;
            ResponseUpdate();
            }
        }

        internal void ResponseSendingMessage(string s)
        {
            if (!bSendFeedBackDone)
                {
                ResponseAddNewLine(s, true);
                bSendFeedBackDone = true;
                ResponseUpdate();
                }
        }

        internal void ResponseRecevingMessage()
        {
            if (!bReceiveFeedBackDone)
                {
                ResponseAddNewLine("Receiving...", true);
                bReceiveFeedBackDone = true;
                ResponseUpdate();
                }
        }

        internal void ResponseConnectInit()
        {
            // Called at the start of each Connect, so the Sending, Receiving and closing messages
            // and the error state apply to the new connection only.
            bReceiveFeedBackDone = false;
            bSendFeedBackDone = false;
            bCloseFeedBackDone = false;
            bSendFeedBackDone = false;
            bSendError = false;
            bReceiveError = false;

        }
	
        internal bool CheckFile(string s)
        {
            // An empty path fails without touching the file system. A path FileInfo rejects throws
            // and is caught, so it also returns false.
            if (s.Length == 0)
                return false;

            try
            {
                System.IO.FileInfo fi = new System.IO.FileInfo(s);
                if (!fi.Exists)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public bool CheckFileParam(string s)
        {
            bool bFileExist = CheckFile(s);

            if (!bFileExist)
            {
                // Both lines are unnumbered, so the error does not advance the step counter.
                ResponseAddNewLine("Error, File: " + s, false);
                ResponseAddNewLine("Please enter a valid file path/name.", false);
                return false;
            }
            else
                return true;
        }

        internal string ExtractFileName(string sFilePathAndName)
        {
            try
            {
                int i = -1;
                // Only a backslash counts as a separator: labels\a.prn gives a.prn, and a name
                // with no backslash comes back whole. A null argument gives an empty string
                // through the catch.
                i = sFilePathAndName.LastIndexOf('\\');
                if (i == -1)
                    i = 0;
                else
                    i += 1;

                return sFilePathAndName.Substring(i);
            }
            catch
            { 
                return "";
            }
        }

	
}


}
