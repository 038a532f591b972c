/*
 * Holds the selected date range as a day, week, month or custom range, and raises DateRangeChanged
 * each time a Set method replaces it. Each Set method widens the bounds to whole days through
 * DateUtilities before the event fires. Once the log-on manager reports authentication, it also
 * keeps a separate period. That period starts at the day DateUtilities.GetDayFromNow gives for the
 * user's CacheDays setting and ends at the end of today. Every assignment of StartOfPeriod also
 * records the previous start. The class also derives a caption, an inclusive day count, a weekday
 * count and a default timestamp held inside the range.
 */
using System;

using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    public class DateFilter
    {
        /// <summary>
        /// Only the settings object is kept here. The period fields stay at default DateTime values
        /// until Authenticated fires.
        /// </summary>
        public DateFilter(Application application)
        {
            application.LogOnManager.Authenticated += OnAuthenticated;

            _userSettings = application.UserSettings;
        }

        public event EventHandler DateRangeChanged;

        public String Description
        {
            get
            {
                // Week and custom ranges both fall to the default branch and show both bounds, for
                // example "01 Mar - 07 Mar". Day and month ranges show only the lower bound.
                switch (_type)
                {
                    case DateRangeTypeEnum.Day:
                        return _lower.ToString("dd MMMM");
                    case DateRangeTypeEnum.Month:
                        return _lower.ToString("MMMM");
                    default:
                        return _lower.ToString("dd MMM") + " - " + _upper.ToString("dd MMM");
                }
            }
        }

        public DateRangeTypeEnum RangeType
        {
            get { return _type; }
        }

        public DateTime Upper
        {
            get { return _upper; }
        }

        public DateTime Lower
        {
            get { return _lower; }
        }

        public Int32 DaysDifference
        {
            get
            {
                // Only the dates are subtracted, so the time of day is ignored. The +1 makes the
                // count inclusive: 1 March to 7 March is 6 days apart, giving 7.
                TimeSpan difference = this.Upper.Date.Subtract(this.Lower.Date);

                return (Int32)difference.Days + 1;
            }
        }

        public void SetDay(DateTime date)
        {
            // The type and both bounds are assigned before the event is raised, so handlers read
            // the new range.
            _type = DateRangeTypeEnum.Day;
            _lower = DateUtilities.GetDayStart(date);
            _upper = DateUtilities.GetDayEnd(date);
            OnDateRangeChanged();
        }

        public void SetWeek(DateTime date)
        {
            _type = DateRangeTypeEnum.Week;
            _lower = DateUtilities.GetWeekStart(date);
            _upper = DateUtilities.GetWeekEnd(date);
            OnDateRangeChanged();
        }

        public void SetMonth(DateTime date)
        {
            _type = DateRangeTypeEnum.Month;
            _lower = DateUtilities.GetMonthStart(date);
            _upper = DateUtilities.GetMonthEnd(date);

            OnDateRangeChanged();
        }

        public void SetRange(DateTime lower, DateTime upper)
        {
            // The lower bound snaps to the start of its day and the upper bound to the end of its
            // day, so a range from 3 March 15:00 to 5 March 09:00 covers the whole of 3, 4 and 5
            // March.
            _type = DateRangeTypeEnum.Custom;
            _lower = DateUtilities.GetDayStart(lower);
            _upper = DateUtilities.GetDayEnd(upper);
            OnDateRangeChanged();
        }

        public DateTime DefaultDateTimeStart
        {
            get
            {
                // If the whole range is in the past, the upper bound's date is used with the
                // current time of day. For a range of 1 to 7 March at 10 March 14:30, this gives 7
                // March 14:30. If the whole range is in the future, the current time of day is
                // added to Lower. Otherwise the current moment is returned.
                if (this.Upper < DateTime.Now)
                {
                    return
                            this.Upper.Date.Add(DateTime.Now.TimeOfDay);
                }
                if (this.Lower > DateTime.Now)
                {
                    return
                            this.Lower.Add(DateTime.Now.TimeOfDay);
                }
                return
                        DateTime.Now;
            }
        }

        void OnDateRangeChanged()
        {
            // The event is raised only when a handler is attached.
            if (DateRangeChanged != null)
            {
                DateRangeChanged(this, new EventArgs());
            }
        }

        public bool PassesFilter(DateTime dateTime)
        {
            // Both ends are inclusive, so a value exactly equal to Lower or Upper passes.
            return Lower <= dateTime
                   && dateTime <= Upper;
        }

        void OnAuthenticated(Object sender, EventArgs e)
        {
            DateTime daysBasedOnCache =
                    DateUtilities.GetDayFromNow(_userSettings.CacheDays);


            // The start and the old start get the same value, so OldStartOfPeriod equals
            // StartOfPeriod until the setter is first used.
            _startOfPeriod = DateUtilities.GetDayStart(daysBasedOnCache);
            _oldStartOfPeriod = _startOfPeriod;
            _endOfPeriod = DateUtilities.GetDayEnd(DateTime.Now);
        }

        public DateTime OldStartOfPeriod
        {
            get { return _oldStartOfPeriod; }
        }

        public DateTime StartOfPeriod
        {
            get { return _startOfPeriod; }
            set
            {
                // The current start is saved before it is overwritten, so OldStartOfPeriod holds
                // the value from just before the latest assignment. EndOfPeriod is not touched
                // here.
                _oldStartOfPeriod = _startOfPeriod;
                _startOfPeriod = value;
            }
        }

        public DateTime EndOfPeriod
        {
            get { return _endOfPeriod; }
        }

        public bool IsInsidePeriod(DateTime date)
        {
            // Both ends are inclusive, with the same bounds as the period set in OnAuthenticated.
            return date >= this.StartOfPeriod
            && date <= this.EndOfPeriod;
        }

        public Int32 NumberOfWorkingDays
        {
            get
            {
                // The loop steps one day at a time from Lower for DaysDifference days, counting
                // Monday to Friday. A Monday-to-Sunday week gives 5, and a Saturday-only range
                // gives 0.
                DateTime day = Lower;
                Int32 difference = this.DaysDifference;

                Int32 workingDayNum = 0;
                for (int i = 1; i <= difference; i++)
                {
                    if (IsWeekDay(day))
                    {
                        workingDayNum++;
                    }
                    day = day.AddDays(1);
                }

                return workingDayNum;
            }
        }

        static Boolean IsWeekDay(DateTime date)
        {
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Monday:
                case DayOfWeek.Tuesday:
                case DayOfWeek.Wednesday:
                case DayOfWeek.Thursday:
                case DayOfWeek.Friday:
                    return true;
                default:
                    return false;
            }
        }

        readonly UserSettings _userSettings;

        DateRangeTypeEnum _type;
        DateTime _startOfPeriod;
        DateTime _oldStartOfPeriod;
        DateTime _endOfPeriod;

        /// <summary>
        /// Before any Set call the range covers today, while _type holds the enum's default value.
        /// </summary>
        DateTime _lower = DateUtilities.GetDayStart(DateTime.Now);
        DateTime _upper = DateUtilities.GetDayEnd(DateTime.Now);
    }
}
