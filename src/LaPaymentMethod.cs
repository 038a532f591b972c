/*
 * Defines the XML shapes for payment methods. A PaymentMethod_Multi wrapper holds its array as
 * repeated PaymentMethod elements. Each method carries a unique code, an update sequence number, a
 * name, and a method type id and name.
 */
using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    #region LaPaymentMethodMultiple

    [XmlRoot("PaymentMethod_Multi")]
    public class LaPaymentMethodMultiple
    {
        /// <summary>
        /// The array starts empty, so the property returns an empty array rather than null until it
        /// is assigned.
        /// </summary>
        private LaPaymentMethod[] _laPaymentMethods = new LaPaymentMethod[] { };

        /// <summary>
        /// The XML element name comes from this attribute, not from the property name.
        /// </summary>
        [XmlElement(typeof(LaPaymentMethod), ElementName = "PaymentMethod")]
        public LaPaymentMethod[] LayPaymentMethods
        {
            get { return _laPaymentMethods; }
            set { _laPaymentMethods = value;}
        }
    }
    #endregion
    
    
    #region LaPaymentMethod

    [XmlRoot("PaymentMethod")]
    public class LaPaymentMethod
    {
        private Int32 _codeUnique;
        private Int32 updateSeqNum;
        private String _name;
    	private Int32 _methodTypeId;
        private String _methodTypeName;

        [XmlElement("PM_CodeUnique")]
        public Int32 CodeUnique
        {
            get { return _codeUnique; }
            set { _codeUnique = value; }
        }

        /// <summary>
        /// The update sequence number is only stored here; nothing in this class compares or orders
        /// by it.
        /// </summary>
        [XmlElement("PM_UpdateSeqNum")]
        public Int32 UpdateSequenceNumber
        {
            get { return updateSeqNum; }
            set { updateSeqNum = value; }
        }

        [XmlElement("PM_Name")]
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// The type id and type name are carried side by side, and nothing here checks that they
        /// agree.
        /// </summary>
        [XmlElement("PM_MethodType_ID")]
        public Int32 MethodTypeId
        {
            get { return _methodTypeId; }
            set { _methodTypeId = value; }
        }

        [XmlElement("PM_MethodType_Name")]
        public String MethodTypeName
        {
            get { return _methodTypeName; }
            set { _methodTypeName = value; }
        }
        
    }
    #endregion
}
