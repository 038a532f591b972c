/*
 * Split button for creating new time entries, enabled only while the active worksheet is a
 * WorksheetStaff. Its menu offers a blank entry, one using the last matter, and a copy of the
 * current one.
 */
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    public class NewTimeEntryButton : SplitButton
    {
        public NewTimeEntryButton(Application application)
            : base("New", Image.NewTimeEntry, application.NewTimeEntry, "Create a New Time Entry (Ins)", true, true)
        {
            Enabled = application.Worksheets.ActiveWorksheet is WorksheetStaff;
            application.Worksheets.WorksheetActivated += delegate(object sender, DataEventArgs<Worksheet> e)
            {
                Enabled = e.Data is WorksheetStaff;
            };

            Button button;

            button = new Button("Insert New Time Entry", application.NewTimeEntry);
            // Only the blank-entry item carries the Insert shortcut, and the main click runs the
            // same action.
            button.Keys = Keys.Insert;
            Items.Add(button);

            button = new Button("Insert New Time Entry (Last Matter)", application.NewTimeEntryWithLastMatter);
            Items.Add(button);

            button = new Button("Insert New Time Entry (Copy Current)", application.NewTimeEntryCopy);
            Items.Add(button);
        }
    }
}
