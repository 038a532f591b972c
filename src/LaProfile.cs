/*
 * Maps one task-code profile to and from XML under the TaskCode_Profile root. Each property is
 * bound to a TCP_ element whose name differs from the property name.
 */
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[XmlRoot("TaskCode_Profile")]
	public class LaProfile
	{
		private int codeUnique;
		private int updateSeqNum;
		/// <summary>
		/// This field is left null unless it is set, and XmlSerializer then writes no
		/// TCP_ProfileName element at all.
		/// </summary>
		private string name;
		private int _isDeleted;

		[XmlElement("TCP_CodeUnique")]
		public int CodeUnique
		{
			get { return codeUnique; }
			set { codeUnique = value; }
		}

		[XmlElement("TCP_UpdateSeqNum")]
		public int UpdateSequenceNumber
		{
			get { return updateSeqNum; }
			set { updateSeqNum = value; }
		}

		[XmlElement("TCP_ProfileName")]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// The deleted flag is an int, not a bool, so any whole number round-trips as written.
		/// </summary>
		[XmlElement("TCP_Deleted")]
		public int IsDeleted
		{
			get { return _isDeleted; }
			set { _isDeleted = value; }
		}
	}
}
