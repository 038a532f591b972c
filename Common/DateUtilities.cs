using System;

namespace Leap.Timesheet.Common
{
	/// <summary>
	/// Day, week (Monday to Sunday) and month bounds for the date filter and the charts.
	/// </summary>
	public static class DateUtilities
	{
		public static DateTime GetDayStart(DateTime date)
		{
			return date.Date;
		}

		public static DateTime GetDayEnd(DateTime date)
		{
			return date.Date.AddDays(1).AddSeconds(-1);
		}

		public static DateTime GetWeekStart(DateTime date)
		{
			return date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
		}

		public static DateTime GetWeekEnd(DateTime date)
		{
			return GetDayEnd(GetWeekStart(date).AddDays(6));
		}

		public static DateTime GetMonthStart(DateTime date)
		{
			return new DateTime(date.Year, date.Month, 1);
		}

		public static DateTime GetMonthEnd(DateTime date)
		{
			return GetDayEnd(GetMonthStart(date).AddMonths(1).AddDays(-1));
		}

		/// <summary>
		/// The moment the given number of days before now.
		/// </summary>
		public static DateTime GetDayFromNow(int days)
		{
			return DateTime.Now.AddDays(-days);
		}

		/// <summary>
		/// True when both texts are the same date, or the same text when either is not a date.
		/// </summary>
		public static bool CompareDateString(string a, string b)
		{
			DateTime first, second;
			if (DateTime.TryParse(a, out first) && DateTime.TryParse(b, out second))
				return first.Date == second.Date;
			return string.Equals(a, b);
		}

		public static string GetRelativeTimeDescription(DateTime date)
		{
			int days = (DateTime.Now.Date - date.Date).Days;
			if (days == 0)
				return "Today";
			if (days == 1)
				return "Yesterday";
			if (days < 0)
				return string.Format("In {0} days", -days);
			if (days < 7)
				return string.Format("{0} days ago", days);
			if (days < 31)
				return string.Format("{0} weeks ago", days / 7);
			if (days < 365)
				return string.Format("{0} months ago", days / 30);
			return string.Format("{0} years ago", days / 365);
		}
	}
}
