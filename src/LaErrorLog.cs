/*
 * A serializable error report whose properties map to the elements of an LACOLS_ErrorLog XML
 * document. The properties are the security and firm codes, the date and time as text, the
 * application name and version, the error code and message, and the machine name and OS. Only the
 * ErrorMessage setter does any work: it caps the stored text at 30000 characters through
 * GeneralUtilities.CropText. All other properties store exactly what they are given.
 */
using System;
using System.Xml.Serialization;
using Leap.Timesheet.Common;

namespace Leap.Timesheet.ObjectModel
{
    /// <summary>
    /// Errorlog object that access the errorlog web service
    /// </summary>
    [Serializable]
    [XmlRoot("LACOLS_ErrorLog")]
    public class LaErrorLog
    {
        /// <summary>
        /// All fields are plain strings with no defaults, so any property not assigned is left out
        /// or empty when the object is serialized.
        /// </summary>
        private string _securityCode;
        private string _firmCode;
        /// <summary>
        /// The date and time are kept as caller-formatted strings, and nothing in this class parses
        /// or validates them.
        /// </summary>
        private string _date;
        private string _time;
        private string _applicationName;
        private string _applicationVersion;
        /// <summary>
        /// The error code is text, not a number, so any format supplied by the caller is kept
        /// unchanged.
        /// </summary>
        private string _errorCode;
        private string _errorMsg;
        private string _machineName;
        private string _machineOS;

        /// <summary>
        /// Security code of the this object
        /// </summary>
        [XmlElement("SecurityCode")]
        public String SecurityCode
        {
            get { return _securityCode; }
            set { _securityCode= value; }
        }

        /// <summary>
        /// FirmCode
        /// </summary>
        [XmlElement("Client_FirmCode")]
        public String FirmCode
        {
            get { return _firmCode; }
            set { _firmCode= value; }
        }

        /// <summary>
        /// errorlog Date
        /// </summary>
        [XmlElement("Error_Date")]
        public String Date
        {
            get { return _date; }
            set { _date= value; }
        }

        /// <summary>
        /// Errorlog Time
        /// </summary>
        [XmlElement("Error_Time")]
        public String Time
        {
            get { return _time; }
            set { _time= value; }
        }

        /// <summary>
        /// Application name
        /// </summary>
        [XmlElement("Application_Name")]
        public String ApplicationName
        {
            get { return _applicationName; }
            set { _applicationName= value; }
        }

        /// <summary>
        /// Application Version
        /// </summary>
        [XmlElement("Application_Version")]
        public String ApplicationVersion
        {
            get { return _applicationVersion; }
            set { _applicationVersion= value; }
        }

        /// <summary>
        /// Error code
        /// </summary>
        [XmlElement("Error_Code")]
        public String ErrorCode
        {
            get { return _errorCode; }
            set { _errorCode= value; }
        }

        /// <summary>
        /// Error message
        /// </summary>
        [XmlElement("Error_Message")]
        public String ErrorMessage
        {
            get { return _errorMsg; }
            set
            {
                // The value must not be null, because its Length is read first. Longer text goes
                // to CropText with start 0 and length 30000. A message of exactly 30000 characters
                // is kept as given.
                if (value.Length > 30000) {
                    _errorMsg = GeneralUtilities.CropText(value, 0, 30000);
                } else {
                    // Messages of 30000 characters or fewer are stored unchanged.
                    _errorMsg = value;
                }
            }
        }

        /// <summary>
        /// Machine Name
        /// </summary>
        [XmlElement("Machine_Name")]
        public String MachineName
        {
            get { return _machineName; }
            set { _machineName= value; }
        }

        /// <summary>
        /// Machine OS
        /// </summary>
        [XmlElement("Machine_OS")]
        public String MachineOS
        {
            get { return _machineOS; }
            set { _machineOS= value; }
        }
    }
}
