/*
 * Maps XML attributes of a "Timesheet" element onto server details. Address combines IPAddress and
 * PortNumber through Get4DAddress. IsRunning is kept as a string.
 */
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    [XmlRoot("Timesheet")]
    [System.Serializable()]
    public class LaNewServerSetting
    {
        [XmlAttribute("IPAddress")]
        public string IPAddress { get; set; }

        [XmlAttribute("MachineName")]
        public string MachineName { get; set; }

        [XmlAttribute("PortNumber")]
        public int PortNumber { get; set; }

        /// <summary>
        /// Has only a getter, so XmlSerializer neither writes nor reads it.
        /// </summary>
        public string Address
        {
            get { return Common.GeneralUtilities.Get4DAddress(IPAddress, PortNumber.ToString()); }
        }

        [XmlAttribute("IsRunning")]
        public string IsRunning { get; set; }

        [XmlAttribute("Type")]
        public string Type { get; set; }

    }
 }
