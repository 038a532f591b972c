/*
 * Split button for creating new cost recoveries, enabled only while the active worksheet is a
 * WorksheetStaff. Its menu offers a blank recovery, one using the last matter, and a copy of the
 * current one.
 */
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    public class NewCostRecoveryButton : SplitButton
    {
        public NewCostRecoveryButton(Application application)
            : base("New", Image.NewTimeEntry, application.NewCostRecovery, "Insert a New Cost Recovery (Ins)", true, true)
        {
            Enabled = application.Worksheets.ActiveWorksheet is WorksheetStaff;
            application.Worksheets.WorksheetActivated += delegate(object sender, DataEventArgs<Worksheet> e)
            {
                Enabled = e.Data is WorksheetStaff;
            };

            Button button;

            button = new Button("Cost Recovery", application.NewCostRecovery);
            // Only the blank-entry item carries the Insert shortcut, and the main click runs the
            // same action.
            button.Keys = Keys.Insert;
            Items.Add(button);

            button = new Button("Cost Recovery (Last Matter)", application.NewCostRecoveryWithLastMatter);
            Items.Add(button);

            button = new Button("Cost Recovery (Copy Current)", application.NewCostRecoveryCopy);
            Items.Add(button);
        }
    }
}
