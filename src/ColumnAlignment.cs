/*
 * Two alignment choices for a column, left and right, Left being default.
 */
namespace Leap.Timesheet.ObjectModel
{
    public enum ColumnAlignment
    {
        Left,
        Right
    }
}
