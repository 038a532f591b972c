/*
 * Shows warnings, information and yes/no questions as standard message boxes, all through one
 * helper that picks the owner window.
 */
using System.Windows.Forms;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// Warnings, information and questions as message boxes.
    /// </summary>
    public class MessageBoxNotificationProvider : ObjectModel.ShellNotificationProvider
    {
        public override void GiveWarning(string message, string title)
        {
            Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public override bool GetConfirmation(string question, string title)
        {
            // True only when the user answers Yes.
            return Show(question, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public override void GiveInformation(string message, string title)
        {
            Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public override DialogResult GiveYesNoWarning(string message, string title)
        {
            // Unlike GetConfirmation, the caller gets the raw DialogResult of the Yes/No box.
            return Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
        }

        private static DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return DialogHelper.Run(() =>
            {
                Form owner = ObjectModel.Application.Instance.MainForm;
                // The main form owns the box only while it exists and is visible. Otherwise the
                // box opens without an owner, e.g. before the main window is shown or while it is
                // hidden.
                return owner != null && owner.Visible
                    ? MessageBox.Show(owner, message, title, buttons, icon)
                    : MessageBox.Show(message, title, buttons, icon);
            });
        }
    }
}
