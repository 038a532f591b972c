/*
 * Carries many LaStaff records under StaffDetails_Multi as repeated LAC_TimeSheet_StaffDetails
 * children, starting as an empty array rather than null.
 */
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[XmlRoot("StaffDetails_Multi")]
	public class LaStaffMultiple
	{
		private LaStaff[] staffMembers = new LaStaff[0];

		[XmlElement(typeof (LaStaff), ElementName = "LAC_TimeSheet_StaffDetails")]
		public LaStaff[] StaffMembers
		{
			get { return staffMembers; }
			set { staffMembers = value; }
		}
	}
}
