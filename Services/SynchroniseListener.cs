/*
 * Keeps one firm's registration with the online timesheet server alive and turns its long-poll
 * answers into SynchroniseNowEvent. Start registers first and starts the PollLoop thread only when
 * the server accepts. Renew registers again the same way, and Stop clears _running, aborts the
 * poll in flight and unregisters. _leaseEnd is set from LeaseSeconds on each accepted registration
 * and reset on a lapse or on Stop; through IsExpired it pauses polling until a Renew succeeds.
 * _sync guards _thread and _pollRequest so that Stop can reach the request the poll thread is
 * blocked on.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

using Leap.Timesheet.Common;

namespace Leap.Timesheet.Synchronisation.Receiver
{
    /// <summary>
    /// Receives the online timesheet server's "synchronise now" for one firm.
    ///
    /// The exchange (XML over HTTP, every call a POST to {PtsAddress}/listener/{Action}):
    ///   request body : &lt;ListenerRequest&gt;&lt;FirmCode&gt;n&lt;/FirmCode&gt;&lt;TimesheetGuid&gt;guid&lt;/TimesheetGuid&gt;&lt;/ListenerRequest&gt;
    ///   answer body  : &lt;ListenerResponse&gt;&lt;Registered&gt;true|false&lt;/Registered&gt;
    ///                  &lt;LeaseSeconds&gt;n&lt;/LeaseSeconds&gt;&lt;SynchroniseNow&gt;true|false&lt;/SynchroniseNow&gt;&lt;/ListenerResponse&gt;
    /// Actions:
    ///   Register   - the server records (firm, guid) with a lease of LeaseSeconds; Registered tells if it took it.
    ///   Renew      - the same as Register for a known guid: the lease starts again.
    ///   Poll       - long poll: the server holds the request until a save for the firm arrives (SynchroniseNow
    ///                true) or its hold time passes (SynchroniseNow false). A save that arrives between two polls
    ///                is kept for the next poll. Registered false means the lease lapsed: the listener is expired
    ///                until Renew.
    ///   Unregister - the server forgets the guid.
    /// The poll runs on a background thread; SynchroniseNowEvent is raised on that thread.
    /// </summary>
    public class SynchroniseListener
    {
        public delegate void SynchroniseEventHandler(object sender, EventArgs e);

        public event SynchroniseEventHandler SynchroniseNowEvent;

        /// <summary>
        /// Every call waits up to two minutes. If the server's hold time on a poll runs longer, the
        /// poll fails as a timeout, is logged and is retried after RetryDelayMs.
        /// </summary>
        private const int PollTimeoutMs = 120000;
        private const int RetryDelayMs = 5000;

        private readonly int _firmCode;
        private readonly object _sync = new object();
        private Guid _timesheetGuid;
        private DateTime _leaseEnd = DateTime.MinValue;
        private volatile bool _running;
        private Thread _thread;
        private HttpWebRequest _pollRequest;

        public SynchroniseListener(int firmCode)
        {
            _firmCode = firmCode;
        }

        /// <summary>
        /// Starts at DateTime.MinValue, so the listener is expired before the first registration,
        /// after Stop and after a lapsed lease.
        /// </summary>
        public bool IsExpired
        {
            get { return DateTime.Now >= _leaseEnd; }
        }

        /// <summary>
        /// Returns false without starting a thread when registration fails. A later call while
        /// _thread is set registers again but starts no second loop.
        /// </summary>
        public bool Start(Guid timesheetGuid)
        {
            if (!Register("Register", timesheetGuid))
                return false;

            lock (_sync)
            {
                if (_thread == null)
                {
                    _running = true;
                    _thread = new Thread(PollLoop);
                    _thread.IsBackground = true;
                    _thread.Name = "SynchroniseListener";
                    _thread.Start();
                }
            }
            return true;
        }

        public bool Renew(Guid timesheetGuid)
        {
            return Register("Renew", timesheetGuid);
        }

        public void Stop()
        {
            HttpWebRequest pending;
            lock (_sync)
            {
                // Clearing _running under the same lock that Post takes means a poll that has not
                // yet stored its request throws OperationCanceledException, while one already
                // stored is aborted below.
                _running = false;
                _thread = null;
                pending = _pollRequest;
            }
            // Aborting makes the blocked GetResponse throw, and PollLoop then exits because
            // _running is false.
            if (pending != null)
                pending.Abort();

            try
            {
                // Sends the guid of the last Register or Renew; a failure here is only logged.
                Post("Unregister", PollTimeoutMs);
            }
            catch (Exception ex)
            {
                LogHelper.LogError("SynchroniseListener.Stop() - unable to unregister", ex);
            }
            _leaseEnd = DateTime.MinValue;
        }

        private bool Register(string action, Guid timesheetGuid)
        {
            try
            {
                // Stored before posting because Post builds the request body from this field; it
                // stays set even when the server refuses.
                _timesheetGuid = timesheetGuid;
                XElement answer = Post(action, PollTimeoutMs);
                // A missing Registered or LeaseSeconds element makes its cast throw, so the catch
                // below logs it and returns false.
                if (!(bool)answer.Element("Registered"))
                {
                    LogHelper.LogError("SynchroniseListener." + action + "() - the server refused the registration");
                    return false;
                }
                // For example, LeaseSeconds 300 received at 10:00:00 makes IsExpired true from
                // 10:05:00.
                _leaseEnd = DateTime.Now.AddSeconds((int)answer.Element("LeaseSeconds"));
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.LogError("SynchroniseListener." + action + "() - unable to reach the server", ex);
                return false;
            }
        }

        private void PollLoop()
        {
            while (_running)
            {
                try
                {
                    // While the lease is lapsed the loop only sleeps; polling resumes once Renew
                    // sets a new lease end.
                    if (IsExpired)
                    {
                        Thread.Sleep(RetryDelayMs);
                        continue;
                    }

                    XElement answer = Post("Poll", PollTimeoutMs);
                    // A poll answered after Stop raises no event.
                    if (!_running)
                        break;
                    if (!(bool)answer.Element("Registered"))
                    {
                        // The server has dropped the lease, so the listener counts as expired and
                        // waits for Renew instead of polling again.
                        _leaseEnd = DateTime.MinValue;
                    }
                    else if ((bool)answer.Element("SynchroniseNow"))
                    {
                        // Runs the handlers on the poll thread. An exception from a handler lands
                        // in the catch below and delays the next poll.
                        SynchroniseEventHandler handler = SynchroniseNowEvent;
                        if (handler != null)
                            handler(this, EventArgs.Empty);
                    }
                }
                catch (Exception ex)
                {
                    // An abort from Stop arrives here; the loop ends without logging it.
                    if (!_running)
                        break;
                    LogHelper.LogError("SynchroniseListener - poll failed", ex);
                    Thread.Sleep(RetryDelayMs);
                }
            }
        }

        private XElement Post(string action, int timeoutMs)
        {
            // Without a PtsAddress setting this throws, and callers treat that as an unreachable
            // server.
            string address = ConfigurationManager.AppSettings["PtsAddress"].TrimEnd('/') + "/listener/" + action;
            XElement body = new XElement("ListenerRequest",
                new XElement("FirmCode", _firmCode),
                new XElement("TimesheetGuid", _timesheetGuid));
            byte[] bytes = Encoding.UTF8.GetBytes(body.ToString());

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Timeout = timeoutMs;
            request.ReadWriteTimeout = timeoutMs;
            request.KeepAlive = false;
            request.Proxy = null;
            request.ContentLength = bytes.Length;
            // Only polls are recorded, since they are the calls that block until the server
            // answers and may need aborting.
            if (action == "Poll")
            {
                lock (_sync)
                {
                    if (!_running)
                        throw new OperationCanceledException();
                    _pollRequest = request;
                }
            }
            try
            {
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return XElement.Parse(reader.ReadToEnd());
            }
            finally
            {
                // Cleared whether the poll was answered, failed or was aborted, so a later Stop
                // does not abort a finished request.
                if (action == "Poll")
                    lock (_sync)
                        _pollRequest = null;
            }
        }
    }
}
