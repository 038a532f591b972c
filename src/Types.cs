/*
 * Two-way kind flag that distinguishes time entries from cost recoveries.
 */
namespace Leap.Timesheet.ObjectModel {
    public enum Types {
        TimeEntry,
        CostRecovery
    }
}
