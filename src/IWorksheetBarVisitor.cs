/*
 * Visitor with one Visit overload for a worksheet bar and one for buttons.
 */
namespace Leap.Timesheet.ObjectModel {
    public interface IWorksheetBarVisitor {
        void Visit(Button m);
        void Visit(WorksheetBar bar);
    }
}
