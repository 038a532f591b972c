/*
 * Visitor with one Visit overload for a view bar and one for buttons.
 */
namespace Leap.Timesheet.ObjectModel {
    public interface IWorksheetViewBarVisitor {
        void Visit(ViewBar bar);
        void Visit(Button button);
    }
}
