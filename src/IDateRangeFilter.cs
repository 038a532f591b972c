/*
 * Date-range filter contract exposing lower and upper bounds, range kind and description, with
 * setters for day, week, month or two-date ranges, plus FilterChanged.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public interface IDateRangeFilter
    {
        event EventHandler FilterChanged;

        string Description { get; }

        DateRangeTypeEnum RangeType { get; }

        DateTime Upper { get; }

        DateTime Lower { get; }

        void SetDay(DateTime date);

        void SetWeek(DateTime date);

        void SetMonth(DateTime date);

        void SetRange(DateTime dateX, DateTime dateY);
    }
}
