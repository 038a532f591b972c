using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Timesheet request wrapping a single PerformAction element.
    /// </summary>
    [XmlRoot("Timesheet")]
    public class LaRequestAction
    {
        [XmlElement("PerformAction")]
        public LaPerformAction PerformAction { get; set; }
    }

    /// <summary>
    /// Sync filter; each element is omitted from the XML when its value is null.
    /// </summary>
    [XmlRoot("PerformAction")]
    public class LaPerformAction
    {
        // The syncronisation should export time entries that belong to this users with this matter
        [XmlElement("Matter")]
        public string MatterFileNumber { get; set; }

        // The syncronisation should export time entries that belong to this users with supplied record type
        [XmlElement("RecordType")]
        public string RecordType { get; set; }
  
    }
}
