/*
 * Defines the XML shapes for trust accounts. A TrustAccount_Multi wrapper holds repeated
 * TrustAccount elements. Each account carries an id, a sequence number, a short name, BSB and
 * account numbers, an account name, a bank, a branch and a state.
 */
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    #region LaTrustAccountMultiple

    [XmlRoot("TrustAccount_Multi")]
    public class LaTrustAccountMultiple
    {
        /// <summary>
        /// The array starts empty, so TrustAccounts returns an empty array rather than null until
        /// it is assigned.
        /// </summary>
        private LaTrustAccount[] _trustAccounts = new LaTrustAccount[] { };

        [XmlElement(typeof(LaTrustAccount), ElementName = "TrustAccount")]
        public LaTrustAccount[] TrustAccounts
        {
            get { return _trustAccounts; }
            set { _trustAccounts = value; }
        }

    }
    #endregion

    #region LaTrustAccount

    [XmlRoot("TrustAccount")]
    public class LaTrustAccount
    {
        [XmlElement("TA_CodeUnique")]
        public int ExternalId { get; set; }

        [XmlElement("TA_UpdateSeqNum")]
        public int SeqNumber { get; set; }

        [XmlElement("TA_ShortName")]
        public string ShortName { get; set; }

        /// <summary>
        /// The BSB number is kept as text.
        /// </summary>
        [XmlElement("TA_BSB_Number")]
        public string BsbNumber { get; set; }

        /// <summary>
        /// The account number is an int, so its element must parse as a whole number. Leading zeros
        /// are not kept.
        /// </summary>
        [XmlElement("TA_Account_Number")]
        public int AccountNumber { get; set; }

        [XmlElement("TA_Account_Name")]
        public string AccountName { get; set; }

        [XmlElement("TA_Bank")]
        public string Bank { get; set; }

        [XmlElement("TA_Branch")]
        public string Branch { get; set; }

        [XmlElement("TA_State")]
        public string State { get; set; }
    }

    #endregion
}
