using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    #region Class

    /// <summary>
    /// To hold each XML code section as a class object in Memory. 
    /// </summary>
    [Serializable]
    [XmlRoot("Exception")]
    public class LogException
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Type element of the LogException.
        /// </summary>
        [XmlElement("Type")]
        public string Type { get; set; }

        /// <summary>
        /// Gets or sets the Message element of the LogException.
        /// </summary>
        [XmlElement("Message")]
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the StackTrace element of the LogException.
        /// </summary>
        [XmlElement("StackTrace")]
        public string StackTrace { get; set; }

        /// <summary>
        /// Gets or sets the InnerException element of the LogException.
        /// </summary>
        [XmlElement(typeof(InnerException), ElementName = "InnerException")]
        public InnerException LogInnerException { get; set; }

        #endregion
    }

    #endregion
}
