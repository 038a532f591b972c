/*
 * Shows a number box for the download day count. It writes the value to UserSettings.DownloadDays
 * only when the user presses OK, and returns the dialog result to the caller in every case.
 */
using System.Windows.Forms;
using Leap.Timesheet.ObjectModel;

namespace Leap.Timesheet.Providers
{
    /// <summary>
    /// Asks how many days of entries to download and sets UserSettings.DownloadDays.
    /// </summary>
    public class DownloadOptionProvider : ObjectModel.DownloadOptionProvider
    {
        public override DialogResult ShowDownloadOptionDialog()
        {
            UserSettings settings = ObjectModel.Application.Instance.UserSettings;
            using (Form form = DialogHelper.NewForm("Download Options", 300, 80))
            {
                DialogHelper.AddLabel(form, "Days of entries to download:", 12, 12);
                // Initializers run in order, so Maximum is set before Value. With the control's
                // default maximum of 100, a stored 365 would be refused. The stored value must
                // still lie within 0–3650, or the Value setter throws.
                var days = new NumericUpDown { Name = "downloadDays", Left = 210, Top = 12, Width = 78, Minimum = 0, Maximum = 3650, Value = settings.DownloadDays };
                form.Controls.Add(days);
                DialogHelper.AddOkCancel(form);

                DialogResult result = DialogHelper.ShowDialog(form);
                if (result == DialogResult.OK)
                    settings.DownloadDays = (int)days.Value;
                return result;
            }
        }
    }
}
