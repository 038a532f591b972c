/*
 * Maps one Client_SpecialFees record for XmlSerializer. It holds its own code unique and update
 * sequence number, the client id and short name, a matter id, a special fee id and a deleted flag,
 * all as plain read/write properties with no checks.
 */
namespace Leap.Timesheet.ObjectModel
{
    using System.Xml.Serialization;

    [XmlRoot("Client_SpecialFees")]
    public class LaClientSpecialFee
    {
        #region Fields

        private int _id;
        private int _sequenceNumber;
        private int _clientId;
        private string _clientShortName;
        private int _specialFeeId;
        private int _isDeleted;
        private int _matterId;

        #endregion // Fields

        #region Properties

        [XmlElement("CSF_CodeUnique")]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [XmlElement("CSF_UpdateSeqNum")]
        public int SequenceNumber
        {
            get { return _sequenceNumber; }
            set { _sequenceNumber = value; }
        }

        [XmlElement("CSF_ClientCU")]
        public int ClientId
        {
            get { return _clientId; }
            set { _clientId = value; }
        }

        [XmlElement("CSF_Matter_CU")]
        public int MatterId
        {
            get { return _matterId; }
            set { _matterId = value; }
        }

        /// <summary>
        /// The short name is carried as its own element next to ClientId; nothing here keeps the
        /// two in agreement.
        /// </summary>
        [XmlElement("CSF_ClientShortName")]
        public string ClientShortName
        {
            get { return _clientShortName; }
            set { _clientShortName = value; }
        }

        [XmlElement("CSF_SpecialFee_CU")]
        public int SpecialFeeId
        {
            get { return _specialFeeId; }
            set { _specialFeeId = value; }
        }

        /// <summary>
        /// The deleted flag is the raw int from the XML, as in LaClient.
        /// </summary>
        [XmlElement("CSF_Deleted")]
        public int IsDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        #endregion // Properties
    }
}
