/*
 * Toolbar button, shown with text and a tooltip, that opens the current matter in the document
 * application.
 */
namespace Leap.Timesheet.ObjectModel
{
    public class LeapDocButton : ToolTipButton
    {
        public LeapDocButton(Application application)
            : base("LEAP Documents", Image.LeapDocs, application.OpenMatterInLeapDocs, "Open Current Matter in LEAP Documents", true, true)
        {
        }
    }
}
