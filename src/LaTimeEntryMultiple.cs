/*
 * Wraps a batch of time entries under a TimeEntry_Multi root as repeated TimeEntry elements with
 * no wrapper, plus an ApplicationSource string.
 */
using System.Xml.Serialization;
using Leap.Timesheet.ObjectModel.DataObjects;

namespace Leap.Timesheet.ObjectModel
{
    [XmlRoot("TimeEntry_Multi")]
    public class LaTimeEntryMultiple
    {
        /// <summary>
        /// Starts as an empty array rather than null, so an unset batch serializes with no entries.
        /// </summary>
        private LaTimeEntry[] timeEntries = new LaTimeEntry[0];

        [XmlElement(typeof(LaTimeEntry), ElementName = "TimeEntry")]
        public LaTimeEntry[] TimeEntries
        {
            get
            {
                return timeEntries;
            }
            set
            {
                timeEntries = value;
            }
        }

        [XmlElement("ApplicationSource")]
        public string ApplicationSource { get; set; }
    }
}
