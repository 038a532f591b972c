/*
 * Wraps any number of special fee schedules under a SpecialFeeSchedule_Multi root, with each one
 * written as a repeated SpecialFeeSchedule child and no extra wrapper element.
 */
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[XmlRoot("SpecialFeeSchedule_Multi")]
	public class LaSpecialFeeScheduleMultiple
	{
		private LaSpecialFeeSchedule[] fees = new LaSpecialFeeSchedule[0];

		[XmlElement(typeof (LaSpecialFeeSchedule), ElementName = "SpecialFeeSchedule")]
		public LaSpecialFeeSchedule[] SpecialFees
		{
			get { return fees; }
			set { fees = value; }
		}
	}
}
