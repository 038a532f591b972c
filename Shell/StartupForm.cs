/*
 * Runs the start-up window, which shows a progress bar and message and, when the object model
 * asks, one input panel at a time. Each Show method hands Ask a builder that lays out the panel's
 * controls and returns a closure that reads them. Ask runs the builder on the form's thread
 * through Ui, then blocks the caller on a ManualResetEvent until OK or Cancel is pressed. OK
 * stores the closure's answer and Cancel leaves the given default. Answer clears the panel and
 * PanelName before it releases the caller. Progress and visibility changes also go through Ui,
 * which drops them once the form is disposed.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;
using Leap.Timesheet.ObjectModel.Interface;
using App = Leap.Timesheet.ObjectModel.Application;

namespace Leap.Timesheet.Shell
{
    /// <summary>
    /// The start-up window: a progress bar with its message, and the panels the object model asks
    /// for while it starts. Each panel blocks the calling (start) thread until it is answered.
    /// </summary>
    public sealed class StartupForm : Form, IStartupUIService
    {
        private readonly System.Windows.Forms.ProgressBar _progress = new System.Windows.Forms.ProgressBar { Dock = DockStyle.Top, Height = 20 };
        private readonly System.Windows.Forms.Label _message = new System.Windows.Forms.Label { Dock = DockStyle.Top, Height = 24 };
        private readonly Panel _panel = new Panel { Dock = DockStyle.Fill, Name = "panel" };

        public StartupForm()
        {
            Text = "Timesheet";
            ClientSize = new Size(380, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // Docking order follows the order of adding: the control added last is docked first.
            // The progress bar therefore ends up topmost, the message sits under it, and the panel
            // fills the rest.
            Controls.Add(_panel);
            Controls.Add(_message);
            Controls.Add(_progress);
        }

        /// <summary>
        /// The name of the panel now shown (empty while only the progress shows).
        /// </summary>
        public string PanelName { get; private set; }

        /// <summary>
        /// OK writes the trimmed fields back into the live server settings and encrypts the typed
        /// password; Cancel returns false and changes nothing. The password box starts empty rather
        /// than showing a stored value.
        /// </summary>
        public bool ShowLacServerSettingPanel()
        {
            var serverSettings = App.Instance.ServerSettings;
            // The builder runs on the form's thread; the closure it returns runs only when OK is
            // clicked, while the controls still exist.
            return Ask("firm", panel =>
            {
                var firmCode = AddField(panel, "firmCode", "Firm code", serverSettings.FirmCode, 0);
                var address = AddField(panel, "serverAddress", "Server address", serverSettings.Address, 1);
                var user = AddField(panel, "userName", "Online server user", serverSettings.TimesheetServer.UserName, 2);
                var password = AddField(panel, "password", "Password", string.Empty, 3);
                password.UseSystemPasswordChar = true;
                return () =>
                {
                    serverSettings.FirmCode = firmCode.Text.Trim();
                    serverSettings.Address = address.Text.Trim();
                    serverSettings.TimesheetServer.UserName = user.Text.Trim();
                    serverSettings.TimesheetServer.EncryptPassword(password.Text);
                    return true;
                };
            }, false);
        }

        /// <summary>
        /// Cancel gives null. The user name is trimmed, but the password is passed exactly as
        /// typed.
        /// </summary>
        public LoginResult ShowLogInPanel()
        {
            Staff known = App.Instance.StaffMembers.Default;
            return Ask<LoginResult>("logIn", panel =>
            {
                // Pre-fills the name only when there is a default staff member.
                var user = AddField(panel, "userName", "User name", known != null ? known.Username : string.Empty, 0);
                var password = AddField(panel, "password", "Password", string.Empty, 1);
                password.UseSystemPasswordChar = true;
                return () => new LoginResult { UserName = user.Text.Trim(), Password = password.Text };
            }, null);
        }

        /// <summary>
        /// Cancel returns 90, the spinner's own starting value, so Cancel and an untouched OK give
        /// the same answer; OK gives 1 to 3650.
        /// </summary>
        public int ShowDownloadSettingPanel()
        {
            return Ask("download", panel =>
            {
                AddLabel(panel, "Days of entries to download", 0);
                var days = new NumericUpDown { Name = "days", Minimum = 1, Maximum = 3650, Value = 90, Left = 180, Top = 10, Width = 80 };
                panel.Controls.Add(days);
                return () => (int)days.Value;
            }, 90);
        }

        /// <summary>
        /// The panel has only an OK button, and its bool answer is thrown away. The call simply
        /// returns once the message is acknowledged.
        /// </summary>
        public void ShowMessagePanel(string heading, string message)
        {
            Ask("message", panel =>
            {
                AddLabel(panel, heading, 0).Font = new Font(Font, FontStyle.Bold);
                panel.Controls.Add(new System.Windows.Forms.Label { Name = "messageText", Text = message, Left = 10, Top = 34, Width = 350, Height = 110 });
                return () => true;
            }, true, false);
        }

        public void UpdateProgressBar(int progress, string message)
        {
            Ui(() =>
            {
                // ProgressBar.Value throws outside Minimum..Maximum, so the value is clamped
                // first. With the default 0–100 range, 150 shows as 100 and -5 as 0.
                _progress.Value = Math.Max(_progress.Minimum, Math.Min(_progress.Maximum, progress));
                _message.Text = message;
            });
        }

        public void SetProgressWindowVisible(bool visible)
        {
            Ui(() => Visible = visible);
        }

        /// <summary>
        /// Closes the window from any thread.
        /// </summary>
        public void CloseSafe()
        {
            Ui(Close);
        }

        /// <summary>
        /// Shows a panel and waits until OK (the panel's answer) or Cancel (the given value).
        /// </summary>
        private T Ask<T>(string name, Func<Panel, Func<T>> build, T cancelled, bool withCancel = true)
        {
            // The OK handler writes this on the form's thread, and the caller reads it only after
            // the event is set.
            T result = cancelled;
            var answered = new ManualResetEvent(false);
            // From another thread this is only queued, so the panel may appear after the wait
            // below has begun; the wait covers that.
            Ui(() =>
            {
                _panel.Controls.Clear();
                Func<T> answer = build(_panel);
                var ok = new System.Windows.Forms.Button { Name = "okButton", Text = "OK", Left = 200, Top = 150 };
                // The answer is taken before the panel is cleared, so the closure still reads live
                // controls.
                ok.Click += (sender, e) => Answer(answered, () => result = answer());
                _panel.Controls.Add(ok);
                // Enter presses OK. Cancel is not set as CancelButton, so Escape does not cancel.
                AcceptButton = ok;
                if (withCancel)
                {
                    var cancel = new System.Windows.Forms.Button { Name = "cancelButton", Text = "Cancel", Left = 285, Top = 150 };
                    cancel.Click += (sender, e) => Answer(answered, () => { });
                    _panel.Controls.Add(cancel);
                }
                PanelName = name;
                Visible = true;
                Activate();
            });
            // On this window's own thread the loop keeps the window answering until the user does.
            while (!answered.WaitOne(InvokeRequired ? Timeout.Infinite : 20))
                System.Windows.Forms.Application.DoEvents();
            return result;
        }

        /// <summary>
        /// The order is needed: take reads the controls before Clear removes them. The event is set
        /// last, so the released caller already sees the result and the emptied PanelName.
        /// </summary>
        private void Answer(ManualResetEvent answered, Action take)
        {
            take();
            _panel.Controls.Clear();
            PanelName = string.Empty;
            answered.Set();
        }

        private static System.Windows.Forms.Label AddLabel(Panel panel, string text, int row)
        {
            // Rows are 32 pixels apart, and labels sit 3 pixels below their boxes. For example,
            // row 2 puts its label at 77 and its box at 74.
            var label = new System.Windows.Forms.Label { Text = text, Left = 10, Top = 13 + row * 32, Width = 170 };
            panel.Controls.Add(label);
            return label;
        }

        private static TextBox AddField(Panel panel, string name, string caption, string value, int row)
        {
            AddLabel(panel, caption, row);
            // A null value shows as an empty box.
            var box = new TextBox { Name = name, Text = value ?? string.Empty, Left = 180, Top = 10 + row * 32, Width = 180 };
            panel.Controls.Add(box);
            return box;
        }

        /// <summary>
        /// On the form's thread the action runs at once; from any other thread it is queued with
        /// BeginInvoke and the caller does not wait for it.
        /// </summary>
        private void Ui(Action action)
        {
            if (IsDisposed)
                return;
            if (InvokeRequired)
                BeginInvoke(action);
            else
                action();
        }
    }
}
