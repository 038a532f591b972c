/*
 * A log-on reply carrying the staff record and a connection id, serialized under a LaLogOnResponse
 * root with the staff in a Staff element.
 */
using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    [Serializable]
    [XmlRoot("LaLogOnResponse")]
    public class LaLogOnResponse
    {
        private LaStaff _laStaff;
    	private Int32 _connectionId;

        [XmlElement("Staff", typeof(LaStaff))]
        public LaStaff LaStaff
        {
            get { return _laStaff; }
            set { _laStaff = value; }
        }

        [XmlElement("ConnectionId")]
        public Int32 ConnectionId
        {
            get { return _connectionId; }
            set { _connectionId = value; }
        }

        /// <summary>
        /// Stores both values as given, without any checks.
        /// </summary>
        public LaLogOnResponse(LaStaff staff, Int32 connectionId)
        {
            _laStaff = staff;
            _connectionId = connectionId;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before it sets
        /// the properties.
        /// </summary>
        public LaLogOnResponse()
        {
        }
    }
}
