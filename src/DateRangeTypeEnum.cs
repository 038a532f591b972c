/*
 * Range kinds for a date filter: day, week, month, or custom.
 */
namespace Leap.Timesheet.ObjectModel
{
    public enum DateRangeTypeEnum
    {
        Day,
        Week,
        Month,
        Custom
    }
}
