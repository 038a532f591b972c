/*
 * Runs a background polling thread that probes for a LAC server and a PTS server through two
 * detection helpers, keeping ServerStatus as a state machine over OFFLINE, LAC and PTS. On each
 * pass, ToCheck decides from lockout mode, a forced-detection flag and the per-status refresh
 * interval whether to probe. If so, the branch for the current status probes, counts consecutive
 * failures before giving up a connection, clears both LogOnManager connection ids on transitions
 * and raises ServerDetectedChanged. Nothing polls until Start runs, directly or through
 * DetectServer, and the application's Closing event stops the thread.
 */
using System;
using System.Threading;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Headless control to automatically detect the timesheet server and notify changes to the application
    /// </summary>
    public class ServerDetector
    {
        /// <summary>
        /// Static, so every ServerDetector instance shares this lock. It keeps a detection pass and
        /// a ResetConnection call from interleaving their changes to status, counters and
        /// connection ids.
        /// </summary>
        private static object _pollLock = new Object();
        private Application _application;
        private readonly ServerDetectionHelperForLAC _serverDetectionHelperForLAC;
        private readonly ServerDetectionHelperForLTS _serverDetectionHelperForLTS;
        private int _pollingInMs = 1000;
        private ServerStatus _serverStatus;
        private bool _serverDetected;
        /// <summary>
        /// Starts at MinValue, so the first ToCheck sees a very large elapsed time and probes at
        /// once.
        /// </summary>
        private DateTime _checkedTime = DateTime.MinValue;
        private Thread _detectionThread;
        private bool _hasPortability;
        /// <summary>
        /// Set by DetectServer and cleared by the next ToCheck read, which makes that one pass
        /// probe regardless of elapsed time.
        /// </summary>
        private bool _forcedDetection = false;
        /// <summary>
        /// While true, the LAC and PTS branches do not drop a reachable server whose connection id
        /// is zero or negative. The loop clears this flag on every OFFLINE pass and whenever it
        /// drops or switches a connection.
        /// </summary>
        private bool _loggingIn = false;
        /// <summary>
        /// Connection Health Check counter, to prevent unnecessary Logoff and to automatically find working connection
        /// </summary>
        private int _ltsDisconnectionCount = 0;
        private int _lacDisconnectionCount = 0;

        public event EventHandler ServerDetectedChanged;

        #region Properties

        public bool IsLoggingIn
        {
            get { return _loggingIn; }
            set { _loggingIn = value; }
        }

        public bool HasPortability
        {
            get { return _hasPortability; }
            set { _hasPortability = value; }
        }
        /// <summary>
        /// The setter raises ServerDetectedChanged on every assignment, even when the value does
        /// not change.
        /// </summary>
        public bool ServerDetected
        {
            get { return _serverDetected; }
            set
            {
                _serverDetected = value;
                this.OnServerDetectedChanged();
            }
        }

        /// <summary>
        /// ServerDetected is assigned before _serverStatus, so handlers of the event raised there
        /// still read the previous ServerStatus. Any status other than OFFLINE counts as detected.
        /// </summary>
        public ServerStatus ServerStatus
        {
            get { return _serverStatus; }
            set 
            {
                ServerDetected = value != ServerStatus.OFFLINE;
                _serverStatus = value;
            }
        }

        /// <summary>
        /// This getter has side effects. It consumes _forcedDetection, and in lockout mode it
        /// forces OFFLINE, clears both ids and reports the lockout on every call. Any exception is
        /// logged and yields false, so that pass does not probe.
        /// </summary>
        private bool ToCheck
        {
            get
            {
                bool toCheck = false;
                try
                {
                    if (_application.TimesheetClientLockOutMode)
                    {
                        toCheck = false;
                        if (this.ServerStatus != ServerStatus.OFFLINE)
                        {
                            this.ServerStatus = ServerStatus.OFFLINE;
                            this.ResetId();
                            this.ResetLtsId();
                            this.OnServerDetectedChanged();
                        }
                        _application.ReportStatus("Timesheet client is in Lockout Mode");
                    }
                    else
                    {
                        if (_forcedDetection)
                        {
                            toCheck = true;
                            _forcedDetection = false;
                        }
                        else
                        {
                            DateTime timeNow = DateTime.Now;
                            // When the clock reads at or before the last check, for example after
                            // it was set back, the else branch probes immediately.
                            if (timeNow > _checkedTime)
                            {
                                long millisecondsDifference = Convert.ToInt64(timeNow.Subtract(_checkedTime).TotalMilliseconds);
                                switch (_serverStatus)
                                {
                                    case ServerStatus.OFFLINE:
                                        // Read on every call. When the key is absent,
                                        // Convert.ToInt32 of a null string gives 0, so any
                                        // positive elapsed time triggers a probe.
                                        int LacDetectionRefreshDuration = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["LacDetectionRefreshDurationInMs"]);
                                        toCheck = (millisecondsDifference > LacDetectionRefreshDuration);
                                        break;
                                    case ServerStatus.LAC:
                                        // Example: with a 5000 ms interval and a check stamped at
                                        // 10:00:00, at 10:00:04 the difference is 4000 and no
                                        // probe runs; at 10:00:06 it is 6000 and one does.
                                        toCheck = (millisecondsDifference > _serverDetectionHelperForLAC.RefreshDurationInMs);
                                        break;
                                    case ServerStatus.PTS:
                                        toCheck = (millisecondsDifference > _serverDetectionHelperForLTS.RefreshDurationInMs);
                                        break;
                                    default:
                                        toCheck = false;
                                        break;
                                }
                            }
                            else
                                toCheck = true;
                        }
                    }
                }
                catch (Exception err)
                {
                    LogHelper.LogError("Unable to check the last server detection time", err);
                }
                return toCheck;
            }
        }

        public bool LtsServerDetected
        {
            get
            {
                return (_serverStatus == ServerStatus.PTS);
            }
        }

        public bool IsLacServerDetected
        {
            get
            {
                return (_serverStatus == ServerStatus.LAC);
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Subscribes to the application's Closing event so the polling thread is stopped on
        /// shutdown. Both detection helpers are created once and reused by every probe.
        /// </summary>
        public ServerDetector(Application application)
        {
            _application = application;
            _application.Closing += delegate(object sender, EventArgs e) { this.OnClosing(); } ;

            _serverDetectionHelperForLAC = new ServerDetectionHelperForLAC(_application);
            _serverDetectionHelperForLTS = new ServerDetectionHelperForLTS(_application);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Stops any existing thread before creating a new one, so this instance holds at most one
        /// thread reference.
        /// </summary>
        public void Start()
        {
            _ltsDisconnectionCount = 0; // Restart thread always require to reset the LTS health check counter.
            this.Stop();
            _detectionThread = new Thread(this.PerformServerDetection);
            _detectionThread.Start();
        }

        /// <summary>
        /// Resets only the PTS failure counter; _lacDisconnectionCount keeps its value across Stop
        /// and Start.
        /// </summary>
        public void Stop()
        {
            _ltsDisconnectionCount = 0; // Stop always require to reset the LTS health check counter.

            if (_detectionThread != null)
            {
                // Any live thread is aborted, including one that is sleeping in the poll wait.
                // Its reference is then dropped.
                if (_detectionThread.IsAlive)
                {
                    try
                    {
                        _detectionThread.Abort();
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        // intentionally left empty :
                        // even if the thread couldn't be aborted, it would restart by itself the next loop... in the worst case
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogError("Unable to stop the server detection thread.", ex);
                    }
                }
                _detectionThread = null; // we should always reference to the thread object as null, because a new thread will be created if it doesn't exist.
            }
        }

        /// <summary>
        /// If a thread exists, this only raises the flag and the probe happens on that thread's
        /// next pass. Otherwise Start creates a thread whose first pass sees the flag.
        /// </summary>
        public void DetectServer()
        {
            try
            {
                _forcedDetection = true;
                if (_detectionThread == null)
                {
                    this.Start();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogError("Error occurs when forcing the server detection.", ex);
            }
        }

        #endregion

        #region Private Methods

        private void OnClosing()
        {
            _application.UpdateClosingScreenProgressBar(35, "Closing. Disconnecting from Server.....");
            this.Stop();
        }

        private void OnServerDetectedChanged()
        {
            if (ServerDetectedChanged != null)
            {
                ServerDetectedChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Never returns on its own; it ends only when Stop aborts the thread. The lock covers
        /// ToCheck, every probe and the _checkedTime stamp.
        /// </summary>
        private void PerformServerDetection()
        {
            while (true)
            {
                ServerStatus originalStatus;
                lock (_pollLock)
                {
                    if (this.ToCheck)
                    {
                        originalStatus = this.ServerStatus;

                        #region Server Status == OFFLINE
                        if (this.ServerStatus == ServerStatus.OFFLINE)
                        {
                            // An OFFLINE pass wipes both failure counters and the logging-in flag,
                            // so counts from an earlier connection never carry over.
                            _ltsDisconnectionCount = 0;
                            _lacDisconnectionCount = 0;
                            _loggingIn = false;
                            // LAC is probed first and wins when both servers answer; PTS is probed
                            // only if LAC fails. Either success clears both ids before the new
                            // status is set.
                            if (IsLacServerConnected())
                            {
                                this.ResetId();
                                this.ResetLtsId();

                                this.ServerStatus = ServerStatus.LAC;
                                this.OnServerDetectedChanged();
                            }
                            else if (IsLtsServerConnected())
                            {
                                this.ResetId();
                                this.ResetLtsId();

                                this.ServerStatus = ServerStatus.PTS;
                                this.OnServerDetectedChanged();
                            }
                            if(originalStatus != this.ServerStatus)
                            {
                                if(this.ServerStatus == ServerStatus.OFFLINE)
                                {
                                    this.ResetId();                                                                                                        
                                    this.ResetLtsId();    
                                }
                                     
                            }
                            
                        }
                        #endregion

                        #region Server Status == LAC
                        else if (this.ServerStatus == ServerStatus.LAC)
                        {
                            _ltsDisconnectionCount = 0;
                            if (!IsLacServerConnected())
                            {
                                // The counter goes 0 to 5 over the first five failures. The sixth
                                // consecutive failure reaches this branch, clears the ids and
                                // falls back to PTS or OFFLINE. A single success in between resets
                                // the counter to 0.
                                if (_lacDisconnectionCount >= 5)
                                {
                                    _lacDisconnectionCount = 0;
                                    this.ResetId();
                                    this.ResetLtsId();
                                    _loggingIn = false; // make sure auto login reflect the condition

                                    // PTS is tried only after LAC has been given up. If PTS also
                                    // fails, the status becomes OFFLINE through the setter, which
                                    // raises the event via ServerDetected.
                                    if (IsLtsServerConnected())
                                    {
                                        this.ServerStatus = ServerStatus.PTS;
                                        this.OnServerDetectedChanged();
                                    }
                                    else
                                    {
                                        this.ServerStatus = ServerStatus.OFFLINE;
                                    }
                                }
                                else
                                {
                                    _lacDisconnectionCount++;
                                }
                            }
                            else
                            {
                                _lacDisconnectionCount = 0;
                                // LAC is reachable but there is no connection id and no log-on in
                                // progress, so the detector drops to OFFLINE. The next due pass
                                // re-runs full detection from the OFFLINE branch.
                                if (!_loggingIn && _application.LogOnManager.ConnectionId <= 0)
                                {
                                    this.ServerStatus = ServerStatus.OFFLINE;
                                    _lacDisconnectionCount = 0;
                                    _ltsDisconnectionCount = 0;
                                    this.ResetId();
                                    this.ResetLtsId();
                                    this.OnServerDetectedChanged();
                                }
                            }
                        }
                        #endregion

                        #region Server Status == PTS
                        else if (this.ServerStatus == ServerStatus.PTS)
                        {
                            _lacDisconnectionCount = 0;
                            // In PTS state, LAC is still probed first on every pass, and finding
                            // it switches to LAC at once.
                            if (!IsLacServerConnected())
                            {
                                if (!IsLtsServerConnected())
                                {
                                    // Failures take the counter from 0 to 1 to 2, and the third
                                    // consecutive PTS failure, with LAC also down, goes OFFLINE. A
                                    // reachable PTS resets the counter.
                                    if (_ltsDisconnectionCount >= 2)
                                    {
                                        this.ResetId();
                                        this.ResetLtsId();
                                        _loggingIn = false; // make sure auto login reflect the condition

                                        this.ResetId();
                                        this.ResetLtsId();
                                        this.ServerStatus = ServerStatus.OFFLINE;
                                        this.OnServerDetectedChanged();
                                    }
                                    else
                                    {
                                        _ltsDisconnectionCount++;
                                    }
                                }
                                else
                                {
                                    _ltsDisconnectionCount = 0;
                                    // Same rule as in the LAC branch, checked against
                                    // LtsConnectionId.
                                    if (!_loggingIn && _application.LogOnManager.LtsConnectionId <= 0)
                                    {
                                        this.ServerStatus = ServerStatus.OFFLINE;

                                        this.ResetId();
                                        this.ResetLtsId();
                                        _lacDisconnectionCount = 0;
                                        _ltsDisconnectionCount = 0;
                                        this.OnServerDetectedChanged();
                                    }
                                }
                            }
                            else
                            {
                                _ltsDisconnectionCount = 0;
                                this.ResetId();
                                this.ResetLtsId();
                                _loggingIn = false; // make sure auto login reflect the condition
                                this.ServerStatus = ServerStatus.LAC;
                                this.OnServerDetectedChanged();
                            }
                        }
                        #endregion

                        // Stamped only after a pass that probed and after the probes finish, so
                        // the refresh interval counts from the end of the last check.
                        _checkedTime = DateTime.Now;
                    }
                }

                // check if there's a previous failure during connection health check
                // if so, do a retry by the soonest possible thread wake to perform the check

                // LAC disconnection count should be handle via normal thread loop.
                if (_lacDisconnectionCount <= 0)
                {
                    // The thread sleeps only when both failure counters are zero or below. With a
                    // pending failure it loops again at once, and ToCheck alone decides when the
                    // next probe runs.
                    if (_ltsDisconnectionCount <= 0)
                        Thread.Sleep(_pollingInMs);
                }
            }
        }

        /// <summary>
        /// Drops both connection ids and marks the client offline, then forces a new detection. It
        /// sets the fields directly, and clears ServerDetected here as well.
        /// </summary>
        public void ResetConnection()
        {
            // this function is to reset the connection as if timesheet server become offline which resetting the connection when it's required.
            lock (_pollLock)
            {
                this.ResetId();
                this.ResetLtsId();
                // Assigns the fields directly instead of using the ServerStatus setter, so the
                // event is raised once, by the explicit call that follows.
                _serverStatus = ServerStatus.OFFLINE;
                _serverDetected = false;
                this.OnServerDetectedChanged();
                // Runs while still holding the lock. It sets the forced flag and, if no thread
                // exists, starts one whose first pass waits for this lock.
                this.DetectServer();
            }
        }

        /// <summary>
        /// Assigns -1 only when the id differs, so the LogOnManager setter is not invoked for an id
        /// that is already cleared.
        /// </summary>
        private void ResetId()
        {
            LogOnManager logOnManager = _application.LogOnManager;
            if (logOnManager.ConnectionId != -1)
            {
                logOnManager.ConnectionId = -1;
            }
        }

        private void ResetLtsId()
        {
            LogOnManager logOnManager = _application.LogOnManager;
            if (logOnManager.LtsConnectionId != -1)
            {
                logOnManager.LtsConnectionId = -1;
            }
        }

        /// <summary>
        /// Any exception from the probe is logged and counts as not connected, which feeds the
        /// failure counters.
        /// </summary>
        private bool IsLacServerConnected()
        {
            try
            {
                _serverDetectionHelperForLAC.DetectServer();
                return _serverDetectionHelperForLAC.HasDetected;
            }
            catch (Exception err)
            {
                LogHelper.LogError("Error occurs in detecting LAC server.", err);
                return false;
            }
        }

        /// <summary>
        /// PTS counts as connected only when the helper both detects the server and reports
        /// portability. HasPortability is copied on every probe that returns normally, even when
        /// detection fails.
        /// </summary>
        private bool IsLtsServerConnected()
        {
            try
            {
                _serverDetectionHelperForLTS.DetectServer();
                bool lts = _serverDetectionHelperForLTS.HasDetected;
                this.HasPortability = _serverDetectionHelperForLTS.HasPortability;
                return lts && this.HasPortability;
            }
            catch (Exception err)
            {
                LogHelper.LogError("Error occurs in detecting PTS server.", err);
                return false;
            }
        }

        #endregion
    }
}
