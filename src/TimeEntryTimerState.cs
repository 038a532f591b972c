/*
 * Timer state for a time entry, with None alongside active and paused.
 */
namespace Leap.Timesheet.ObjectModel {
    public enum TimeEntryTimerState {
        Active,
        Paused,
        None
    }
}
