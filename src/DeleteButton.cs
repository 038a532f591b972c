/*
 * Image-only toolbar button with a tooltip and a Ctrl+D shortcut. It either deletes the selected
 * time entries or, through the second constructor, runs an action supplied by the caller under a
 * name and image the caller gives.
 */
using System;
using System.Windows.Forms;

namespace Leap.Timesheet.ObjectModel
{
    public class DeleteButton : ToolTipButton
    {
        public DeleteButton(Application application)
            : base("Delete", Image.Cross, application.DeleteSelectedTimeEntries, "Delete (Ctrl+D)", false, true)
        {
            this.DisplayStyle = DisplayStyle.Image;
            // Keys is a flags enum, so combining D with Control gives Ctrl+D.
            Keys = Keys.D | Keys.Control;
        }
        public DeleteButton(string name, Image image, Action onClickHandler)
            : base(name, image, onClickHandler, "Delete", false, true)
        {
            this.DisplayStyle = DisplayStyle.Image;
            Keys = Keys.D | Keys.Control;
        }
    }
}
