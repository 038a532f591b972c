/*
 * Borderless, topmost dialog that shows shutdown progress and status, and can be driven from any
 * thread because every UI change goes through InvokeIfRequired. OpenForm starts a forced-close
 * timer and shows the dialog modally. The Shown event signals evReady, so a waiting thread knows
 * the dialog is on screen, and a progress report of exactly 100 signals evShown. When the timer
 * elapses, the dialog logs a fatal message and closes itself.
 */
using System;
using System.Data;
using System.Windows.Forms;
using Leap.Timesheet.Client.Data;
using System.Threading;
using System.Timers;
using System.Configuration;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public partial class ClosingProgressDialog : Form
    {
        /// <summary>
        /// Both are AutoResetEvent: each Set releases one waiting thread and then resets, so each
        /// signal is consumed by a single wait.
        /// </summary>
        private AutoResetEvent _evReady;
        private AutoResetEvent _evShown;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the elapsed
        /// handler closes the dialog through CloseForm and its marshalling.
        /// </summary>
        private System.Timers.Timer _timer;

        public ClosingProgressDialog()
        {
            InitializeComponent();
            // Clears the designer's placeholder text, so nothing is shown until the first status
            // update.
            this.lbStatus.Text = string.Empty;

            int closeDialogForcedTimeoutInMs;

            //Gets the value from the config file.  If unable to retreive, default it to 45 seconds.

            try
            {
                // A missing key yields null, which Convert.ToInt32 turns into 0 and the check
                // below then replaces. A non-numeric value throws and is handled by the catch.
                closeDialogForcedTimeoutInMs = Convert.ToInt32(ConfigurationManager.AppSettings["CloseDialogForcedTimeoutInMs"]);
            }
            catch (Exception ex)
            {
                closeDialogForcedTimeoutInMs = 45000;
                LogHelper.LogFatal("ClosingProgressDialog() - Failed to retreive the close dialog forced timeout. Default value is used.", ex);
            }

            // Zero or negative values, including the 0 from a missing key, fall back to 45000 ms;
            // for example, a setting of "-5" becomes 45000.
            if (closeDialogForcedTimeoutInMs <= 0)
            {
                closeDialogForcedTimeoutInMs = 45000;
            }

            // If this setup throws, the fields stay null. The null checks on _timer and evReady
            // keep OpenForm and the Shown handler from failing.
            try
            {
                _evReady = new AutoResetEvent(false);
                _evShown = new AutoResetEvent(false);
                _timer = new System.Timers.Timer(closeDialogForcedTimeoutInMs);
                // The timer stays off until InvokeOpenForm, so the timeout counts from when the
                // dialog opens, not from construction.
                _timer.Enabled = false;
                _timer.Elapsed += new ElapsedEventHandler(HandleTimerElapsed);
            }
            catch (Exception ex)
            {
                LogHelper.LogFatal("ClosingProgressDialog() - Failed to init the close dialog.", ex);
            }
        }

        void HandleTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Disabling the timer first stops further Elapsed events; by default the timer
                // would otherwise fire again after each interval.
                if (_timer != null && _timer.Enabled == true)
                {
                    _timer.Enabled = false;
                }

                LogHelper.LogFatal("ClosingProgressDialog - Closing routine has not been completed successfully", null);

                this.CloseForm();
            }
            catch (ThreadAbortException)
            {
                // ignore the exception
            }
            catch (Exception ex)
            {
                LogHelper.LogFatal("ClosingProgressDialog - Unable to trigger the force close.", ex);
            }
        }

        private void InvokeUpdateProgressBar(int percentage)
        {
            // ProgressBar.Value throws ArgumentOutOfRangeException outside Minimum..Maximum. The
            // designer leaves these at their defaults of 0 and 100, so percentage must stay in
            // that range.
            progressBar.Value = percentage;
            this.Invalidate();
        }

        private void InvokeUpdateStatus(string message)
        {
            lbStatus.Text = message;
            this.Invalidate();
        }

        public void UpdateProgressBar(int percentage, string message)
        {
            InvokeIfRequired(() => InvokeUpdateProgressBar(percentage));
            UpdateStatus(message);

            // Only exactly 100 signals evShown; any other value updates the bar and status only.
            if (percentage == 100)
                this.evShown.Set();
        }

        public void UpdateStatus(string message)
        {
            InvokeIfRequired(() => InvokeUpdateStatus(message));
        }

        public void OpenForm()
        {
            InvokeIfRequired(InvokeOpenForm);
        }

        public void InvokeOpenForm()
        {
            if (_timer != null && !_timer.Enabled)
            {
                _timer.Enabled = true;
            }
            // ShowDialog blocks until the form closes, and Invoke waits for it, so OpenForm does
            // not return while the dialog is open.
            this.ShowDialog();
        }

        public void CloseForm()
        {
            InvokeIfRequired(InvokeCloseForm);
        }

        private void InvokeCloseForm()
        {
            // Serialises closes on this form instance; CloseForm has already moved the call to the
            // UI thread.
            lock (this)
            {
                this.Close();
            }
        }

        private void InvokeIfRequired(Action action)
        {
            // Invoke is synchronous, so a caller on another thread waits until the action has run
            // on the UI thread. Before the window handle exists, InvokeRequired is false and the
            // action runs on the caller's thread.
            if (this.InvokeRequired)
            {
                this.Invoke(action);
                return;
            }
            else
            {
                action();
            }
        }

        private void ClosingProgressDialog_Shown(object sender, EventArgs e)
        {
            // Wired to Shown in InitializeComponent; it releases a thread waiting on evReady once
            // the dialog is on screen.
            if (evReady != null)
            {
                evReady.Set();
            }
        }

        public AutoResetEvent evShown
        {
            get { return _evShown; }
        }

        public AutoResetEvent evReady
        {
            get { return _evReady; }
        }
    }
}
