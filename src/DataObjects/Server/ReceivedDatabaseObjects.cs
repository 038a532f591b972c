/*
 * Declares the XML-serializable types exchanged with the server: credentials sent with requests,
 * per-entity maximum sequence numbers, code unique lists, and save responses with their per-record
 * pairs. XmlRoot and XmlElement attributes fix the element names on the wire, so property names
 * can change freely but element names must match what the other side writes. Arrays start empty
 * rather than null, so code can loop over a fresh instance without checks. Every type has a public
 * parameterless constructor, which XmlSerializer needs in order to create instances while reading.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace Leap.Timesheet.ObjectModel.DataObjects.Server
{
    #region Authentication (CLASS)
    /// <summary>
    /// [Serializable] enables runtime serialization, and XmlRoot sets the element name used when
    /// this object is the document root.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("Authentication")]
    public class Authentication
    {
        /// <summary>
        /// With these defaults a fresh object writes all three elements; XmlSerializer would omit
        /// null strings instead of writing them as empty elements.
        /// </summary>
        public Authentication()
        {
            FirmCode = 0;
            UserName = string.Empty;
            Password = string.Empty;
        }

        #region FirmCode
        [XmlElement("FirmCode")]
        public int FirmCode { get; set; }
        #endregion
        #region UserName
        [XmlElement("UserName")]
        public string UserName { get; set; }
        #endregion
        #region Password
        [XmlElement("Password")]
        public string Password { get; set; }
        #endregion
    }
    #endregion
    #region CodeUnique for Multiples (CLASS)

    /// <summary>
    /// One entry of a code unique list, pairing an int code unique with a Size value.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("CodeUniqueItem")]
    public class CodeUniqueItem
    {
        #region CodeUnique
        [XmlElement("CodeUnique")]
        public int CodeUnique { get; set; }
        #endregion
        #region Size (in Bytes)
        [XmlElement("Size")]
        public int Size { get; set; }
        #endregion
    }
    #endregion
    #region CodeUnique for Multiples (Collection)
    /// <summary>
    /// Wrapper that lets a list of CodeUniqueItem entries serialize under a single CodeUnique_Multi
    /// root.
    /// </summary>
    [Serializable]
    [XmlRoot("CodeUnique_Multi")]
    public class CodeUniqueMultiple
    {
        public CodeUniqueMultiple()
        {
            // Starts empty, so a new instance can be enumerated or serialized without a null
            // check.
            CodeUniqueItems = new CodeUniqueItem[0];
        }

        /// <summary>
        /// XmlElement on an array flattens it: each item is written as a repeated CodeUniqueItem
        /// element directly inside the root, with no enclosing array element.
        /// </summary>
        [XmlElement(typeof(CodeUniqueItem), ElementName = "CodeUniqueItem")]
        public CodeUniqueItem[] CodeUniqueItems { get; set; }
    }

    #endregion
}

namespace Leap.Timesheet.ObjectModel.DataObjects.Server
{
    #region ResponseMessage (CLASS)
    /// <summary>
    /// There is no [Serializable] attribute here; XmlSerializer does not need it, only the public
    /// parameterless constructor below.
    /// </summary>
    [XmlRootAttribute("ResponseMessage")]
    public class ResponseMessage
    {
        public ResponseMessage()
        {
        }

        /// <summary>
        /// Builds a reply that carries just an error code and an empty pair list.
        /// </summary>
        public ResponseMessage(int errCode)
        {
            ErrorCode = errCode;
        }
        #region ErrorCode
        [XmlElement("ErrorCode")]
        public int ErrorCode { get; set;}
        #endregion
        #region FirmCodeUniqueS (LIST OfTs)
        /// <summary>
        /// The backing array starts empty, so a response built with either constructor has zero
        /// pairs rather than null.
        /// </summary>
        private FirmCodeUniquePair[] firmCUs = new FirmCodeUniquePair[] {};
        /// <summary>
        /// Flattened like CodeUniqueItems: each pair becomes a FirmCodeUnique element placed
        /// directly inside ResponseMessage.
        /// </summary>
        [XmlElement(typeof(FirmCodeUniquePair),ElementName = "FirmCodeUnique") ]
        public FirmCodeUniquePair[] FirmCodeUniques
        {
            get
            {
                return firmCUs;
            }
            set
            {
                firmCUs = value;
            }
        }
        #endregion
    }
    #endregion
    #region SequenceNumbers (CLASS)
    /// <summary>
    /// Holds one maximum sequence number per synchronised data kind, so GetMaxSeqNumbers can return
    /// them all in a single object.
    /// </summary>
    [Serializable]
    [XmlRootAttribute("SequenceNumbers")]
    public class SequenceNumbers
    {
        /// <summary>
        /// new Int32() is simply zero, so every counter reads 0 until it is set or deserialized.
        /// </summary>
        private int _profileSeqNum = new Int32();
        private int _timeEntriesSeqNum = new Int32();
        private int _costRecoverySequenceNumber = new Int32();
        private int _mattersSeqNum = new Int32();
        private int _matterFinancialSyncNumber = new Int32();
        private int _staffSeqNum = new Int32();
        private int _taskSeqNum = new Int32();
        private int _clientSeqNum = new Int32();
        private int _matterTypeSeqNum = new Int32();
        private int _matterCatSeqNum = new Int32();
        private int _specialFeeSequenceNumber = new Int32();

        private int _clientSpecialFeeSequenceNumber = new Int32();
        private int _paymentMethodSequenceNumber = new Int32();
        
        #region TaskProfileSequenceNumber
        /// <summary>
        /// The element name differs from the property name: XML carrying TaskCodeProfiles_MaxSeqNum
        /// fills TaskProfileSequenceNumber, so renaming the property leaves the wire format
        /// unchanged.
        /// </summary>
        [XmlElement("TaskCodeProfiles_MaxSeqNum")]
        public int TaskProfileSequenceNumber 
        { 
            get { return _profileSeqNum; } 
            set { _profileSeqNum = value; } 
        } 
        #endregion
        #region LaTimeEntrySequenceNumber
        [XmlElement("TimeEntries_MaxSeqNum")]
        public int LaTimeEntrySequenceNumber 
        {
            get { return _timeEntriesSeqNum; }
            set { _timeEntriesSeqNum = value; }
        }

        #endregion
        #region LaCostRecoverySequenceNumber
        [XmlElement("CostRecovery_MaxSeqNum")]
        public int LaCostRecoverySequenceNumber 
        {
            get { return _costRecoverySequenceNumber; }
            set { _costRecoverySequenceNumber = value; }
        }

        #endregion
        #region MatterSequenceNumber
        [XmlElement("Matters_MaxSeqNum")]
        public int MatterSequenceNumber 
        {
            get { return _mattersSeqNum; }
            set { _mattersSeqNum = value; }
        }
        #endregion
        #region MatterFinancialsSequenceNumber
        [XmlElement("MattersFinancial_MaxSeqNum")]
        public int MatterFinancialsSequenceNumber
        {
            get { return _matterFinancialSyncNumber; }
            set { _matterFinancialSyncNumber = value; }
        }
        #endregion
        #region StaffSequenceNumber
        [XmlElement("Staff_MaxSeqNum")]
        public int StaffSequenceNumber 
        {
            get { return _staffSeqNum; }
            set { _staffSeqNum = value; }
        }
        #endregion
        #region TaskSequenceNumber
        [XmlElement("TaskCodes_MaxSeqNum")]
        public int TaskSequenceNumber 
        {
            get { return _taskSeqNum; }
            set { _taskSeqNum = value; }
        }
        #endregion
        #region ClientSequenceNumber
        [XmlElement("Client_MaxSeqNum")]
        public int ClientSequenceNumber
        {
            get { return _clientSeqNum; }
            set { _clientSeqNum = value; }
        }
        #endregion
        #region MatterTypeSequenceNumber
        [XmlElement("MatterType_MaxSeqNum")]
        public int MatterTypeSequenceNumber
        {
            get { return _matterTypeSeqNum; }
            set { _matterTypeSeqNum = value; }
        }
        #endregion
        #region MatterCategorySequenceNumber
        [XmlElement("MatterCategory_MaxSeqNum")]
        public int MatterCategorySequenceNumber
        {
            get { return _matterCatSeqNum; }
            set { _matterCatSeqNum = value; }
        }
        #endregion
        #region SpecialFeeSequenceNumber
        [XmlElement("SpecialFeeSchedule_MaxSeqNum")]
        public int SpecialFeeSequenceNumber
        {
            get { return _specialFeeSequenceNumber; }
            set { _specialFeeSequenceNumber = value; }
        }
        #endregion
        #region ClientSpecialFeeSequenceNumber
        [XmlElement("Client_SpecialFees_MaxSeqNum")]
        public int ClientSpecialFeeSequenceNumber
        {
            get { return _clientSpecialFeeSequenceNumber; }
            set { _clientSpecialFeeSequenceNumber = value; }
        }
        #endregion
        #region PaymentMethodSequenceNumber
        [XmlElement("PaymentMethod_MaxSeqNum")]
        public int PaymentMethodSequenceNumber
        {
            get { return _paymentMethodSequenceNumber; }
            set { _paymentMethodSequenceNumber = value; }
        }
        #endregion
        #region New for v1.6.0 (7/4/2007)

        #region TsTimeEntrySequenceNumber
        /// <summary>
        /// These auto-properties behave like the field-backed ones above: they default to 0 and
        /// serialize under the given element name.
        /// </summary>
        [XmlElement("TsTimeEntries_MaxSeqNum")]
        public int TsTimeEntrySequenceNumber { get; set; }
        #endregion
        #region TsCostRecoverySequenceNumber
        [XmlElement("TsCostRecoveries_MaxSeqNum")]
        public int TsCostRecoverySequenceNumber { get; set; }
        #endregion
        #region New for v2.0.6 (23/07/2008)
        /// <summary>
        /// Kept apart from TimeEntries_MaxSeqNum and CostRecovery_MaxSeqNum, so each invoice-status
        /// number travels in its own element.
        /// </summary>
        private int m_TimeEntryInvStatusSeqNumber = new Int32();
        [XmlElement("TimeEntriesInvStatus_MaxSeqNum")]
        public int TimeEntryInvStatusSeqNumber
        {
            get { return m_TimeEntryInvStatusSeqNumber; }
            set { m_TimeEntryInvStatusSeqNumber = value; }
        }
        private int m_CostRecoveryInvStatusSeqNumber = new Int32();
        [XmlElement("CostRecoveriesInvStatus_MaxSeqNum")]
        public int CostRecoveryInvStatusSeqNumber
        {
            get { return m_CostRecoveryInvStatusSeqNumber; }
            set { m_CostRecoveryInvStatusSeqNumber = value; }
        }
        #endregion
        #endregion
    } 
    #endregion
}

namespace Leap.Timesheet.ObjectModel.DataObjects.Server
{
    /// <summary>
    /// One per-record result inside ResponseMessage, carrying its own error code alongside firm
    /// code, code unique, UUID and two sequence numbers.
    /// </summary>
    [XmlRootAttribute("FirmCodeUnique")]
    public class FirmCodeUniquePair
    {
        #region ErrorCode
        [XmlElement("ErrorCode")]
        public int ErrorCode { get; set;}
        #endregion
        #region FirmCode
        [XmlElement("FirmCode")]
        public int FirmCode { get; set;}
        #endregion
        #region CodeUnique
        [XmlElement("CodeUnique")]
        public int CodeUnique { get; set;}
        #endregion
        #region UuidString
        [XmlElement("Uuid")]
        public string UuidString { get; set;}
        #endregion
        #region TsSeqNumber
        /// <summary>
        /// A long, while LacSeqNumber is an int, so values above Int32.MaxValue fit only in this
        /// field.
        /// </summary>
        [XmlElement("TsSeqNumber")]
        public long TsSeqNumber { get; set;}
        #endregion
        #region LacSeqNumber
        [XmlElement("LacSeqNumber")]
        public int LacSeqNumber { get; set;}
        #endregion
        #region InvStatusSeqNumber
        /// <summary>
        /// It has no XmlElement attribute, but XmlSerializer still writes it as a public read-write
        /// property, using its own name InvStatusSeqNumber.
        /// </summary>
        public int InvStatusSeqNumber { get; set;}
        #endregion
    }
}
