/*
 * A divider control with no state of its own. It accepts status bar, menu bar and tool bar
 * visitors by passing itself to each, so the visitor's overload for Separator handles it.
 */
namespace Leap.Timesheet.ObjectModel
{
    public class Separator : Control
    {
        public override void Accept(IStatusBarVisitor v)
        {
            v.Visit(this);
        }

        public override void Accept(IMenuBarVisitor v)
        {
            v.Visit(this);
        }

        public override void Accept(IToolBarVisitor v)
        {
            v.Visit(this);
        }
    }
}
