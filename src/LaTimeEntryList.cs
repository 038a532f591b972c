/*
 * Describes an XML document listing time entry ids, together with a version and two maximum update
 * sequence numbers. It holds no logic; XmlSerializer fills it and reads it through the properties.
 */
using System;
using System.Collections.Generic;
using Leap.Timesheet.ObjectModel.DataObjects;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    [XmlRoot("LAC_TimeSheet_TimeEntriesList")]
    public class LaTimeEntryList
    {
        private float version;
        private int maxSeqNum;
        private int invoiceMaxSeqNum;

        private int[] list;

        [XmlElement("Version")]
        public float Version
        {
            get 
            {
                return this.version;
            }
            set
            {
                this.version = value;
            }
        }

        [XmlElement("TE_MaxUpdateSeqNum")]
        public int MaxSequenceNumber
        {
            get
            {
                return this.maxSeqNum;
            }
            set
            {
                this.maxSeqNum = value;
            }
        }

        [XmlElement("TE_InvStatus_MaxUpdateSeqNum")]
        public int InvoiceMaxSequenceNumber
        {
            get
            {
                return this.invoiceMaxSeqNum;
            }
            set
            {
                this.invoiceMaxSeqNum = value;
            }
        }

        /// <summary>
        /// Each id is written as its own TimeEntryCU child inside a TimeEntriesList wrapper
        /// element.
        /// </summary>
        [XmlArray("TimeEntriesList")]
        [XmlArrayItem("TimeEntryCU")]
        public int[] List
        {
            get
            {
                return list;
            }
            set
            {
                list = value;
            }
        }
    }
}
