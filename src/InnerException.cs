using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    #region Class

    /// <summary>
    /// To hold each XML code section as a class object in Memory. 
    /// </summary>
    [Serializable]
    [XmlRoot("InnerException")]
    public class InnerException
    {
        #region Properties

        /// <summary>
        /// Gets or sets the Type element of the LogInnerException.
        /// </summary>
        [XmlElement("Type")]
        public string Type { get; set; }
        /// <summary>
        /// Gets or sets the Message element of the LogInnerException.
        /// </summary>
        [XmlElement("Message")]
        public string Message { get; set; }

        #endregion
    }

    #endregion
}
