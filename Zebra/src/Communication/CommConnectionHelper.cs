using System.Windows.Forms;

namespace Zebra.Communication
{
    /// <summary>
    /// Purpose is to encapsulate the logic of maintaining an existing connection
    /// for methods that need to open a connection if the caller hadn't and close
    /// the connection at the end of the method.
    /// </summary>
    public class CommConnectionHelper : object
    {
        /// <summary>
        /// Connection borrowed or created by ConnectConditional; a null value makes every other
        /// method return without doing anything.
        /// </summary>
        internal Comm _myComm;
        internal bool _hadConnection;
        internal bool _connectionAttempted;

        /// <summary>
        /// Remembers whether a connection already existed, so that CloseConditional closes only a
        /// connection this helper opened itself.
        /// </summary>
        internal void SetUpConnection()
        {
            if (null == _myComm) { return; }
            if (_myComm.IsConnected)
            { _hadConnection = true; }
            if (false == _myComm.IsConnected)
            {
                _hadConnection = false;
                _connectionAttempted = true;
                // When the parameters fail the check no connect is tried; the later Send then
                // fails and reports the error.
                if (_myComm.CheckConnectionParams())
                { _myComm.Connect(); }
                // otherwise, we will generate errors after this in the Send() method
            }
        }

        internal void ConnectConditional(Comm comm)
        {
            _myComm = comm;
            SetUpConnection();
        }

        internal void ConnectConditional(Comm comm, ref ListBox lstStatus)
        {
            _myComm = comm;
            _myComm.SetFeedBack(ref lstStatus);
            SetUpConnection();
        }

        internal void ConnectConditional(CommConfig commConfig)
        {
            // A new Comm is created from the config, so any connection held by another Comm is
            // never reused and _hadConnection starts out false.
            _myComm = new Comm(commConfig);
            SetUpConnection();
        }

        internal void ConnectConditional(CommConfig commConfig, ref ListBox lstStatus)
        {
            _myComm = new Comm(commConfig);
            _myComm.SetFeedBack(ref lstStatus);
            SetUpConnection();
        }

        internal bool CheckConnection()
        {
            if (null == _myComm) { return false; }

            // Connects again only if no attempt has been made yet, so a connection that already
            // failed is not retried on every call.
            if (false == _myComm.IsConnected
                && false == _connectionAttempted) // could have failed to connect before
            { SetUpConnection(); }
            return _myComm.IsConnected;
        }

        internal void CloseConditional()
        {
            if (null == _myComm) { return; }
            // A connection that existed before SetUpConnection is left open for its owner.
            if (_myComm.IsConnected && _hadConnection == false)
            { _myComm.Close(); }
        }
    }
}
