using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    #region Class

    /// <summary>
    /// To hold each XML code section as a class object in Memory. 
    /// </summary>
    [Serializable]
    [XmlRoot("LogItem")]
    public class LogItem
    {
        #region Properties

        /// <summary>
        /// Gets or sets the DateTime element of the LogItem.
        /// </summary>
        [XmlElement("DateTime")]
        public string DateTime { get; set; }

        /// <summary>
        /// Gets or sets the Type element of the LogItem.
        /// </summary>
        [XmlElement("Type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the Message element of the LogItem.
        /// </summary>
        [XmlElement("Message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the LogException element of the LogItem.
        /// </summary>
        [XmlElement(typeof(LogException), ElementName = "Exception")]
        public LogException LogException { get; set; }


        /// <summary>
        /// Parses the DateTime text with the current culture; text that cannot be parsed gives
        /// DateTime.MinValue instead of an exception.
        /// </summary>
        public System.DateTime Date
        {
            get
            {
                System.DateTime tmpDate = new System.DateTime();

                System.DateTime.TryParse(DateTime, out tmpDate);

                return tmpDate;
            }
        }

        #endregion
    }

    #endregion
}
