/*
 * Defines the XML shapes for auto-time mapping data. A single mapping carries an id, an update
 * sequence number, an action, a category, a task code and a deleted flag. A list document carries
 * a version, a maximum sequence number and an array of mapping ids. A multi document carries many
 * mapping records. XmlSerializer reads and writes each property under the element name in its
 * attribute, so changing those names changes which XML elements are matched.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Leap.Timesheet.ObjectModel
{
    #region LaAutoTimeMapping

    [XmlRoot("AutoTime_Code")]
    public class LaAutoTimeMapping
    {
        private int _id;
        private int _updateSequenceNumber;
        private string _action;
        private string _category;
        private string _taskCode;
        private int _deleted;

        [XmlElement("AT_CodeUnique")]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [XmlElement("AT_UpdateSeqNum")]
        public int UpdateSequenceNumber
        {
            get { return _updateSequenceNumber; }
            set { _updateSequenceNumber = value; }
        }

        [XmlElement("AT_Action")]
        public string Action
        {
            get { return _action; }
            set { _action = value; }
        }

        [XmlElement("AT_Category")]
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        [XmlElement("AT_TaskCode")]
        public string TaskCode
        {
            get { return _taskCode; }
            set { _taskCode = value; }
        }

        [XmlElement("AT_Deleted")]
        public int Deleted
        {
            get { return _deleted; }
            set { _deleted = value; }
        }


        /// <summary>
        /// This property is excluded from the XML. It treats any positive Deleted value as deleted,
        /// and zero or negative values as live.
        /// </summary>
        [XmlIgnore]
        public bool IsDeleted
        {
            get
            {
                return this.Deleted > 0;
            }
        }
    }

    #endregion

    #region LaAutoTimeMappingList

    [XmlRoot("LAC_Autotime_CodesList")]
    public class LaAutoTimeMappingList
    {
        private float _version;
        private Int32 _maxSequenceNumber;

        #region XML Properties

        [XmlElement("Version")]
        public float Version
        {
            get { return _version; }
            set { _version = value; }
        }

        [XmlElement("ATCodes_MaxUpdateSeqNum")]
        public Int32 MaxSequenceNumber
        {
            get { return _maxSequenceNumber; }
            set { _maxSequenceNumber = value; }
        }

        /// <summary>
        /// The ids are written as an AT_CodesList element holding repeated ATCode_CU items.
        /// </summary>
        [XmlArray("AT_CodesList")]
        [XmlArrayItem("ATCode_CU")]
        public int[] List
        {
            get { return list; }
            set { list = value; }
        }

        #endregion

        /// <summary>
        /// This field has no initializer, so List is null until it is assigned or filled by
        /// deserialization.
        /// </summary>
        private Int32[] list;
    }

    #endregion

    #region LaAutoTimeMappingMultiple

    [XmlRoot("ATCodes_Multi")]
    public class LaAutoTimeMappingMultiple
    {
        /// <summary>
        /// The list starts empty rather than null, so Mappings can be enumerated even when no
        /// records were read.
        /// </summary>
        private List<LaAutoTimeMapping> _mappings =
            new List<LaAutoTimeMapping>();

        /// <summary>
        /// A bare XmlElement on a list places each mapping directly under ATCodes_Multi as a
        /// repeated AutoTime_Code element, with no wrapping element.
        /// </summary>
        [XmlElement(typeof(LaAutoTimeMapping), ElementName = "AutoTime_Code")]
        public List<LaAutoTimeMapping> Mappings
        {
            get { return _mappings; }
            set { _mappings = value; }
        }
    }

    #endregion
}
