/*
 * Holds a mutable start and end with no ordering check. TimeSpan is End minus Start, so 09:00 to
 * 10:30 gives 1:30 and a reversed pair gives a negative span.
 */
using System;

namespace Leap.Timesheet.ObjectModel
{
    public class DateTimeRange
    {
        private DateTime _start;
        private DateTime _end;

        public DateTime Start
        {
            get { return this._start; }
            set {this._start = value; }
        }

        public DateTime End
        {
            get { return this._end; }
            set { this._end = value; }
        }

        public TimeSpan TimeSpan
        {
            get { return this.End.Subtract(this.Start); }
        }

        public DateTimeRange(DateTime start, DateTime end)
        {
            this._start = start;
            this._end = end;
        }
    }
}
