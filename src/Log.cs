/*
 * Root "Log" element holding LogItem entries; the array starts empty rather than null.
 */
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    [XmlRoot("Log")]
    public class Log
    {
        private LogItem[] m_Items = new LogItem[0];

        [XmlElement(typeof (LogItem), ElementName = "LogItem")]
        public LogItem[] LogItems
        {
            get { return m_Items; }
            set { m_Items = value; }
        }
    }
}
