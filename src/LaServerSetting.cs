/*
 * Serializable server settings read from a LacServerSetting XML document. They include the firm
 * code, feature flags, the default unit length, the current version text, warning thresholds and
 * an address string.
 */
using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    [Serializable]
    [XmlRoot("LacServerSetting")]
    public class LaServerSetting
    {
        [XmlElement("FirmCode")]
        public Int32 FirmCode { get; set; }

        [XmlElement("AllowFirmTimeMatters")]
        public Boolean AllowFirmTimeMatters { get; set; }

        [XmlElement("DefaultUnitLength")]
        public Int32 DefaultUnitLength { get; set; }

        [XmlElement("CurrentVersion")]
        public String CurrentVersion { get; set; }

        /// <summary>
        /// This property has only a getter, so XmlSerializer skips it.
        /// </summary>
        public DateTime CurrentVersionDateTime
        {
            get
            {
                DateTime returnDate = new DateTime();
                // The version text is parsed with DateTime.TryParse in the current culture. If the
                // text is null or cannot be parsed, the out value becomes DateTime.MinValue, and
                // that is returned.
                DateTime.TryParse(this.CurrentVersion, out returnDate);
                return returnDate;
            }
        }

        [XmlElement("AutoLogon")]
        public Boolean AutoLogon { get; set; }

        [XmlElement("TaskRequired")]
        public Boolean TaskRequired { get; set; }

        /// <summary>
        /// The two warning thresholds are stored as an amount and a whole-number percent. Nothing
        /// in this class uses them.
        /// </summary>
        [XmlElement("WarnWithinAmount")]
        public Decimal WarnWithinAmount { get; set; }

        [XmlElement("WarnWithinPercent")]
        public Int32 WarnWithinPercent { get; set; }

        [XmlElement("LacAddress")]
        public String LacAddress
        {
            get; set;
        }
    }
}
