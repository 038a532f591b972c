/*
 * Maps the client list document for XmlSerializer: a float version, the maximum update sequence
 * number and an array of client code uniques.
 */
namespace Leap.Timesheet.ObjectModel
{
    using System;
    using System.Xml.Serialization;

    [XmlRoot("LAC_TimeSheet_ClientsList")]
    public class LaClientList
    {
        #region Fields

        float version;
        int maxSeqNum;
        int[] list;

        #endregion // Fields

        #region Properties

        [XmlElement("Version")]
        public float Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }
        [XmlElement("Client_MaxUpdateSeqNum")]
        public int MaxSequenceNumber
        {
            get
            {
                return maxSeqNum;
            }
            set
            {
                maxSeqNum = value;
            }
        }
        /// <summary>
        /// XmlArray puts one ClientsList element around the ClientCU items. With no default value,
        /// the array stays null when the XML has no such element.
        /// </summary>
        [XmlArray("ClientsList")]
        [XmlArrayItem("ClientCU")]
        public int[] List
        {
            get
            {
                return this.list;
            }
            set
            {
                this.list = value;
            }
        }

        #endregion // Properties
    }
}
