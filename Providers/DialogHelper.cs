using System;
using System.Windows.Forms;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// Builds the code-made dialogs of the providers and shows them over the main window, on its
    /// thread when a worker thread asks.
    /// </summary>
    internal static class DialogHelper
    {
        public static Form NewForm(string title, int width, int height)
        {
            return new Form
            {
                Text = title,
                ClientSize = new System.Drawing.Size(width, height),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterParent,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false
            };
        }

        /// <summary>
        /// Adds the OK and Cancel buttons along the bottom edge (named okButton and cancelButton).
        /// </summary>
        public static void AddOkCancel(Form form, string okText = "OK", string cancelText = "Cancel")
        {
            var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new System.Windows.Forms.Button { Name = "cancelButton", Text = cancelText, DialogResult = DialogResult.Cancel };
            var ok = new System.Windows.Forms.Button { Name = "okButton", Text = okText, DialogResult = DialogResult.OK };
            panel.Controls.Add(cancel);
            panel.Controls.Add(ok);
            form.Controls.Add(panel);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
        }

        public static Label AddLabel(Control parent, string text, int x, int y)
        {
            var label = new Label { Text = text, Left = x, Top = y + 3, AutoSize = true };
            parent.Controls.Add(label);
            return label;
        }

        public static DialogResult ShowDialog(Form form)
        {
            return Run(() =>
            {
                Form owner = MainForm;
                return owner != null && owner.Visible ? form.ShowDialog(owner) : form.ShowDialog();
            });
        }

        /// <summary>
        /// Runs a dialog on the main window's thread when called from another thread.
        /// </summary>
        public static T Run<T>(Func<T> show)
        {
            Form owner = MainForm;
            if (owner != null && owner.IsHandleCreated && owner.InvokeRequired)
                return (T)owner.Invoke(show);
            return show();
        }

        private static Form MainForm
        {
            get { return ObjectModel.Application.Instance.MainForm; }
        }
    }
}
