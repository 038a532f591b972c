/*
 * Print layout choice between memo-style and list-style output.
 */
namespace Leap.Timesheet.ObjectModel {
    public enum PrintStyle {
        MemoStyle,
        ListStyle
    }
}
