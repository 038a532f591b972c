/*
 * Reads a staff budget from LAC_Staff_Budget XML. Each average is kept as the raw string from the
 * document, with a parsed decimal or double view beside it. The parsed properties are marked
 * XmlIgnore and have no setters, so only the string forms round-trip. Each parse uses the
 * invariant culture and turns any failure into zero instead of throwing.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[XmlRoot("LAC_Staff_Budget")]
	public class LaStaffBudget
	{
		/// <summary>
		/// The date range stays as raw text; nothing here parses or checks it, so DateFrom is not
		/// required to come before DateTo.
		/// </summary>
		private string dateFrom;
		private string dateTo;
		private string feesBilledAveragePerDayString;
		private string timeChargedAveragePerDayString;
		private string _feesBilledAveragePerDayExTaxString;
		private string timeNotChargedAveragePerDayString;

		[XmlElement("Staff_Budget_DateFrom_UTC")]
		public string DateFrom
		{
			get { return dateFrom; }
			set { dateFrom = value; }
		}

		[XmlElement("Staff_Budget_DateTo_UTC")]
		public string DateTo
		{
			get { return dateTo; }
			set { dateTo = value; }
		}

		[XmlElement("Staff_Budget_FeesBilled_AvePerDay")]
		public string FeesBilledAveragePerDayString
		{
			get { return feesBilledAveragePerDayString; }
			set { feesBilledAveragePerDayString = value; }
		}

		/// <summary>
		/// The value is parsed with the invariant culture, so "1.5" reads the same on every system;
		/// a null string gives 0 without an exception.
		/// </summary>
		[XmlIgnore]
		public decimal FeesBilledAveragePerDay
		{
			get
			{
				try
				{
					return Convert.ToDecimal(FeesBilledAveragePerDayString, CultureInfo.InvariantCulture);
				}
				catch
				{
					// Any parse error, such as "n/a" or a value beyond the decimal range, lands
					// here and reads as 0, which cannot be told apart from a real zero.
					return 0;
				}
			}
		}

		[XmlElement("Staff_Budget_TimeCharged_AvePerDay")]
		public string TimeChargedAveragePerDayString
		{
			get { return timeChargedAveragePerDayString; }
			set { timeChargedAveragePerDayString = value; }
		}

		[XmlElement("Staff_Budget_FeesBilled_ExTax_AvePerDay")]
		public string FeesBilledAveragePerDayExTaxString
		{
			get { return _feesBilledAveragePerDayExTaxString; }
			set { _feesBilledAveragePerDayExTaxString = value; }
		}

		[XmlIgnore]
		public decimal FeesBilledAveragePerDayExTax
		{
			get
			{
				try
				{
					return Convert.ToDecimal(FeesBilledAveragePerDayExTaxString, CultureInfo.InvariantCulture);
				}
				catch
				{
					return 0;
				}
			}
		}

		/// <summary>
		/// Time averages are parsed as double, while fee averages use decimal; under the invariant
		/// culture, "7.5" gives 7.5 on every system.
		/// </summary>
		[XmlIgnore]
		public double TimeChargedAveragePerDay
		{
			get
			{
				try
				{
					return Convert.ToDouble(TimeChargedAveragePerDayString, CultureInfo.InvariantCulture);
				}
				catch
				{
					return 0.0D;
				}
			}
		}

		[XmlElement("Staff_Budget_TimeNotCharged_AvePerDay")]
		public string TimeNotChargedAveragePerDayString
		{
			get { return timeNotChargedAveragePerDayString; }
			set { timeNotChargedAveragePerDayString = value; }
		}

		[XmlIgnore]
		public double TimeNotChargedAveragePerDay
		{
			get
			{
				try
				{
					return Convert.ToDouble(TimeNotChargedAveragePerDayString, CultureInfo.InvariantCulture);
				}
				catch
				{
					return 0.0D;
				}
			}
		}
	}
}
