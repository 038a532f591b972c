/*
 * Print scope choice: either all items or only the selected ones.
 */
namespace Leap.Timesheet.ObjectModel {
    public enum PrintSelection {
        All,
        Selected
    }
}
