/*
 * Shows the error text read-only under a yes/no question. Only when the user presses Send does it
 * pass the text to LacolsDataProvider.LogTimesheetError, and it logs whatever reply comes back.
 */
using System;
using System.Windows.Forms;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// Shows an error (errorText) and, when the user presses Send, posts it to the error-log
    /// service.
    /// </summary>
    public class DialogErrorProvider : ObjectModel.ErrorProvider
    {
        public override void SendErrorReport(string errMsg)
        {
            using (Form form = DialogHelper.NewForm("Error Report", 420, 220))
            {
                var text = new TextBox { Name = "errorText", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Text = errMsg };
                var question = new Label { Dock = DockStyle.Top, Height = 24, Text = "An error has occurred. Send this report to support?" };
                // The Fill text box is added before the top-docked question and the bottom button
                // panel. Those claim their edges first, so the text takes only the space left
                // over.
                form.Controls.Add(text);
                form.Controls.Add(question);
                DialogHelper.AddOkCancel(form, "Send", "Don't Send");
                if (DialogHelper.ShowDialog(form) != DialogResult.OK)
                    return;
            }

            // The send runs after the using block has ended, so the dialog is already closed and
            // disposed while the report goes out.
            try
            {
                string reply = new LacolsDataProvider().LogTimesheetError(errMsg);
                LogHelper.LogInfo("DialogErrorProvider:SendErrorReport - error report sent: " + reply);
            }
            catch (Exception ex)
            {
                // A failed send is logged and shown as a warning, and the exception is not
                // rethrown to the caller.
                LogHelper.LogError("DialogErrorProvider:SendErrorReport - unable to send the error report", ex);
                ObjectModel.Application.Instance.GiveWarning("Unable to send the error report.", "Error Report");
            }
        }
    }
}
