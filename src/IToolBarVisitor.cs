/*
 * Visitor over toolbar elements, with one Visit overload for the bar and one for each kind of
 * button or separator.
 */
namespace Leap.Timesheet.ObjectModel {
    public interface IToolBarVisitor {
        void Visit(ToolBar bar);
        void Visit(Button button);
        void Visit(SplitButton button);
        void Visit(Separator separator);
        void Visit(ToolTipButton button);
        void Visit(DropDownButton button);
    }
}
