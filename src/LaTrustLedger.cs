/*
 * Defines the XML shapes for trust ledger data: a wrapper whose items appear as repeated
 * TrustLedger_Item elements under TrustLedger_Multi, and the item itself. Each item carries ids,
 * sequence numbers, a deleted flag, matter and trust account ids, a type, two dates, a reference,
 * a payee or payor, a description, and separate withdrawal and deposit amounts.
 */
using System;
using System.Xml.Serialization;

namespace Leap.Timesheet.ObjectModel
{
    #region  Collection containing LaTrustLedger objects

    [XmlRoot("TrustLedger_Multi")]
    public class LaTrustLedgerMultiple
    {
        /// <summary>
        /// The array starts empty, so TrustLedgers returns an empty array rather than null until it
        /// is assigned.
        /// </summary>
        private LaTrustLedger[] _trustLedgers = new LaTrustLedger[] { };

        [XmlElement(typeof(LaTrustLedger), ElementName = "TrustLedger_Item")]
        public LaTrustLedger[] TrustLedgers
        {
            get { return _trustLedgers; }
            set { _trustLedgers = value;}
        }
    }

    #endregion

    #region LaTrustLegder Object containing Trust Ledger Item

    [XmlRoot("TrustLedger_Item")]
    public class LaTrustLedger
    {
        [XmlElement("TLI_CodeUnique")]
        public int ExternalId { get; set; }

        [XmlElement("TLI_UpdateSeqNum")]
        public int SeqNumber { get; set; }

        [XmlElement("TLI_AbsSeqNum")]
        public int AbsoluteSeqNumber { get; set; }

        /// <summary>
        /// Deleted is kept as the raw integer, and nothing in this class interprets it.
        /// </summary>
        [XmlElement("TLI_Deleted")]
        public int Deleted { get; set; }

        [XmlElement("TLI_Matter_CU")]
        public int MatterId { get; set; }

        [XmlElement("TLI_TrustAccount_CU")]
        public int TrustAccountId { get; set; }

        [XmlElement("TLI_Item_Type")]
        public string Type { get; set; }

        /// <summary>
        /// Both dates are strings taken as they appear in the XML, and neither is parsed here.
        /// </summary>
        [XmlElement("TLI_Date")]
        public string Date { get; set; }

        [XmlElement("TLI_Date_System")]
        public string SystemDate { get; set; }

        [XmlElement("TLI_Reference")]
        public string Reference { get; set; }

        [XmlElement("TLI_PayeePayor")]
        public string PayeePayor { get; set; }

        [XmlElement("TLI_Description")]
        public string Description { get; set; }

        /// <summary>
        /// Withdrawal and deposit are stored as two separate amounts. No net or signed value is
        /// computed here.
        /// </summary>
        [XmlElement("TLI_Withdrawal")]
        public decimal Withdrawal { get; set; }

        [XmlElement("TLI_Deposit")]
        public decimal Deposit { get; set; }
    }

    #endregion
}
