/*
 * Answers the startup service's panels from preset values, with no window shown. Log-in panels
 * take credentials queued with LogIn, the download panel returns DownloadDays and the
 * server-setting panel returns LacServerSettingAnswer. Messages and the server-setting panel's
 * showings are recorded in Messages, and the progress calls do nothing.
 */
using System.Collections.Generic;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.Interface;

namespace Leap.Timesheet.Tests
{
    /// <summary>
    /// The startup panels answered with given values, as a user would fill them: each log-in panel takes the next
    /// credentials (the last ones repeat), and every message shown is kept.
    /// </summary>
    public sealed class ScriptedStartupUI : IStartupUIService
    {
        private readonly Queue<LoginResult> _logIns = new Queue<LoginResult>();
        /// <summary>
        /// The most recently dequeued credentials, which are returned again once the queue is
        /// empty; before any LogIn call this is the field's default value.
        /// </summary>
        private LoginResult _lastLogIn;

        public readonly List<string> Messages = new List<string>();
        /// <summary>
        /// Counts every showing, including those that repeat the last credentials.
        /// </summary>
        public int LogInPanelsShown { get; private set; }
        public int DownloadDays { get; set; } = 30;
        public bool LacServerSettingAnswer { get; set; }

        /// <summary>
        /// Returns this so that several log-ins can be chained in order.
        /// </summary>
        public ScriptedStartupUI LogIn(string userName, string password)
        {
            _logIns.Enqueue(new LoginResult { UserName = userName, Password = password });
            return this;
        }

        public bool ShowLacServerSettingPanel()
        {
            Messages.Add("LAC server setting panel");
            return LacServerSettingAnswer;
        }

        public LoginResult ShowLogInPanel()
        {
            LogInPanelsShown++;
            if (_logIns.Count > 0)
                _lastLogIn = _logIns.Dequeue();
            return _lastLogIn;
        }

        public int ShowDownloadSettingPanel()
        {
            return DownloadDays;
        }

        public void ShowMessagePanel(string heading, string message)
        {
            // Recorded as "heading: message".
            lock (Messages)
                Messages.Add(heading + ": " + message);
        }

        public void UpdateProgressBar(int progress, string message)
        {
        }

        public void SetProgressWindowVisible(bool visible)
        {
        }
    }
}
