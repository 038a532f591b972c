/*
 * Lists staff ids under LAC_TimeSheet_StaffList together with a version and a maximum update
 * sequence number.
 */
using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[XmlRoot("LAC_TimeSheet_StaffList")]
	public class LaStaffList
	{
		private float version;
		private int maxSeqNum;
		private int[] list;

		[XmlElement("Version")]
		public float Version
		{
			get { return version; }
			set { version = value; }
		}

		[XmlElement("Staff_MaxUpdateSeqNum")]
		public int MaxSequenceNumber
		{
			get { return maxSeqNum; }
			set { maxSeqNum = value; }
		}

		/// <summary>
		/// Items nest inside a StaffList wrapper as StaffCU elements. List has no initializer, so
		/// it is null until it is set.
		/// </summary>
		[XmlArray("StaffList")]
		[XmlArrayItem("StaffCU")]
		public int[] List
		{
			get { return list; }
			set { list = value; }
		}
	}
}
