using System;
using System.Linq;
using System.Net;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel.DataObjects
{
    /// <summary>
    /// To hold each XML code section as a class object in Memory. 
    /// </summary>
    [Serializable]
    [XmlRoot("RequestItem")]
    public sealed class RequestItem
    {
        #region Class Member Declarations

        #region Fields

        /// <summary>
        /// Fields start empty rather than null so unset values still serialize as elements.
        /// </summary>
        private string m_UUID = string.Empty;
        private string m_Time = string.Empty;
        private string m_Status = string.Empty;
        private string m_Messages = string.Empty;
        private int m_OrderNumber;
        private string m_AppSource = string.Empty;
        private string m_LacSequenceNumber = string.Empty;
        private string m_TsSequenceNumber = string.Empty;
        private string m_ServerAction = string.Empty;
        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the UUID information of the this item.
        /// </summary>
        [XmlElement("UUID")]
        public string UUID
        {
            get { return m_UUID; }
            set { m_UUID = value; }
        }

        /// <summary>
        /// Gets or sets the MachineName information of the this item.
        /// </summary>
        [XmlElement("MachineName")]
        public string MachineName
        {
            // Always reports the local machine at serialization time; the empty setter discards
            // any deserialized value.
            get
            {
                // Any failure reading the name gives "UNKNOWN".
                string sTempValue = "UNKNOWN";
                try
                {
                    sTempValue = Environment.MachineName;
                }
                catch
                {
                    sTempValue = "UNKNOWN";
                }

                // Return the machine name
                return sTempValue;
            }
            set { }
        }

        /// <summary>
        /// Gets or sets the IPAddress information of the this item.
        /// </summary>
        [XmlElement("IPAddress")]
        public string IPAddress
        {
            get
            {
                string sTempValue = "UNKNOWN";
                try
                {
                    // Takes the first resolved address, which may be IPv4 or IPv6 depending on
                    // resolver order.
                    IPAddress[] lstOfIPAddress = Dns.GetHostAddresses(Environment.MachineName);

                    if (lstOfIPAddress != null)
                    {
                        if (lstOfIPAddress.Length > 0)
                        {
                            sTempValue = lstOfIPAddress.ElementAt(0).ToString();
                        }
                    }
                }
                catch
                {
                    sTempValue = "UNKNOWN";
                }

                // Return the IP address
                return sTempValue;
            }
            // Empty setter lets XmlSerializer include this property while ignoring read values.
            set { }
        }

        /// <summary>
        /// Gets or sets the ActiveUser information of the this item.
        /// </summary>
        [XmlElement("ActiveUser")]
        public string ActiveUser
        {
            // Reports the current application user; null user or any exception gives "UNKNOWN".
            get
            {
                string sTempValue = "UNKNOWN";
                try
                {
                    if (Application.Instance.ActiveUser != null)
                    {
                        sTempValue = Application.Instance.ActiveUser.Username;
                    }
                }
                catch
                {
                    sTempValue = "UNKNOWN";
                }

                // Return the User Name
                return sTempValue;
            }
            // Deserialized values are discarded, so the getter always reflects this session.
            set { }
        }

        /// <summary>
        /// Gets or sets the time information of the this item.
        /// </summary>
        [XmlElement("Time")]
        public string Time
        {
            get { return m_Time; }
            set { m_Time = value; }
        }

        /// <summary>
        /// Gets or sets the status information of the this item.
        /// </summary>
        [XmlElement("Status")]
        public string Status
        {
            get { return m_Status; }
            set { m_Status = value; }
        }

        /// <summary>
        /// Gets or sets the messages information of the this item.
        /// </summary>
        [XmlElement("Messages")]
        public string Messages
        {
            get { return m_Messages; }
            set { m_Messages = value; }
        }

        /// <summary>
        /// Gets or sets the order number information of the this item.
        /// </summary>
        [XmlElement("OrderNumber")]
        public int OrderNumber
        {
            get { return m_OrderNumber; }
            set { m_OrderNumber = value; }
        }

        /// <summary>
        /// Gets or sets the application source name of the this item.
        /// </summary>
        [XmlElement("AppSource")]
        public string AppSource
        {
            get { return m_AppSource; }
            set { m_AppSource = value; }
        }

        /// <summary>
        /// Gets or sets the server action of the this item.
        /// </summary>
        [XmlElement("ServerAction")]
        public string ServerAction
        {
            get { return m_ServerAction; }
            set { m_ServerAction = value; }
        }

        /// <summary>
        /// Gets or sets the timesheet sequence number of the this item.
        /// </summary>
        [XmlElement("TsSequenceNumber")]
        public string TsSequenceNumber
        {
            get { return m_TsSequenceNumber; }
            set { m_TsSequenceNumber = value; }
        }

        /// <summary>
        /// Gets or sets the LAC sequence number name of the this item.
        /// </summary>
        [XmlElement("LacSequenceNumber")]
        public string LacSequenceNumber
        {
            get { return m_LacSequenceNumber; }
            set { m_LacSequenceNumber = value; }
        }

        #endregion
    }
}
