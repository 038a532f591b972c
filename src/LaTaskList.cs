/*
 * Holds a batch of tasks as LAC_TimeSheet_TaskList XML: a maximum update sequence number plus
 * repeated Task children directly under the root. The task array is empty rather than null by
 * default.
 */
using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
	[Serializable]
	[XmlRoot("LAC_TimeSheet_TaskList")]
	public class LaTaskList
	{
		private int maxSequenceNumber;
		private LaTask[] tasks = new LaTask[0];

		[XmlElement("TaskList_MaxUpdateSeqNum")]
		public int MaxSequenceNumber
		{
			get { return maxSequenceNumber; }
			set { maxSequenceNumber = value; }
		}

		[XmlElement(typeof (LaTask), ElementName = "Task")]
		public LaTask[] Tasks
		{
			get { return tasks; }
			set { tasks = value; }
		}
	}
}
